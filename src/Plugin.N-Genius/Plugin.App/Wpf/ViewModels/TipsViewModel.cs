/*
 * Backs the tips dialog. The keypad appends characters to Amount and raises PropertyChanged so the
 * bound view updates. Apply parses that text in the current culture and hands the amount to
 * ITipsService for the order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Plugin.App.Enums;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// The tips dialog: the order's sum, a keypad to enter the tip and applying it to the order.
    /// </summary>
    public class TipsViewModel : INotifyPropertyChanged
    {
        private readonly IOperationService _operationService;
        private readonly IOrder _order;
        private readonly ITipsService _tipsService;
        private string _amount = string.Empty;

        public TipsViewModel(IOperationService operationService, IOrder order, ITipsService tipsService)
        {
            _operationService = operationService;
            _order = order;
            _tipsService = tipsService;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string OrderSum => _order.ResultSum.ToStringWithCurrencySymbol(CultureInfo.CurrentCulture);

        /// <summary>
        /// The list is built once per instance with the culture current at that time: digits 1 to
        /// 9, then 0, then that culture's decimal separator, then C, for 12 buttons in all.
        /// </summary>
        public IReadOnlyList<ButtonData> Buttons { get; } = "1234567890"
            .Select(q => new ButtonData { Type = ButtonType.Num, Content = q.ToString() })
            .Append(new ButtonData
            {
                Type = ButtonType.Separation, Content = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator
            })
            .Append(new ButtonData { Type = ButtonType.Clear, Content = "C" })
            .ToList();

        /// <summary>The tip entered on the keypad.</summary>
        public string Amount
        {
            get => _amount;
            private set
            {
                _amount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Amount)));
            }
        }

        public void PressButton(ButtonData button)
        {
            // Clear empties the text and any other button appends its Content: pressing 1, the
            // separator and 5 in en-US gives "1.5".
            Amount = button.Type == ButtonType.Clear ? string.Empty : Amount + button.Content;
        }

        public bool Apply()
        {
            // The TryParse result is ignored, so empty or unparsable text leaves tipsAmount at 0,
            // and 0 is passed on; "12.5" in en-US gives 12.5.
            decimal.TryParse(Amount, NumberStyles.Number, CultureInfo.CurrentCulture, out var tipsAmount);
            // Whether the tip was applied is whatever AddTipsInfo returns.
            return _tipsService.AddTipsInfo(_operationService, _order.Id, tipsAmount);
        }
    }
}

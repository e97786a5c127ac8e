using Resto.Front.Api.UI;

namespace Plugin.App.Wpf.ViewModels
{
    public class ConfigurationViewModel
    {
        public ConfigurationViewModel(IViewManager viewManager)
        {
        }
    }
}

/*
 * Copies Address and Debug out of the configuration when it is built. Edits to the properties
 * reach the configuration only when Save writes them back onto the object Get returns and saves
 * that object.
 */
using Clients.NGenius.Models;
using Plugin.Sdk.Services;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// The configuration dialog: the terminal's address and Debug, saved into the configuration the plug-in holds.
    /// </summary>
    public class ConfigurationViewModel
    {
        private readonly ConfigurationService<NGeniusConfiguration> _configurationService;

        public ConfigurationViewModel(ConfigurationService<NGeniusConfiguration> configurationService)
        {
            _configurationService = configurationService;
            Address = configurationService.Get().Address;
            Debug = configurationService.Get().Debug;
        }

        public string Address { get; set; }
        public bool Debug { get; set; }

        public void Save()
        {
            var configuration = _configurationService.Get();
            configuration.Address = Address;
            configuration.Debug = Debug;
            _configurationService.Save(configuration);
        }
    }
}

/*
 * Subclasses the SDK resource service, reporting a non-dark theme and calling Load once
 * constructed.
 */
using System.Windows;
using Plugin.Sdk.Wpf.Services;

namespace Plugin.App.Services
{
    public class ResourceService : Plugin.Sdk.Wpf.Services.ResourceService
    {
        protected override bool IsDarkTheme => false;
        public             ResourceService() : base() => Load();
    }
}

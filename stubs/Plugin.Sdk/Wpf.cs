// Stand-in for the maker's WPF plug-in SDK (Plugin.Sdk.Wpf). WPF is not built here: the dialog service opens no
// window, it resolves the view model and keeps it as the open dialog, and ResourceService.Load stands in for
// loading the WPF theme.
using Autofac;
using Autofac.Core;

namespace Plugin.Sdk.Wpf
{
    public static class PluginContext
    {
        public static IContainer Container { get; set; }
    }
}

namespace Plugin.Sdk.Wpf.Interfaces
{
    public interface IDialogService
    {
        void ShowDialog<TViewModel>(params Parameter[] parameters);
    }
}

namespace Plugin.Sdk.Wpf.Services
{
    public class DialogService : Interfaces.IDialogService
    {
        /// <summary>The view model of the open dialog.</summary>
        public object OpenDialog { get; private set; }

        public void ShowDialog<TViewModel>(params Parameter[] parameters) =>
            OpenDialog = PluginContext.Container.Resolve<TViewModel>(parameters);
    }

    public abstract class ResourceService
    {
        protected abstract bool IsDarkTheme { get; }

        /// <summary>Loads the light or dark WPF theme; WPF is not built here, so there is nothing to load.</summary>
        protected void Load()
        {
        }
    }
}

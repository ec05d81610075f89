using System.Windows;

namespace VxNet2Events.Config
{
    public partial class App
    {
        /// <inheritdoc />
        /// <summary>Raises the startup event.</summary>
        /// <param name="e">A <see cref="T:System.Windows.StartupEventArgs"></see> that contains the event data.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Merges the shared theme dictionaries into application resources after base startup
            // completes.
            ThemeHelper.ImportGlobalResourceDictionaries(Current.Resources);
        }
    }
}

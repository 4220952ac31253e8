/*
 * Runs ViewModelLocator.Cleanup when the application exits, before WPF's own exit handling in the
 * base class.
 */
using System.Windows;
using SimulatorManager.ViewModel;

namespace SimulatorManager
{
    public partial class App : Application
    {
        protected override void OnExit(ExitEventArgs e)
        {
            ViewModelLocator.Cleanup();
            base.OnExit(e);
        }
    }
}

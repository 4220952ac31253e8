/*
 * Base view model for outputs, holding a process-wide count of messages sent.
 */
using GalaSoft.MvvmLight;

namespace SimulatorManager.ViewModel
{
    public class OutputViewModelBase : ViewModelBase
    {
        #region Constructors
        public OutputViewModelBase()
        {

        }
        #endregion

        internal static long MessagesSent;
    }
}

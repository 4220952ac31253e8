using System.Windows;
using SimulatorManager.ViewModel;

namespace SimulatorManager.Views
{
    public partial class TemplateView : Window
    {
        public TemplateView()
        {
            InitializeComponent();
        }

        /// <summary>Leaving the end time keeps it within the bound the repository found.</summary>
        private void dtEndTimestamp_LostFocus(object sender, RoutedEventArgs e)
        {
            ((TemplateViewModel)DataContext).SetEndTimestampCommand.Execute(null);
        }
    }
}

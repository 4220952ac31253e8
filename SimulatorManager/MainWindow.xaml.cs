/*
 * Main window; the constructor only loads the layout its XAML defines.
 */
using System.Windows;

namespace SimulatorManager
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}

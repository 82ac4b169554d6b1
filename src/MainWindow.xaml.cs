/*
 * Main window whose content is bound to a new DCSViewModel.
 */
using System.Windows;

namespace DCS_100_Control {
    public partial class MainWindow : Window {
        public MainWindow() {
            InitializeComponent();
            DataContext = new DCSViewModel();
        }
    }
}

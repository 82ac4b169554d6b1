/*
 * Edits a name: the box starts with the current name, and OK copies its text to NewName, then
 * closes with a true result.
 */
using System.Windows;

namespace DCS_100_Control {
    public partial class RenameProfileDialog : Window {
        public string NewName { get; private set; }

        public RenameProfileDialog(string currentName) {
            InitializeComponent();
            NameBox.Text = currentName;
        }

        private void OK_Click(object sender, RoutedEventArgs e) {
            NewName = NameBox.Text;
            DialogResult = true;
        }
    }
}

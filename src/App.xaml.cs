using System.Windows;

namespace DCS_100_Control {
    public partial class App : Application {
    }
}

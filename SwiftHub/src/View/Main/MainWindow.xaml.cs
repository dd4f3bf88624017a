using System.Windows;

namespace SwiftHub.View.Main
{
    /// <summary>
    /// HomeViewModel's menu on the left and the selected entry's page beside it.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}

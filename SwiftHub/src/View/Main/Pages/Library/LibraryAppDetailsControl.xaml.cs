/*
 * Code-behind that only loads the XAML for the library app details page and adds no members of its
 * own.
 */
using System.Windows.Controls;

namespace SwiftHub.View.Main.Pages.Library
{
    /// <summary>
    /// Логика взаимодействия для LibraryAppDetailsControl.xaml
    /// </summary>
    public partial class LibraryAppDetailsControl : UserControl
    {
        public LibraryAppDetailsControl()
        {
            InitializeComponent();
        }
    }
}

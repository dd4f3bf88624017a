/*
 * Code-behind that only loads the chat page's XAML.
 */
using System.Windows.Controls;

namespace SwiftHub.View.Main.Pages
{
    public partial class ChatControl : UserControl
    {
        public ChatControl()
        {
            InitializeComponent();
        }
    }
}

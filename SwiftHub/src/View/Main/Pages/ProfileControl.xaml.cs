using System.Windows.Controls;

namespace SwiftHub.View.Main.Pages
{
    public partial class ProfileControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this control has no code-behind logic.
        /// </summary>
        public ProfileControl()
        {
            InitializeComponent();
        }
    }
}

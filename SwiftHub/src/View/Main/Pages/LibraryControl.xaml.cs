/*
 * Library page control that exposes a LibraryViewModel through a dependency property for its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using SwiftHub.ViewModel.Pages.Library;

namespace SwiftHub.View.Main.Pages
{
    /// <summary>
    /// Логика взаимодействия для LibraryControl.xaml
    /// </summary>
    public partial class LibraryControl : UserControl
    {
        public LibraryControl()
        {
            InitializeComponent();
        }

        public LibraryViewModel ViewModel
        {
            get => (LibraryViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// The default LibraryViewModel is created once at registration, so every LibraryControl
        /// that does not set ViewModel shares the same instance and its state.
        /// </summary>
        public static DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(LibraryViewModel),
                typeof(LibraryControl), new PropertyMetadata((new LibraryViewModel())));

        /// <summary>
        /// Only defers to the base class; no extra setup happens here.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
        }
    }
}

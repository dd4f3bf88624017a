/*
 * Code-behind for a detailed view of one library app, holding the app's LibraryAppViewModel and a
 * close command as dependency properties for the XAML.
 */
using SwiftHub.Commands.Library;
using SwiftHub.ViewModel.Pages.Library;
using System.Windows;
using System.Windows.Controls;

namespace SwiftHub.View.Library
{
    /// <summary>
    /// Логика взаимодействия для LibraryAppDetailed.xaml
    /// </summary>
    public partial class LibraryAppDetailed : UserControl
    {
        public LibraryAppDetailed()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets code build the view around a given app; the parameterless constructor leaves
        /// AppItem null until it is set or bound.
        /// </summary>
        public LibraryAppDetailed(LibraryAppViewModel app)
        {
            InitializeComponent();
            AppItem = app;
        }

        public CloseLibraryAppCommand CloseCommand
        {
            get => (CloseLibraryAppCommand)GetValue(CloseCommandProperty);

            set => SetValue(CloseCommandProperty, value);
        }

        public LibraryAppViewModel AppItem
        {
            get => (LibraryAppViewModel)GetValue(AppItemProperty);

            set => SetValue(AppItemProperty, value);
        }

        public static DependencyProperty AppItemProperty =
            DependencyProperty.Register(nameof(AppItem), typeof(LibraryAppViewModel), typeof(LibraryAppDetailed));

        /// <summary>
        /// The close command default is one instance shared by every LibraryAppDetailed that does
        /// not assign its own.
        /// </summary>
        public static DependencyProperty CloseCommandProperty =
            DependencyProperty.Register(nameof(CloseCommand), typeof(CloseLibraryAppCommand),
                typeof(LibraryAppDetailed),
                new PropertyMetadata(new CloseLibraryAppCommand()));
    }
}

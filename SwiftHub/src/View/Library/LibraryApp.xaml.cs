/*
 * Code-behind for one library entry: it holds the entry's LibraryAppViewModel and three commands
 * as dependency properties for the XAML to bind. It also listens for finished downloads on the
 * shared download service and marks the entry installed when the finished download carries the
 * same Guid as this entry's app.
 */
using SwiftHub.AppDefault;
using SwiftHub.Commands.Application;
using SwiftHub.ViewModel.Pages.Library;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SwiftHub.View.Library
{
    /// <summary>
    /// Логика взаимодействия для LibraryApp.xaml
    /// </summary>
    public partial class LibraryApp : UserControl
    {
        public LibraryApp()
        {
            InitializeComponent();
            // Each instance subscribes in its constructor to the application-wide DownloadService,
            // so one completion event reaches every entry that exists.
            AppDefault.AppDefault.DownloadService.DownloadProgressCompleted += (s, e) =>
            {
                // Dispatcher.Invoke runs the check on the UI thread, where the AppItem dependency
                // property can be read and the bound view model changed.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Matches on the wrapped app's Guid: a completion for the app shown here sets
                    // IsInstalled, while completions for other apps leave this entry unchanged.
                    if (e.Guid == AppItem.AppItem.Guid)
                    {
                        this.AppItem.IsInstalled = true;
                    }
                }));
            };
        }

        public LibraryAppViewModel AppItem
        {
            get => (LibraryAppViewModel)GetValue(AppItemProperty);

            set => SetValue(AppItemProperty, value);
        }

        public SwiftHub.Commands.Library.OpenLibraryAppCommand OpenCommand
        {
            get => (SwiftHub.Commands.Library.OpenLibraryAppCommand)GetValue(OpenCommandProperty);

            set => SetValue(OpenCommandProperty, value);
        }

        public InstallApplicationCommand InstallAppCommand
        {
            get => (InstallApplicationCommand)GetValue(InstallAppCommandProperty);

            set => SetValue(InstallAppCommandProperty, value);
        }

        public OpenApplicationCommand OpenAppCommand
        {
            get => (OpenApplicationCommand)GetValue(OpenAppCommandProperty);

            set => SetValue(OpenAppCommandProperty, value);
        }

        public static DependencyProperty AppItemProperty =
            DependencyProperty
                .Register(nameof(AppItem), typeof(LibraryAppViewModel), typeof(LibraryApp));

        /// <summary>
        /// Each command default is a single instance created at registration and shared by all
        /// LibraryApp controls that do not set their own.
        /// </summary>
        public static DependencyProperty OpenCommandProperty =
            DependencyProperty.Register(nameof(OpenCommand), typeof(Commands.Library.OpenLibraryAppCommand),
                typeof(LibraryApp),
                new PropertyMetadata((new Commands.Library.OpenLibraryAppCommand())));

        public static DependencyProperty InstallAppCommandProperty =
            DependencyProperty.Register(nameof(InstallAppCommand), typeof(InstallApplicationCommand),
                typeof(LibraryApp),
                new PropertyMetadata((new InstallApplicationCommand())));

        public static DependencyProperty OpenAppCommandProperty =
            DependencyProperty.Register(nameof(OpenAppCommand), typeof(OpenApplicationCommand), typeof(LibraryApp),
                new PropertyMetadata((new OpenApplicationCommand())));
    }
}

/*
 * Fills the library page with one LibraryAppViewModel per application. The constructor starts a
 * background fetch of the user's library and also subscribes to AppDefault.AddNewApplication, so
 * apps added later are appended. Both paths add through the WPF dispatcher, because AppItems is
 * bound to the UI and must be changed on its thread.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Swiftly.Api.Contracts.Applications.Models.ApplicationDetails;
using SwiftHub.AppDefault;


namespace SwiftHub.ViewModel.Pages.Library;

public class LibraryViewModel : BaseViewModel
{
    private UserControl _openedItem;

    public UserControl OpenedItem
    {
        get => _openedItem;
        set
        {
            _openedItem = value;
            Update(nameof(OpenedItem));
        }
    }

    private ObservableCollection<LibraryAppViewModel> _appItems = new ObservableCollection<LibraryAppViewModel>();
    
    public ObservableCollection<LibraryAppViewModel> AppItems
    {
        get => _appItems;
        set
        {
            _appItems = value;
            Update(nameof(AppItems));
        }
    }


    public LibraryViewModel()
    {
        // The task is not awaited, so the constructor returns at once with an empty list, and any
        // exception from the fetch is not observed here.
        Task.Run(async () =>
        {
            var applications = await AppDefault.AppDefault.ApplicationService.GetApplicationsInLibrary("demo_user");
            
            // Invoke blocks the background task until the whole batch has been added on the UI
            // thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (var app in applications.Data)
                {
                    AppItems.Add(new LibraryAppViewModel()
                    {
                        AppItem = app,
                        Parent = this
                    });
                }
            });
        });

        // The handler is attached to a static event and is never removed, so the event keeps this
        // view model alive, and every live instance adds its own entry for each new app.
        AppDefault.AppDefault.AddNewApplication += (s, app) =>
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                AppItems.Add(new LibraryAppViewModel()
                {
                    AppItem = app,
                    Parent = this
                });
            });
        };
    }
}

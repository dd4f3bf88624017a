/*
 * Backs a hotkey settings page. It connects to a KeyLink manager client, loads every registered
 * hotkey binding into a master list, and exposes a filtered, sorted view of that list plus a
 * per-application picker. RefreshAsync, SetHotkeyAsync and the enable toggle all go through the
 * client and report progress in StatusMessage, and any exception they catch marks the page
 * disconnected. RefreshAsync and SetHotkeyAsync share IsBusy, so while one runs the other returns
 * at once. ReplaceBindings rebuilds the lists both after a refresh and when the client raises
 * BindingsChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using KeyLink.Abstractions.Contracts;
using KeyLink.Abstractions.Enums;
using KeyLink.Abstractions.Models;

namespace SwiftHub.ViewModel.Main.Pages;

public sealed class SettingsViewModel : INotifyPropertyChanged
{
    private readonly IKeyLinkManagerClient _keyLinkClient;
    /// <summary>
    /// Every binding from the last load, unfiltered; Bindings shows only the subset that matches
    /// SelectedApplicationId.
    /// </summary>
    private readonly List<HotkeyBindingViewModel> _allBindings = new();
    private bool _isBusy;
    private bool _isConnected;
    /// <summary>
    /// Set only after the client's InitializeAsync succeeds, so a failed first connection is
    /// retried by the next refresh.
    /// </summary>
    private bool _isInitialized;
    private string _statusMessage = "KeyLink не подключён";
    /// <summary>
    /// Empty means no application filter, and it is also the Id of the first entry ReplaceBindings
    /// puts in Applications.
    /// </summary>
    private string _selectedApplicationId = string.Empty;

    public event PropertyChangedEventHandler? PropertyChanged;

    public SettingsViewModel(IKeyLinkManagerClient keyLinkClient)
    {
        _keyLinkClient = keyLinkClient ?? throw new ArgumentNullException(nameof(keyLinkClient));
        // Lets the client push a new binding set that replaces the lists without a call to
        // RefreshAsync.
        _keyLinkClient.BindingsChanged += OnBindingsChanged;
        // The command keeps its own running flag on top of the IsBusy check inside RefreshAsync.
        RefreshCommand = new AsyncCommand(RefreshAsync);
    }

    private void OnBindingsChanged(object? sender, HotkeyBindingsChangedEventArgs e)
    {
        if (e == null)
            return;

        // Runs the update on the application dispatcher, whatever thread raised the event, so the
        // bound collections change on the UI thread. BeginInvoke queues the work without waiting
        // for it.
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            ReplaceBindings(e.Bindings);

            StatusMessage = Bindings.Count == 0
                ? "Зарегистрированных горячих клавиш нет"
                : $"Горячие клавиши обновлены: {Bindings.Count}";
        });
    }

    public ObservableCollection<HotkeyBindingViewModel> Bindings { get; } = new();
    public ObservableCollection<ApplicationOption> Applications { get; } = new();

    public ICommand RefreshCommand { get; }

    /// <summary>
    /// A change also notifies IsNotBusy and ConnectionStatusText, which are computed from this
    /// value and have no setters of their own.
    /// </summary>
    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                OnPropertyChanged(nameof(IsNotBusy));
                OnPropertyChanged(nameof(ConnectionStatusText));
            }
        }
    }

    public bool IsNotBusy => !IsBusy;

    public bool IsConnected
    {
        get => _isConnected;
        private set
        {
            if (SetProperty(ref _isConnected, value))
            {
                OnPropertyChanged(nameof(ConnectionStatusText));
            }
        }
    }

    /// <summary>
    /// Connected takes priority over busy, so the text stays connected while a refresh runs after a
    /// successful connection. Only a page that is busy and not yet connected shows the connecting
    /// text.
    /// </summary>
    public string ConnectionStatusText
    {
        get
        {
            if (IsConnected)
                return "Подключено";

            if (IsBusy)
                return "Подключение...";

            return "Не подключено";
        }
    }

    /// <summary>
    /// Computed from the filtered list, so ApplyApplicationFilter raises its change notification by
    /// hand.
    /// </summary>
    public bool HasBindings => Bindings.Count > 0;

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// A real change re-filters Bindings at once, while assigning the same value does nothing.
    /// </summary>
    public string SelectedApplicationId
    {
        get => _selectedApplicationId;
        set
        {
            if (SetProperty(ref _selectedApplicationId, value))
            {
                ApplyApplicationFilter();
            }
        }
    }

    /// <summary>
    /// Returns at once after one successful initialization; otherwise it runs a full refresh, which
    /// also initializes the client.
    /// </summary>
    public async Task InitializeAsync()
    {
        if (_isInitialized)
            return;

        await RefreshAsync();
    }

    public async Task RefreshAsync()
    {
        // Skips the call rather than queueing it while a refresh or hotkey change is running.
        if (IsBusy)
            return;

        IsBusy = true;
        StatusMessage = "Подключение к KeyLink...";

        try
        {
            // If InitializeAsync throws, the flag stays false and the catch marks the page
            // disconnected.
            if (!_isInitialized)
            {
                await _keyLinkClient.InitializeAsync();
                _isInitialized = true;
            }

            // Marked connected before loading, so if GetAllBindingsAsync fails, the catch sets it
            // back to false.
            IsConnected = true;
            StatusMessage = "Загрузка горячих клавиш...";

            var result = await _keyLinkClient.GetAllBindingsAsync();
            ReplaceBindings(result);

            StatusMessage = Bindings.Count == 0
                ? "Зарегистрированных горячих клавиш нет"
                : $"Загружено горячих клавиш: {Bindings.Count}";
        }
        catch (Exception ex)
        {
            IsConnected = false;
            StatusMessage = $"Ошибка KeyLink: {ex.Message}";
        }
        finally
        {
            // Cleared in finally so the page does not stay busy after an exception.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Rebuilds the master list and the application picker from a binding snapshot, and keeps the
    /// current filter if its application still exists. A null source or null items give fewer
    /// entries; when nothing remains, only the empty-Id option is left.
    /// </summary>
    private void ReplaceBindings(IReadOnlyList<HotkeyBindingInfo> source)
    {
        // Captured before the lists are cleared so the selection can be restored after the
        // rebuild.
        var selectedApplication = SelectedApplicationId;

        _allBindings.Clear();
        Bindings.Clear();
        Applications.Clear();

        Applications.Add(new ApplicationOption(string.Empty, "Все приложения"));

        if (source != null)
        {
            foreach (var item in source)
            {
                if (item == null)
                    continue;

                // Each row gets ChangeBindingEnabledAsync as its callback, so toggling IsEnabled
                // on a row calls back into this view model.
                var viewModel = new HotkeyBindingViewModel(item, ChangeBindingEnabledAsync);
                _allBindings.Add(viewModel);
            }
        }

        // Adds one picker entry per distinct ApplicationId. Each entry is named after the first
        // binding in its group, and entries are sorted by that name.
        foreach (var application in _allBindings
            .GroupBy(x => x.ApplicationId)
            .OrderBy(x => x.First().ApplicationName))
        {
            var first = application.First();
            Applications.Add(new ApplicationOption(
                first.ApplicationId,
                first.ApplicationName));
        }

        // Example: with "app1" selected and still present, the same Id is assigned back,
        // SetProperty sees no change and skips ApplyApplicationFilter. If "app1" is gone, the
        // selection falls back to the empty Id.
        var hasSelectedApplication = Applications.Any(x => x.Id == selectedApplication);
        SelectedApplicationId = hasSelectedApplication
            ? selectedApplication
            : string.Empty;

        // Needed because SelectedApplicationId re-filters only when its value changes, and
        // Bindings was cleared above.
        ApplyApplicationFilter();
    }

    /// <summary>
    /// Refills Bindings from the master list, sorted by application name, then category, then
    /// action name.
    /// </summary>
    private void ApplyApplicationFilter()
    {
        Bindings.Clear();

        IEnumerable<HotkeyBindingViewModel> filtered = _allBindings;

        // A null, empty or whitespace Id shows every binding.
        if (!string.IsNullOrWhiteSpace(SelectedApplicationId))
        {
            filtered = filtered.Where(x => x.ApplicationId == SelectedApplicationId);
        }

        foreach (var item in filtered
            .OrderBy(x => x.ApplicationName)
            .ThenBy(x => x.Category)
            .ThenBy(x => x.ActionName))
        {
            Bindings.Add(item);
        }

        OnPropertyChanged(nameof(HasBindings));
    }

    /// <summary>
    /// Sends a new gesture for one action, and updates the row's displayed gesture only when the
    /// client reports success. Does nothing for null arguments or while busy; when disconnected it
    /// only sets a message.
    /// </summary>
    public async Task SetHotkeyAsync(HotkeyBindingViewModel binding, HotkeyGesture gesture)
    {
        if (binding == null || gesture == null)
            return;

        if (!IsConnected)
        {
            StatusMessage = "Нет подключения к KeyLink";
            return;
        }

        if (IsBusy)
            return;

        IsBusy = true;
        StatusMessage = $"Изменение комбинации: {binding.ActionName}";

        try
        {
            var result = await _keyLinkClient.SetHotkeyAsync(
                binding.ApplicationId,
                binding.ActionId,
                gesture);

            // A rejected change leaves the row untouched and shows the client's reason and any
            // conflict count.
            if (!result.Succeeded)
            {
                StatusMessage = BuildUpdateMessage(result);
                return;
            }

            binding.UpdateGesture(gesture);
            StatusMessage = $"Комбинация для «{binding.ActionName}» обновлена";
        }
        catch (Exception ex)
        {
            // An exception counts as a lost connection, so later changes are refused until a
            // refresh succeeds.
            IsConnected = false;
            StatusMessage = $"Не удалось изменить комбинацию: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Callback given to every HotkeyBindingViewModel; the return value tells the row whether to
    /// keep the new enabled state. Unlike SetHotkeyAsync, it neither checks nor sets IsBusy, and it
    /// reports failure by returning false.
    /// </summary>
    private async Task<bool> ChangeBindingEnabledAsync(
        HotkeyBindingViewModel binding,
        bool isEnabled)
    {
        if (!IsConnected)
        {
            StatusMessage = "Нет подключения к KeyLink";
            return false;
        }

        try
        {
            var result = await _keyLinkClient.SetActionEnabledAsync(
                binding.ApplicationId,
                binding.ActionId,
                isEnabled);

            if (!result.Succeeded)
            {
                StatusMessage = BuildUpdateMessage(result);
                return false;
            }

            StatusMessage = isEnabled
                ? $"Действие «{binding.ActionName}» включено"
                : $"Действие «{binding.ActionName}» отключено";

            return true;
        }
        catch (Exception ex)
        {
            IsConnected = false;
            StatusMessage = $"Не удалось изменить состояние: {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Uses the client's message, or a generic fallback when it is blank, and appends the conflict
    /// count when there is one. Example: an empty Message with two conflicts gives the fallback
    /// text, then ". " and the count 2.
    /// </summary>
    private static string BuildUpdateMessage(HotkeyUpdateResult result)
    {
        if (result == null)
            return "KeyLink вернул пустой ответ";

        var message = string.IsNullOrWhiteSpace(result.Message)
            ? "Не удалось применить изменение"
            : result.Message;

        if (result.Conflicts != null && result.Conflicts.Count > 0)
        {
            message = $"{message}. Конфликтов: {result.Conflicts.Count}";
        }

        return message;
    }

    /// <summary>
    /// Assigns and notifies only on a real change. It returns whether a change happened so setters
    /// can raise dependent notifications.
    /// </summary>
    private bool SetProperty<T>(
        ref T field,
        T value,
        [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;

        field = value;
        OnPropertyChanged(propertyName);

        return true;
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/// <summary>
/// A row for one hotkey action. It copies the binding's fields and formats its gestures, and its
/// enabled state changes only through the callback given at construction.
/// </summary>
public sealed class HotkeyBindingViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Returns true when the change was applied; when the callback is null, toggling does nothing.
    /// </summary>
    private readonly Func<HotkeyBindingViewModel, bool, Task<bool>>? _enabledChanged;
    private bool _isEnabled;
    private bool _isUpdating;

    public event PropertyChangedEventHandler? PropertyChanged;

    public HotkeyBindingViewModel(
        HotkeyBindingInfo binding,
        Func<HotkeyBindingViewModel, bool, Task<bool>>? enabledChanged)
    {
        if (binding == null)
            throw new ArgumentNullException(nameof(binding));

        _enabledChanged = enabledChanged;

        ApplicationId = binding.ApplicationId;
        ApplicationName = binding.ApplicationName;
        ActionId = binding.ActionId;
        ActionName = binding.ActionName;
        Description = binding.Description;
        Category = binding.Category;
        // Scope is kept as the enum's text.
        Scope = binding.Scope.ToString();
        DefaultGesture = binding.DefaultGesture;
        CurrentGesture = binding.CurrentGesture;
        _isEnabled = binding.IsEnabled;
    }

    public string ApplicationId { get; }

    public string ApplicationName { get; }

    public string ActionId { get; }

    public string ActionName { get; }

    public string Description { get; }

    public string Category { get; }

    public string Scope { get; }

    public HotkeyGesture? DefaultGesture { get; private set; }

    public HotkeyGesture? CurrentGesture { get; private set; }

    public string CurrentGestureText => FormatGesture(CurrentGesture);

    public string DefaultGestureText => FormatGesture(DefaultGesture);

    /// <summary>
    /// True while a callback is pending; during that time IsEnabled ignores new values.
    /// </summary>
    public bool IsUpdating
    {
        get => _isUpdating;
        private set
        {
            if (_isUpdating == value)
                return;

            _isUpdating = value;
            OnPropertyChanged(nameof(IsUpdating));
            OnPropertyChanged(nameof(IsNotUpdating));
        }
    }

    public bool IsNotUpdating => !IsUpdating;

    /// <summary>
    /// The setter does not store the value. It starts ChangeEnabledAsync without awaiting it, and
    /// the field changes only if the callback succeeds.
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            if (_isEnabled == value || IsUpdating)
                return;

            _ = ChangeEnabledAsync(value);
        }
    }

    public void UpdateGesture(HotkeyGesture gesture)
    {
        CurrentGesture = gesture;
        OnPropertyChanged(nameof(CurrentGesture));
        OnPropertyChanged(nameof(CurrentGestureText));
    }

    /// <summary>
    /// Raises the IsEnabled notification whether or not the callback succeeded. A control that
    /// already shows the new value then reads back the stored one, which reverts it on failure.
    /// </summary>
    private async Task ChangeEnabledAsync(bool value)
    {
        if (_enabledChanged == null)
            return;

        IsUpdating = true;

        try
        {
            var succeeded = await _enabledChanged(this, value);

            if (succeeded)
                _isEnabled = value;

            OnPropertyChanged(nameof(IsEnabled));
        }
        finally
        {
            IsUpdating = false;
        }
    }

    /// <summary>
    /// Builds text such as "Ctrl + Shift + S": modifiers in the order Ctrl, Alt, Shift, Win, then
    /// the WPF Key name. A null gesture or a key code of 0 gives the unassigned text, and a code
    /// with no Key mapping gives the unknown-key text.
    /// </summary>
    private static string FormatGesture(HotkeyGesture? gesture)
    {
        if (gesture == null || gesture.VirtualKeyCode == 0)
            return "Не назначено";

        var parts = new List<string>();

        if ((gesture.Modifiers & HotkeyModifiers.Control) != 0)
            parts.Add("Ctrl");

        if ((gesture.Modifiers & HotkeyModifiers.Alt) != 0)
            parts.Add("Alt");

        if ((gesture.Modifiers & HotkeyModifiers.Shift) != 0)
            parts.Add("Shift");

        if ((gesture.Modifiers & HotkeyModifiers.Windows) != 0)
            parts.Add("Win");

        var key = KeyInterop.KeyFromVirtualKey(gesture.VirtualKeyCode);
        var keyName = key == Key.None
            ? "Неизвестная клавиша"
            : key.ToString();

        parts.Add(keyName);

        return string.Join(" + ", parts);
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

/// <summary>
/// A picker entry; ToString returns Name, so a control that shows the object directly displays the
/// name.
/// </summary>
public sealed class ApplicationOption
{
    public ApplicationOption(string id, string name)
    {
        Id = id;
        Name = name;
    }

    public string Id { get; }

    public string Name { get; }

    public override string ToString()
    {
        return Name;
    }
}


/// <summary>
/// An ICommand over an async delegate that refuses to start a second run while one is in progress.
/// </summary>
internal sealed class AsyncCommand : ICommand
{
    private readonly Func<Task> _execute;
    private bool _isExecuting;

    public event EventHandler? CanExecuteChanged;

    public AsyncCommand(Func<Task> execute)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
    }

    public bool CanExecute(object? parameter)
    {
        return !_isExecuting;
    }

    /// <summary>
    /// CanExecuteChanged is raised before and after the run so bound controls disable and
    /// re-enable. The flag is reset in finally even when the delegate throws.
    /// </summary>
    public async void Execute(object? parameter)
    {
        if (_isExecuting)
            return;

        _isExecuting = true;
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        try
        {
            await _execute();
        }
        finally
        {
            _isExecuting = false;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

/*
 * Settings page bound to a SettingsViewModel backed by a KeyLinkManagerClient; it loads the view
 * model when the control loads and installs or uninstalls a background service from a fixed path.
 * It also records hotkeys: a click starts capture for the binding in the button's Tag, the next
 * non-modifier key on that button becomes a HotkeyGesture saved through the view model, and Escape
 * or a new click cancels capture.
 */
using KeyLink.Abstractions.Enums;
using KeyLink.Abstractions.Models;
using KeyLink.Client;
using SwiftHub.Service;
using SwiftHub.ViewModel.Main.Pages;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SwiftHub.View.Main.Pages
{
    public partial class SettingsControl : UserControl
    {
        private const string ServicePath = "services/SwiftlyLinkService/SwiftlyLinkService.exe";

        private readonly SettingsViewModel _viewModel;
        /// <summary>
        /// Capture state: the binding being recorded, its button and whether capture is active; set
        /// together on click and cleared together.
        /// </summary>
        private HotkeyBindingViewModel _capturingBinding;
        private Button _capturingButton;
        private bool _isCapturing;

        public SettingsControl()
        {
            InitializeComponent();

            _viewModel = new SettingsViewModel(new KeyLinkManagerClient());
            DataContext = _viewModel;
        }

        /// <summary>
        /// Loads the view model once the control is loaded, since the constructor cannot await
        /// InitializeAsync.
        /// </summary>
        private async void SettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            await _viewModel.InitializeAsync();
        }

        private void OnInstallService(object sender, RoutedEventArgs e)
        {
            ServiceManager.InstallService(ServicePath);
        }

        private void OnUninstallService(object sender, RoutedEventArgs e)
        {
            ServiceManager.UninstallService(ServicePath);
        }

        private void HotkeyButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            if (button == null)
                return;

            HotkeyBindingViewModel binding = button.Tag as HotkeyBindingViewModel;

            if (binding == null)
                return;

            // Ends any capture already running on another button, so that button gets its current
            // gesture text back first.
            CancelCapture();

            _capturingBinding = binding;
            _capturingButton = button;
            _isCapturing = true;

            button.Content = "Нажмите комбинацию...";
            button.Focus();

            // Keyboard focus moves to the button so its PreviewKeyDown receives the next key
            // press.
            Keyboard.Focus(button);
        }

        private async void HotkeyButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!_isCapturing)
                return;

            Button button = sender as Button;

            if (button == null)
                return;

            // Every key is marked handled during capture, so it neither clicks the button nor
            // reaches later handlers.
            e.Handled = true;

            // Alt combinations arrive as Key.System with the real key in SystemKey, e.g. Alt+F4
            // reports SystemKey F4.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;

            if (key == Key.Escape)
            {
                CancelCapture();
                return;
            }

            // A bare modifier press keeps capture going, so the user can hold Ctrl or Shift and
            // then press the main key.
            if (IsModifierKey(key))
                return;

            HotkeyBindingViewModel binding = _capturingBinding;

            if (binding == null)
            {
                CancelCapture();
                return;
            }

            ushort virtualKey;

            // Back и Delete можно использовать для очистки хоткея.
            if (key == Key.Back || key == Key.Delete)
            {
                virtualKey = 0;
            }
            else
            {
                int keyCode = KeyInterop.VirtualKeyFromKey(key);

                // Keys with no virtual-key code are ignored and capture stays active.
                if (keyCode <= 0 || keyCode > ushort.MaxValue)
                    return;

                virtualKey = (ushort)keyCode;
            }

            // Modifiers are read from the keyboard state at this press, e.g. holding Ctrl and
            // Shift while pressing K yields Control|Shift with K's virtual key.
            HotkeyModifiers modifiers = GetModifiers();
            HotkeyGesture gesture = new HotkeyGesture(modifiers, virtualKey);

            // Capture is cleared before the await, so keys pressed while saving are not captured.
            _isCapturing = false;
            _capturingBinding = null;
            _capturingButton = null;

            button.Content = "Сохранение...";
            await _viewModel.SetHotkeyAsync(binding, gesture);

            button.Content = binding.CurrentGestureText;
        }

        private void CancelCapture()
        {
            _isCapturing = false;

            if (_capturingButton != null && _capturingBinding != null)
            {
                _capturingButton.Content = _capturingBinding.CurrentGestureText;
            }

            _capturingBinding = null;
            _capturingButton = null;
        }

        private static bool IsModifierKey(Key key)
        {
            return key == Key.LeftCtrl ||
                   key == Key.RightCtrl ||
                   key == Key.LeftAlt ||
                   key == Key.RightAlt ||
                   key == Key.LeftShift ||
                   key == Key.RightShift ||
                   key == Key.LWin ||
                   key == Key.RWin;
        }

        /// <summary>
        /// Maps WPF's ModifierKeys flags one by one onto HotkeyModifiers, e.g. Ctrl+Alt becomes
        /// Control|Alt; with nothing held the result is None.
        /// </summary>
        private static HotkeyModifiers GetModifiers()
        {
            ModifierKeys modifiers = Keyboard.Modifiers;
            HotkeyModifiers result = HotkeyModifiers.None;

            if ((modifiers & ModifierKeys.Control) != 0)
                result |= HotkeyModifiers.Control;

            if ((modifiers & ModifierKeys.Alt) != 0)
                result |= HotkeyModifiers.Alt;

            if ((modifiers & ModifierKeys.Shift) != 0)
                result |= HotkeyModifiers.Shift;

            if ((modifiers & ModifierKeys.Windows) != 0)
                result |= HotkeyModifiers.Windows;

            return result;
        }
    }
}

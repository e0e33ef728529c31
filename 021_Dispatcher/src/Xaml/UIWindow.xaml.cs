/*
 * Runs the kiosk's main WPF window. The constructor binds cursor visibility, topmost state and
 * main-monitor position to the shared settings, hooks the dialog-completed and input-started
 * routed events, loads the "UIStart" page and then flags the UI manager as initialized. Once the
 * window source is initialized, a device listener reports display insertions and removals; each
 * one is logged, re-checked and forwarded to the UI manager. Every display check also starts a
 * background WMI pass that records up to two monitors as kiosk devices. Two overlay layers,
 * PopupGrayer and PopupForPopup, frame dialogs, and hiding the outer one also hides the inner one.
 */
using Dispatcher.Controls;
using Dispatcher.Controls.Annotations;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Containers;
using Dispatcher.Extensions;
using Dispatcher.Helpers;
using Interfaces.Device;
using Interfaces.Device.Display;
using Interfaces.Event;
using Interfaces.Event.Dialog;
using Interfaces.UI.Interfaces;
using log4net;
using SettingsConfig;
using SettingsConfig.Sections;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using UserControl = System.Windows.Controls.UserControl;
using Dispatcher.Context;
using Interfaces.UI;
using Utilities;
using Dispatcher.Controls.Animations;
using Window = System.Windows.Window;
using Location = Utilities.Location;
using Interfaces.DB;
using Interfaces.DB.Enums;

namespace Dispatcher.Xaml
{
    /// <summary>
    /// Interaction logic for UIWindow.xaml
    /// </summary>
    public partial class UIWindow : INotifyPropertyChanged, IDisposable
    {
        protected static readonly ILog Logger = LogManager.GetLogger("UIWindow");

        /// <summary>
        /// Static, so it is shared by every window instance. It is created in OnSourceInitialized
        /// and released in Dispose.
        /// </summary>
        private static DeviceListener _listener;
        private static readonly SettingsManager SettingsManager = ModuleContext.SettingsManager;

        private readonly IUIManager _uIManager = DependencyManager.Resolve<IUIManager>();

        private readonly IDBEventManager _eventManager = DependencyManager.Resolve<IDBEventManager>();
        private readonly IDBKioskDeviceManager _kioskDeviceManager = DependencyManager.Resolve<IDBKioskDeviceManager>();

        /// <summary>
        /// Remembers whether the last check saw a display, so DISPLAY_OK is logged only when the
        /// state moves from not found to found.
        /// </summary>
        private volatile bool _displayFound;
        /// <summary>
        /// Static cache for HidePersonalArea. It stays null until the first read and then keeps
        /// that result for the life of the process, so later changes to the kiosk property are not
        /// picked up.
        /// </summary>
        private static bool? _hidePersonalArea;


        /// <summary>
        /// Defaults to true, which shows the cursor. AttachBindings binds it one-way from
        /// ShowMousePointer, and its change callback applies the value to Mouse.OverrideCursor.
        /// </summary>
        public static readonly DependencyProperty CursorEnabledProperty = DependencyProperty.Register("CursorEnabled", typeof(bool), typeof(UIWindow), new PropertyMetadata(true, CursorEnabledPropertyChangedCallback));
        /// <summary>
        /// Bound two-way to MainMonitorPosition. Each change moves the window through
        /// SetPositionOfMainMonitor.
        /// </summary>
        public static readonly DependencyProperty PositionOfMainMonitorProperty = DependencyProperty.Register("PositionOfMainMonitor", typeof(Position), typeof(UIWindow), new PropertyMetadata(PositionOfMainMonitorPropertyChangedCallback));

        static UIWindow()
        {
            // Lowers the default frame rate of every Timeline in the process to 30. Animations
            // that set their own DesiredFrameRate keep their own rate.
            Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 30 });
        }

        public RelayCommand LoadPersonalAreaPageCommand { get; set; }
        public bool PersonalAreaEnabled { get; }

        public bool HidePersonalArea
        {
            get
            {
                // Only the exact string "1" counts as true; any other value, including null, gives
                // false. The assignment inside ?? makes the database read happen once.
                return _hidePersonalArea
                       ?? (_hidePersonalArea =
                           DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.HidePersonalArea) ==
                           "1").Value;
            }
        }

        public UIWindow()
        {
            UIDispatcher.SkinManager.SkinChanged += SkinManagerSkinChanged;

            InitializeComponent();
            AttachBindings();

            // Unlike HidePersonalArea, this is read per window and fixed for the window's
            // lifetime, because the property has only a getter.
            PersonalAreaEnabled =
                DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.PersonalEnabled) == "1";

            // The can-execute predicate returns PersonalAreaEnabled, so the command reports that
            // it cannot run unless the kiosk property is "1".
            LoadPersonalAreaPageCommand = new RelayCommand(o =>
            {
                Commands.PersonalAreaCommands.LoadStartPage.Execute(null);
            }, o => PersonalAreaEnabled);

            // One handler instance serves the input-started events of both ExtTextBox and
            // BaseLabel, so either kind of control can open the on-screen keyboard.
            var handler = new RoutedEventHandler(InputStartedHandler);
            AddHandler(Controls.Base.BasePopupBox.DialogCompletedEvent, new DialogResultEventHandler(HandleDialogResult));
            AddHandler(Controls.Inputs.ExtTextBox.InputStartedEvent, handler);
            AddHandler(Controls.Base.BaseLabel.InputStartedEvent, handler);


            // Page loading and the shift timer start only after bindings and handlers are
            // attached. The initialized flag is set last.
            UIDispatcher.LoadPage("UIStart");
            UIDispatcher.InitWindowShiftTimer();
            _uIManager.IsUiWindowIsInitialized = true;
        }

        private void SkinManagerSkinChanged(object sender, EventArgs e)
        {
            // Re-reads the Background binding's source so the window takes the new skin's value
            // before the UI manager is notified.
            BindingOperations.GetBindingExpression(this, BackgroundProperty).UpdateTarget();
            _uIManager.NotifySkinChanged();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            _listener = new DeviceListener();
            _listener.Register(this);
            _listener.DisplayDevicesChanged += DisplayDevicesChanged;
        }


        private void DisplayDevicesChanged(object sender, DisplayDevicesChangedEventArgs e)
        {
            // A true Removed value logs DISPLAY_REMOVED and a false one logs DISPLAY_INSERTED. The
            // device name and path form the message.
            var eventCode = (e.Removed) ? EventCode.DISPLAY_REMOVED : EventCode.DISPLAY_INSERTED;
            _eventManager.AddToEventLog(EventSource.DISPLAY, eventCode, $"DisplayName: {e.DeviceName}. DisplayPath: {e.DevicePath}");

            // The local check writes its log entries before the UI manager hears of the change.
            CheckDisplay();
            _uIManager.DisplayDeviceChanged(sender, e);
        }

        /// <summary>
        /// DISPLAY_NOT_FOUND is logged whenever no screen exists and DISPLAY_COUNT on every call.
        /// For example, a first check with two screens logs DISPLAY_OK and display_count=2, while a
        /// later insertion giving three screens logs only display_count=3.
        /// </summary>
        private void CheckDisplay()
        {
            if (Screen.Screens.Length == 0)
            {
                _eventManager.AddToEventLog(EventSource.DISPLAY, EventCode.DISPLAY_NOT_FOUND, "В системі не знайдено жодного дисплея!");
                _displayFound = false;
            }
            else
            {
                if (_displayFound == false)
                {
                    _eventManager.AddToEventLog(EventSource.DISPLAY, EventCode.DISPLAY_OK, null);
                    _displayFound = true;
                }
            }

            _eventManager.AddToEventLog(EventSource.DISPLAY, EventCode.DISPLAY_COUNT, $"display_count={Screen.Screens.Length};");
            // Runs the WMI monitor inventory off the UI thread, passing a 15-second TimeSpan, the
            // long-running option and normal priority. Every call, including the one from
            // WindowLoaded, starts another pass.
            Run.OnBackgroundThread(UpdateMonitorDevices, TimeSpan.FromSeconds(15), TaskCreationOptions.LongRunning, ThreadPriority.Normal);
        }


        /// <summary>
        /// Cursor and Topmost are one-way, so the settings drive the window only. The monitor
        /// position is two-way, so a value set on the window is written back to
        /// MainMonitorPosition.
        /// </summary>
        private void AttachBindings()
        {
            BindingOperations.SetBinding(this, CursorEnabledProperty, new Binding
            {
                Source = SettingsManager,
                Path = new PropertyPath("Settings.UISettings.ShowMousePointer"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.OneWay
            });

            BindingOperations.SetBinding(this, TopmostProperty, new Binding
            {
                Source = SettingsManager,
                Path = new PropertyPath("Settings.UISettings.Topmost"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.OneWay
            });

            BindingOperations.SetBinding(this, PositionOfMainMonitorProperty, new Binding
            {
                Source = SettingsManager,
                Path = new PropertyPath("Settings.UISettings.MainMonitorPosition"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.TwoWay
            });
        }

        private void InputStartedHandler(object sender, RoutedEventArgs mouseButtonEventArgs)
        {
            // Only sources that implement IBaseInput open the keyboard; any other originator is
            // ignored.
            if (mouseButtonEventArgs.OriginalSource is IBaseInput input)
            {
                input.ShowKeyboard();
            }
        }

        private static void CursorEnabledPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (dependencyObject is UIWindow)
            {
                // True clears the application-wide override so normal cursors appear; false hides
                // the cursor everywhere.
                Mouse.OverrideCursor = ((bool)dependencyPropertyChangedEventArgs.NewValue) ? null : Cursors.None;
            }
        }

        private static void PositionOfMainMonitorPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (dependencyObject is UIWindow window)
            {
                SetPositionOfMainMonitor((Position)dependencyPropertyChangedEventArgs.NewValue, window);
            }
        }

        /// <summary>
        /// If the new main position equals the current second-monitor position, the second monitor
        /// moves to the TransitionPosition in the table row for that position, so the two no longer
        /// match. The window is then docked at the top or bottom, or centered for any other value,
        /// using its current Width and Height.
        /// </summary>
        private static void SetPositionOfMainMonitor(Position position, UIWindow window)
        {
            var table = SettingsManager.Settings.UISettings.TransitionTable;
            if (position == SettingsManager.Settings.UISettings.SecondMonitorPosition)
            {
                var nextPosition = table.Find(r => r.CurrentPosition == position).TransitionPosition;
                SettingsManager.Settings.UISettings.SecondMonitorPosition = nextPosition;
            }

            switch (position)
            {
                case Position.Top:
                    var topWindow = Location.DockToTop(window.Width, window.Height);

                    window.Left = topWindow.X;
                    window.Top = topWindow.Y;
                    break;
                case Position.Bottom:
                    var bottomWindow = Location.DockToBottom(window.Width, window.Height);

                    window.Left = bottomWindow.X;
                    window.Top = bottomWindow.Y;
                    break;
                default:
                    var centerWindow = Location.Center(window.Width, window.Height);

                    window.Left = centerWindow.X;
                    window.Top = centerWindow.Y;
                    break;
            }
        }

        /// <summary>
        /// Turns on both blur and the inverted background; the overload below sets these two
        /// explicitly.
        /// </summary>
        public void ShowDialogMessage()
        {
            PopupGrayer.Visibility = Visibility.Visible;
            PopupGrayer.IsHitTestVisible = true;

            PopupGrayer.BlurBackground = true;
            PopupGrayer.UseInvertedBackground = true;
        }

        public void ShowDialogMessage(bool blurBackground, bool useInvertedBackground)
        {
            PopupGrayer.Visibility = Visibility.Visible;
            PopupGrayer.IsHitTestVisible = true;

            PopupGrayer.BlurBackground = blurBackground;
            PopupGrayer.UseInvertedBackground = useInvertedBackground;
        }

        public void HideDialogMessage()
        {
            // When the overlay is already hidden, the method returns here, so PopupContent and the
            // inner layer are left untouched.
            if (PopupGrayer.Visibility != Visibility.Visible)
            {
                return;
            }

            PopupGrayer.Visibility = Visibility.Collapsed;
            PopupGrayer.IsHitTestVisible = false;

            UIDispatcher.PopupContent = null;
            // Closing the outer layer always closes the nested layer as well.
            HidePopupDialogMessage();
        }

        public void ShowPopupDialogMessage()
        {
            PopupForPopup.Visibility = Visibility.Visible;
            PopupForPopup.IsHitTestVisible = true;

            PopupForPopup.BlurBackground = true;
            PopupForPopup.UseInvertedBackground = true;
        }

        public void ShowPopupDialogMessage(bool blurBackground, bool useInvertedBackground)
        {
            PopupForPopup.Visibility = Visibility.Visible;
            PopupForPopup.IsHitTestVisible = true;

            PopupForPopup.BlurBackground = blurBackground;
            PopupForPopup.UseInvertedBackground = useInvertedBackground;
        }

        /// <summary>
        /// Same early return as HideDialogMessage. It clears only PopupForPopupContent.
        /// </summary>
        public void HidePopupDialogMessage()
        {
            if (PopupForPopup.Visibility != Visibility.Visible)
            {
                return;
            }

            PopupForPopup.Visibility = Visibility.Collapsed;
            PopupForPopup.IsHitTestVisible = false;

            UIDispatcher.PopupForPopupContent = null;
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // With more than one screen, the window is centered on the primary screen by its
            // rendered size and MainMonitorPosition is ignored. For example, a 1920x1080 primary
            // screen and a 1280x1024 window give Left 320 and Top 28.
            if (Screen.ScreensCount > 1)
            {
                Left = (SystemParameters.PrimaryScreenWidth - ActualWidth) / 2;
                Top = (SystemParameters.PrimaryScreenHeight - ActualHeight) / 2;
            }
            else
            {
                SetPositionOfMainMonitor(SettingsManager.Settings.UISettings.MainMonitorPosition, this);
            }

            // Logs the initial display state and starts the first monitor inventory.
            CheckDisplay();
        }

        private void RegisterClick(object sender, MouseButtonEventArgs e)
        {
            // Restarts the dispatcher timer on a click unless the current page is validating
            // requisites. Screen content that is not an IPage never restarts it.
            if (UIDispatcher.ScreenContent is IPage page && !page.RequisitesValidator.ValidationInProgress)
            {
                UIDispatcher.StartTimer();
            }
        }

        private void ShowTerminalInfo(object sender, EventArgs e)
        {
            // Prevents a second info message box while one is already open.
            if (InfoPage.IsOpen)
            {
                return;
            }

            UIDispatcher.ShowMessageBox(new InfoPSPage());
        }

        private void HandleDialogResult(object sender, DialogEventArgs args)
        {
            // A completed dialog closes only the inner popup when that popup is a PopupBox flagged
            // IsPopupForPopup. Otherwise the main dialog closes and the current page, if any, gets
            // the result.
            if (UIDispatcher.PopupForPopupContent is PopupBox pb && pb.IsPopupForPopup)
            {
                UIDispatcher.CloseDialogWindowForPopup();
            }
            else
            {
                UIDispatcher.CloseDialogWindow();
                UIDispatcher.ScreenPage?.HandleDialogResult(args);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Detaches what the constructor and OnSourceInitialized attached, and stops the
        /// window-shift timer started in the constructor.
        /// </summary>
        public void Dispose()
        {
            _listener.Dispose();
            _listener.DisplayDevicesChanged -= DisplayDevicesChanged;
            UIDispatcher.SkinManager.SkinChanged -= SkinManagerSkinChanged;
            UIDispatcher.DeinitWindowShiftTimer();
        }



        /// <summary>
        /// Runs on a background thread, and any exception is logged instead of propagating. The
        /// work is done only when WMI reports at least one monitor.
        /// </summary>
        void UpdateMonitorDevices()
        {
            try
            {
                var devices = WmiQuery.GetMonitorDetails();
                if (devices.Count > 0)
                {
                    var view = Screen.Screens;
                    var displays = string.Empty;
                    // The counter covers every screen, primary included; for example, if the
                    // primary screen comes first, the next screen is labelled Display2.
                    int i = 1;
                    foreach (var screen in view)
                    {
                        if (screen.Primary)
                        {
                            displays += $"Main:{screen.DisplayInfo.ToString()}; ";
                        }
                        else
                        {
                            displays += $"Display{i}:{screen.DisplayInfo.ToString()}; ";
                        }

                        i++;
                    }

                    i = 1;
                    var deviceId = 0;
                    // Starts with both monitor slots. Each deviceId returned by AddToKioskDevices
                    // is removed from the list, and the slots left over get a removal time. For
                    // example, with a single WMI monitor, Monitor2 is marked as removed.
                    var list = new List<int>() { (int)DeviceType.Monitor, (int)DeviceType.Monitor2 };
                    foreach (var t in devices)
                    {
                        // At most two WMI monitors are recorded; the first goes to Monitor and the
                        // second to Monitor2.
                        if (i > 2)
                        {
                            break;
                        }

                        var deviceType = i == 1 ? DeviceType.Monitor : DeviceType.Monitor2;
                        // The key is Manufacturer/ProductCodeID, and the screen summary plus the
                        // WMI instance name is passed along with it.
                        _kioskDeviceManager.AddToKioskDevices(deviceType, t.Manufacturer + "/" + t.ProductCodeID, t.SerialNum, $"{displays} {t.InstanceName};", out deviceId, false, null, DeviceType.Monitor, DeviceType.Monitor2);
                        list.Remove(deviceId);
                        i++;
                    }

                    if (list.Count > 0)
                    {
                        foreach (var devId in list)
                        {
                            _kioskDeviceManager.SetTimeRemove((DeviceType)devId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

    }
}

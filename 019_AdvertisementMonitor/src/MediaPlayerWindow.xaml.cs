/*
 * Code-behind for the advertisement player window. It places the window on a monitor chosen from
 * settings, follows the full-screen and monitor settings through bindings to the shared
 * SettingsManager, and refreshes the News list from the advertisement manager on a timer.
 * WindowLoaded wires everything together: it binds the settings, positions the window, fetches
 * news at once and then every 30 minutes, and hands the native window handle to MediaElement.
 * Closing the window disposes it, which stops the timer and unloads the media. Changes to News are
 * published through INotifyPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Threading;
using log4net;
using SettingsConfig;
using SettingsConfig.Sections;
using Utilities;

namespace AdvertisementMonitor
{
    public partial class MediaPlayerWindow : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Created and started in WindowLoaded, stopped in Dispose.
        /// </summary>
        private DispatcherTimer dispatcherTimer;

        #region Logger

        private static readonly ILog Logger = LogManager.GetLogger("MediaPlayerWindow");
        #endregion

        #region SettingsManager

        private static SettingsManager settingsManager;

        public static SettingsManager SettingsManager
        {
            // Resolved lazily on first access and cached in a static field, so all windows of this
            // type share one instance.
            get { return settingsManager ?? (settingsManager = DependencyManager.Resolve<SettingsManager>()); }
        }
        #endregion

        #region PositionOfSecondMonitor

        public static readonly DependencyProperty PositionOfSecondMonitorProperty =
            DependencyProperty.Register(
                "PositionOfSecondMonitor",
                typeof(Position),
                typeof(MediaPlayerWindow),
                new PropertyMetadata(PositionOfSecondMonitorPropertyChangedCallback));

        /// <summary>
        /// Runs when the two-way binding set by SetMonitorPositiondBinding delivers a new position,
        /// and moves the window to match.
        /// </summary>
        private static void PositionOfSecondMonitorPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var targetWindow = dependencyObject as MediaPlayerWindow;
            if (targetWindow != null)
            {
                SetPositionOfSecondMonitor((Position)dependencyPropertyChangedEventArgs.NewValue, targetWindow);
            }
        }
        #endregion

        #region AdvertisementPlayerMonitor

        public static readonly DependencyProperty AdvertisementPlayerMonitorProperty =
            DependencyProperty.Register(
                "AdvertisementPlayerMonitor",
                typeof(string),
                typeof(MediaPlayerWindow),
                new PropertyMetadata(null, AdvertisementPlayerMonitorPropertyChangedCallback));

        public string AdvertisementPlayerMonitor
        {
            get { return (string)GetValue(AdvertisementPlayerMonitorProperty); }
            set { SetValue(AdvertisementPlayerMonitorProperty, value); }
        }

        /// <summary>
        /// Fires when the bound monitor name changes, including when the binding first attaches in
        /// WindowLoaded with a non-null value, and re-runs the window placement.
        /// </summary>
        private static void AdvertisementPlayerMonitorPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {

            var targetWindow = dependencyObject as MediaPlayerWindow;
            if (targetWindow != null)
            {
                targetWindow.InitMainWindow();
            }
        }
        #endregion

        #region FullScreenMode

        public static readonly DependencyProperty FullScreenModeProperty =
           DependencyProperty.Register(
               "FullScreenMode",
               typeof(bool),
               typeof(MediaPlayerWindow),
               new PropertyMetadata(false, FullScreenModePropertyChangedCallback));

        public bool FullScreenMode
        {
            get { return (bool)GetValue(FullScreenModeProperty); }
            set { SetValue(FullScreenModeProperty, value); }
        }

        private static void FullScreenModePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            var targetWindow = dependencyObject as MediaPlayerWindow;
            if (targetWindow != null)
            {
                if (eventArgs.Property == FullScreenModeProperty)
                {
                    targetWindow.WindowState = (bool)eventArgs.NewValue
                        ? WindowState.Maximized
                        : WindowState.Normal;
                    // Makes the media element re-measure for the new window state right away.
                    targetWindow.MediaElement.UpdateLayout();
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns one of two fixed identifiers depending on whether the skin setting equals "TAC";
        /// each read also stores the result in skinDependencyPhoneUid.
        /// </summary>
        public string SkinDependencyPhoneUid
        {
            get
            {
                skinDependencyPhoneUid = "1645";
                if (SettingsManager.Settings.UISettings.Skin == "TAC") skinDependencyPhoneUid = "1812";
                return skinDependencyPhoneUid;
            }
        }

        public MediaPlayerWindow()
        {
            InitializeComponent();
        }

        private void SetMonitorPositiondBinding()
        {

            // Two-way, so a position written through PositionOfSecondMonitorProperty is also
            // written back to the setting.
            Binding binding = new Binding
            {
                Source = SettingsManager,
                Path = new System.Windows.PropertyPath("Settings.UISettings.SecondMonitorPosition"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this, PositionOfSecondMonitorProperty, binding);
        }

        private void SetAdvertisementPlayerMonitorBinding()
        {
            // One-way: the window reacts to changes of the setting but never writes the monitor
            // name back.
            var binding = new Binding
                    {
                        Source = SettingsManager,
                        Path = new System.Windows.PropertyPath("Settings.UISettings.AdvertisementPlayerMonitor"),
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                        Mode = BindingMode.OneWay
                    };
            BindingOperations.SetBinding(this, AdvertisementPlayerMonitorProperty, binding);
        }

        private void SetFullScreenModeBinding()
        {

            Binding binding = new Binding
            {
                Source = SettingsManager,
                Path = new System.Windows.PropertyPath("Settings.UISettings.FullScreenMode"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.OneWay
            };
            BindingOperations.SetBinding(this, FullScreenModeProperty, binding);
        }

        /// <summary>
        /// Each branch asks Location for a top-left point that fits the current Width and Height,
        /// then applies it; any value other than Top or Bottom centres the window.
        /// </summary>
        private static void SetPositionOfSecondMonitor(Position position, MediaPlayerWindow window)
        {
            switch (position)
            {
                case Position.Top:
                    {
                        var points = Location.DockToTop(window.Width, window.Height);
                        window.Left = points.X;
                        window.Top = points.Y;
                    }
                    break;
                case Position.Bottom:
                    {
                        var points = Location.DockToBottom(window.Width, window.Height);
                        window.Left = points.X;
                        window.Top = points.Y;
                    }
                    break;
                default:
                    {
                        var points = Location.Center(window.Width, window.Height);
                        window.Left = points.X;
                        window.Top = points.Y;
                    }
                    break;
            }
        }

        #region News
        private List<string> news;

        /// <summary>
        /// Only assigning a new list raises PropertyChanged; adding to or removing from the current
        /// list notifies no one.
        /// </summary>
        public List<string> News
        {
            get { return news; }
            set
            {
                news = value;
                NotifyPropertyChanged("News");
            }
        }

        #endregion

        private string skinDependencyPhoneUid;

        private void InitMainWindow()
        {
            // With the wide-format option on and exactly one screen, the window is docked on that
            // screen at the configured position instead of being moved to another screen.
            if (SettingsManager.Settings.UISettings.WideFormatMonitor && Screen.Screens.Count() == 1)
            {
                // Re-attached on every call; attaching it can already position the window through
                // the change callback, and the explicit call below repositions with the current
                // setting.
                SetMonitorPositiondBinding();
                SetPositionOfSecondMonitor(SettingsManager.Settings.UISettings.SecondMonitorPosition, this);
            }
            else
            {
                var screens = Screen.Screens;
                var selectedMonitor = SettingsManager.Settings.UISettings.AdvertisementPlayerMonitor;

                foreach (var screen in screens)
                {
                    // With no monitor named, the first non-primary screen is chosen; with a name,
                    // the screen whose DisplayName equals it is chosen, primary or not. E.g. with
                    // an empty name and screens [primary, second], the second is chosen. If
                    // nothing matches, the window keeps its position and size.
                    if ((!string.IsNullOrEmpty(selectedMonitor) || !screen.Primary) && (string.IsNullOrEmpty(selectedMonitor) || screen.DisplayName == selectedMonitor))
                    {
                        Left = screen.Bounds.X;
                        Top = screen.Bounds.Y;
                        // A fixed 1280x1024 size applies in the Normal state; with FullScreenMode
                        // the window is maximized on the chosen screen instead.
                        Width = 1280;
                        Height = 1024;
                        WindowState = (SettingsManager.Settings.UISettings.FullScreenMode) ? WindowState.Maximized : WindowState.Normal;
                        return;
                    }
                }
            }

        }

        /// <summary>
        /// Bindings are attached before InitMainWindow reads the settings, and the native handle is
        /// taken only now that the window is loaded and has one.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            SetAdvertisementPlayerMonitorBinding();
            SetFullScreenModeBinding();
            InitMainWindow();
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += DispatcherTimerTick;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();
            // The direct call fetches news immediately and sets the interval to 30 minutes, so
            // later fetches follow at that pace rather than every second.
            DispatcherTimerTick(null, null);
            MediaElement.Handle = new WindowInteropHelper(this).Handle;
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            Dispose();
        }

        private void DispatcherTimerTick(object sender, EventArgs e)
        {
            try
            {
                // On failure, the exception is logged and News keeps its previous list.
                News = ModuleHelper.AdvertisementManager.News;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            // Every tick, including the direct call from WindowLoaded, leaves the timer at 30
            // minutes.
            dispatcherTimer.Interval = TimeSpan.FromMinutes(30);
        }

        /// <summary>
        /// Called from WindowClosing; it stops news refreshes and unloads the media element.
        /// </summary>
        public void Dispose()
        {
            dispatcherTimer.Stop();            
            MediaElement.Unload();
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String name)
        {
            // Copied to a local so that a subscriber removed between the null check and the call
            // cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}

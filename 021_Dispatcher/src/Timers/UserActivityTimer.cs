/*
 * Restarts the kiosk inactivity timer whenever the user presses a mouse button on the main window.
 * The constructor attaches preview mouse-down and mouse-up handlers to UIDispatcher.MainWindow.
 * Dispose removes them, looking the window up again, so it should run while MainWindow still
 * returns the same window. On each press, the down handler checks ResetAreYouHereTimerOnClick.
 * When that setting is on and no timer prompt is displayed, it calls StartTimer. The up handler
 * does nothing. Settings is resolved once, statically, and read again on each press.
 */
using System;
using System.Threading;
using System.Timers;
using System.Windows.Input;
using log4net;
using SettingsConfig;
using SettingsConfig.Sections;
using Utilities;
using Timer = System.Timers.Timer;

namespace Dispatcher.Timers
{
    /// <summary>
    /// Обработчик нажатий пользователя.
    /// </summary>
    internal class UserActivityTimer : IDisposable
    {
        #region Поля
        /// <summary>
        /// Логирование.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger("UserActivityTimer");
        /// <summary>
        /// Настройки UI.
        /// </summary>
        private static Settings Settings = DependencyManager.Resolve<SettingsManager>().Settings;
        #endregion

        /// <summary>
        /// Reads through the shared static Settings on every access, so a changed flag inside that
        /// object takes effect on the next click.
        /// </summary>
        private UISettings UISettings
        {
            get { return Settings.UISettings; }
        }

        #region Конструкторы
        /// <summary>
        /// Конструктор.
        /// </summary>
        public UserActivityTimer()
        {
            var window = Helpers.UIDispatcher.MainWindow;
            // Preview events tunnel from the root, so the window sees every press before child
            // controls handle it.
            Mouse.AddPreviewMouseDownHandler(window, MouseDownButtonHandler);
            Mouse.AddPreviewMouseUpHandler(window, MouseUpButtonHandler);
        }
        #endregion

        /// <summary>
        /// Освобождение ресурсов.
        /// </summary>
        public void Dispose()
        {
            var window = Helpers.UIDispatcher.MainWindow;
            Mouse.RemovePreviewMouseDownHandler(window, MouseDownButtonHandler);
            Mouse.RemovePreviewMouseUpHandler(window, MouseUpButtonHandler);
        }

        #region Методы

        /// <summary>
        /// Обработчик события Mouse.PreviewMouseDown.
        /// </summary>
        /// <param name="sender">Объект отправивший запрос.</param>
        /// <param name="e">Данные.</param>
        private void MouseDownButtonHandler(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (UISettings.ResetAreYouHereTimerOnClick)
                {
                    // Restarting while the prompt is on screen is skipped, so a click does not
                    // restart the countdown behind an open prompt.
                    if (Helpers.UIDispatcher.IsTimerDisplayed)
                    {
                        // диалог уже показан — ничего не перезапускаем
                        return;
                    }
                    Helpers.UIDispatcher.StartTimer();
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failure never escapes into WPF input routing and
                // the click still reaches its control.
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Обработчик события Mouse.PreviewMouseUp.
        /// </summary>
        /// <param name="sender">Объект отправивший запрос.</param>
        /// <param name="e">Данные.</param>
        private void MouseUpButtonHandler(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion
    }
}

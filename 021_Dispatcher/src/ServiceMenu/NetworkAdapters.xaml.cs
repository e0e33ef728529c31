/*
 * Shows network diagnostics in the service menu: connection status, ping and tracert to the kiosk
 * API host, and a SIM refresh for the first modem, all printed into the Console text box. Each
 * button handler disables the buttons, does its work off the UI thread and re-enables them in a
 * finally block, so only one operation runs at a time. Console updates and button state go through
 * Run.OnUiThread, which makes PrintConsole usable as the output callback for command-line tools. A
 * template selector picks a modem or LAN template for each adapter in the list.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Dispatcher.Context;
using Dispatcher.Helpers;
using Interfaces.Network;
using log4net;
using Utilities;

namespace Dispatcher.ServiceMenu
{
    /// <summary>
    /// Interaction logic for NetworkAdapters.xaml
    /// </summary>
    public partial class NetworkAdapters : UserControl
    {
        protected static readonly ILog Logger = LogManager.GetLogger("NetworkAdapters");

        /// <summary>
        /// Re-read from settings on every access, so a changed setting applies to the next click.
        /// The value must parse as an absolute URI with a recognisable host; for example
        /// "kiosk.local/api" has no scheme, fails TryCreate, and the fixed fallback address is used
        /// instead.
        /// </summary>
        protected Uri KioskApiURL =>
            (System.Uri.TryCreate(ModuleContext.Settings.NetworkSettings.KioskApiURL, UriKind.Absolute,
                out var Uri) && System.Uri.CheckHostName(Uri.Host) != UriHostNameType.Unknown)
                ? Uri
                :  new Uri("https://www.x.com");

        public NetworkAdapters()
        {
            InitializeComponent();
            // The handler detaches itself on first load, so the buttons are enabled once and not
            // again on later reloads of the control.
            Loaded += NetworkAdapters_Loaded;
        }

        void NetworkAdapters_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= NetworkAdapters_Loaded;
            EnablePingButtons(true);
        }

        /// <summary>
        /// The "== true" turns a null manager or modem list into false.
        /// </summary>
        static bool HasModem => ModuleContext.ConnectionManager?.Modems?.Any() == true;

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Uses the manager's cached IsConnected rather than a fresh check; with no manager the
            // status shows as absent.
            var hasInternet = false;
            if (ModuleContext.ConnectionManager is { } conn)
                hasInternet = conn.IsConnected;
            UpdateConnectionStatus(hasInternet);
        }

        /// <summary>
        /// Handler for the connection check button.
        /// </summary>
        void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            EnablePingButtons(false);
            Console.Text = $"Перевірка з'єднання ...\nАктивний адаптер: {ModuleContext.ConnectionManager?.CurrentInterface?.Name}";
            // The check runs on a thread-pool thread because CheckConnectionExists may block; the
            // text written just above stays until UpdateConnectionStatus replaces it.
            ThreadPool.QueueUserWorkItem(w =>
                {
                    try
                    {
                        UpdateConnectionStatus(ModuleContext.ConnectionManager?.CheckConnectionExists(false) == true);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message, ex);
                        // On failure the status text is not replaced; the error message is
                        // appended below it.
                        PrintConsole(ex.Message);
                    }
                    finally
                    {
                        EnablePingButtons(true);
                    }
                });
        }

        /// <summary>
        /// Replaces the whole console text rather than appending, so earlier output is cleared;
        /// callable from any thread.
        /// </summary>
        void UpdateConnectionStatus(bool status)
        {
            Run.OnUiThread(this, () =>
                Console.Text =
                    $"З'єднання {(status ? "наявне" : "відсутнє")}\nАктивний адаптер: {ModuleContext.ConnectionManager?.CurrentInterface?.Name} \n");
        }

        void PingButton_Click(object sender, RoutedEventArgs e)
        {
            EnablePingButtons(false);
            Console.Text = string.Empty;
            Run.OnBackgroundThread(() =>
                {
                    try
                    {
                        // On Windows "-n 10" sends ten echo requests; each output line is passed
                        // to PrintConsole as it arrives.
                        CmdCommand.RunCmdCommand($"ping -n 10 {KioskApiURL.Host}", PrintConsole);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions here are only logged, not printed to the console as in the
                        // SIM and connection handlers.
                        Logger.Error(ex.Message, ex);
                    }
                    finally
                    {
                        EnablePingButtons(true);
                    }
                });
        }

        void TracertButton_Click(object sender, RoutedEventArgs e)
        {
            EnablePingButtons(false);
            Console.Text = string.Empty;
            Run.OnBackgroundThread(() =>
                {
                    try
                    {
                        CmdCommand.RunCmdCommand($"tracert {KioskApiURL.Host}", PrintConsole);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message, ex);
                    }
                    finally
                    {
                        EnablePingButtons(true);
                    }
                });
        }

        void RefreshSimButton_Click(object sender, RoutedEventArgs e)
        {
            EnablePingButtons(false);
            Console.Text = "Оновлення даних SIM...\n";

            Run.OnBackgroundThread(() =>
                {
                    try
                    {
                        // Only the first modem is refreshed, even when several are present.
                        var modem = ModuleContext.ConnectionManager?.Modems?.FirstOrDefault();
                        if (modem == null)
                        {
                            PrintConsole("Не знайдено модем для оновлення даних SIM.");
                            // Returning inside try still runs the finally block, so the buttons
                            // are re-enabled.
                            return;
                        }

                        var success = modem.RefreshSimInfo(out var message);
                        PrintConsole((success ? "Готово" : "Помилка") + $": {message}");

                        // Re-reads the adapter list so the updated SIM data shows.
                        RefreshAdaptersList();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message, ex);
                        PrintConsole(ex.Message);
                    }
                    finally
                    {
                        EnablePingButtons(true);
                    }
                });
        }

        void RefreshAdaptersList()
        {
            Run.OnUiThread(this, () =>
                {
                    // UpdateTarget re-reads the bound source property; if ItemsSource is not bound
                    // the expression is null and nothing happens.
                    var binding = System.Windows.Data
                        .BindingOperations.GetBindingExpression(AdaptersList, ItemsControl.ItemsSourceProperty);
                    binding?.UpdateTarget();
                });
        }

        public void PrintConsole(string text)
        {
            Run.OnUiThread(this, () =>
            {
                Console.Text += text + "\n";
                Scroll.ScrollToBottom();
            });

            // Called on the caller's thread on every print, after the UI update is only queued.
            UIDispatcher.StartTimer();
        }

        void EnablePingButtons(bool enabled)
        {
            Run.OnUiThread(this, () =>
            {
                CheckConnectionButton.IsEnabled = enabled;
                PingButton.IsEnabled = enabled;
                TracertButton.IsEnabled = enabled;
                // The SIM button needs a modem too, so it stays disabled when none is present even
                // when the others are enabled.
                RefreshSimButton.IsEnabled = enabled && HasModem;
            });
        }
    }

    class NetworkAdaptersTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ModemTemplate { get; set; }
        public DataTemplate LanTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // RAS interfaces get the modem template and all others the LAN template; items that
            // are not INetworkInterface fall back to the base selector, which returns null.
            if (item is INetworkInterface adapter)
                return !adapter.IsRasInterface ? LanTemplate : ModemTemplate;

            return base.SelectTemplate(item, container);
        }
    }
}

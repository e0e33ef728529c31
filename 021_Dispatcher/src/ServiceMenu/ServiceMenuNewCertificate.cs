using System;
using System.IO;
using System.Windows;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Garvifen.Terminal.Modules;
using log4net;

namespace Dispatcher.ServiceMenu
{
    /// <summary>
    /// Service menu page that installs a new terminal certificate from a PFX file (with its
    /// password) into the certificate store.
    /// </summary>
    public partial class ServiceMenuNewCertificate : ServiceMenuPage
    {
        private static readonly ILog Logger = LogManager.GetLogger("ServiceMenuNewCertificate");

        public ServiceMenuNewCertificate()
        {
            InitializeComponent();
        }

        private void ButtonInstallClick(object sender, RoutedEventArgs e)
        {
            // Surrounding spaces are trimmed. A relative path is resolved against the current
            // directory.
            var path = PathBox.Text?.Trim();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                StatusText.Text = "Файл сертифіката не знайдено";
                return;
            }

            try
            {
                // Any failure here, including a wrong password, ends in the catch below and is
                // shown in the status text.
                var certificate = Certificates.ImportFromPFX(File.ReadAllBytes(path), PasswordBox.Password);
                Logger.InfoFormat("Встановлено сертифікат {0} ({1})", certificate.SerialNumber, path);
                var terminalId = Certificates.GetTerminalID(certificate);
                // The certificate stays installed even when its terminal number is not positive;
                // only the message differs.
                StatusText.Text = terminalId > 0
                    ? $"Сертифікат встановлено. Термінал #{terminalId}"
                    : "Сертифікат встановлено, але номер терміналу в ньому невірний";
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                StatusText.Text = "Не вдалося встановити сертифікат: " + ex.Message;
            }
            finally
            {
                // The password is cleared after every attempt, whether it succeeded or failed.
                PasswordBox.Clear();
            }
        }

        private void ButtonBackClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadPage(new ServiceMenuBase());
        }
    }
}

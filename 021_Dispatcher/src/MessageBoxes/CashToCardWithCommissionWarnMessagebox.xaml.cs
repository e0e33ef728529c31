using System;
using System.Windows;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Containers;
using Dispatcher.Helpers;

namespace Dispatcher.MessageBoxes
{
    /// <summary>
    /// Відображення: Невідомий BIN, перерахування з комісією.
    /// </summary>
    public partial class CashToCardWithCommissionWarnMessagebox : PopupBox
    {
        /// <summary>
        /// Визов колбэка при нажатии "Оплатить с комиссией".
        /// </summary>
        private readonly Action _onPayWithCommission;

        /// <summary>
        /// Конструктор.
        /// </summary>
        public CashToCardWithCommissionWarnMessagebox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Конструктор с обработчиком кнопки "Оплатить с комиссией".
        /// </summary>
        /// <param name="onPayWithCommission">Обработчик кнопки "Оплатить с комиссией".</param>
        public CashToCardWithCommissionWarnMessagebox(Action onPayWithCommission)
            : this()
        {
            _onPayWithCommission = onPayWithCommission;
        }

        /// <summary>
        /// Обработчик нажатия на кнопку "Перейти в сервис Интернет-Банкинг и Банковские сервисы".
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="e">Данные.</param>
        private void BanksButtonClick(object sender, RoutedEventArgs e)
        {
            Logger.Info($"Невідомий BIN: клієнт пішов обирати банк у «Банки та фін. послуги».");
            // The flag is set before the banking group loads, so it is already in place there.
            ClientServiceManager.SkipCardBinsCheck = true;
            UIDispatcher.CloseDialogWindow();
            UIDispatcher.LoadGroup(Context.ServiceContext.ServicesContext.BankingGroupId);
        }

        /// <summary>
        /// Обработчик нажатия на кнопку "Оплатить с комиссией".
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="e">Данные.</param>
        private void PayWithCommissionButtonClick(object sender, RoutedEventArgs e)
        {
            Logger.Info($"Невідомий BIN: клієнт погодився сплатити з комісією.");
            // The dialog is closed before the callback runs, so whatever the callback opens does
            // not appear under this popup.
            WindowCommands.CloseDialogWindow.Execute(this);
            try
            {
                // With the parameterless constructor the callback is null, and the button only
                // closes the dialog. Exceptions from the callback are logged after the popup is
                // already closed.
                _onPayWithCommission?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}

using System.Windows;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;

namespace Dispatcher.Controls
{
    /// <summary>
    /// Контрол-кнопка главного окна, открывающий сервисное меню (UIDispatcher.ShowServiceMenu
    /// сам решает, можно ли его открыть на текущей странице).
    /// </summary>
    public class ServiceMenuActivator : ActivatorLabel
    {
        private const byte _activationInterval = 2;

        static ServiceMenuActivator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ServiceMenuActivator),
                new FrameworkPropertyMetadata(typeof(ServiceMenuActivator)));
        }

        public ServiceMenuActivator()
        {
            ActivationInterval = _activationInterval;
            ActivateCommand = new RelayCommand(o => UIDispatcher.ShowServiceMenu());
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Interfaces.ClientService;
using Interfaces.UI.Interfaces;

using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Panels;
using Dispatcher.Helpers;

using Utilities.ExtensionHelpers;

using Page = Dispatcher.Controls.Page;

namespace Dispatcher.AnimationKeyboards
{
    /// <summary>
    /// Base of the on-screen keyboards that UIDispatcher shows in the window's KeyboardContainer.
    /// ShowKeyboard reads the callbacks and the logo from the parameters ("nextCallback",
    /// "backCallback", "closeCallback", "logoImage"). Next hides the keyboard and hands the
    /// keyboard's result to the next callback; Back hides it and runs the close, then the back
    /// callback. Named elements LogoPanel, LogoImage and InputHost are used where a view has them.
    /// </summary>
    public class KeyboardPage : Page, IAnimatableKeyboard
    {
        private ICommand _nextCommand;
        private ICommand _backCommand;
        private string _message;

        private Action<object> _nextCallback;
        private Action _backCallback;
        private Action _closeCallback;

        public KeyboardPage()
        {
            NextCommand = new RelayCommand(Next, o => CanNext());
            BackCommand = new RelayCommand(o => Back());
            Visibility = Visibility.Collapsed;
        }

        public ICommand NextCommand
        {
            get { return _nextCommand; }
            set
            {
                if (_nextCommand == value)
                    return;

                _nextCommand = value;
                NotifyPropertyChanged();
            }
        }

        public ICommand BackCommand
        {
            get { return _backCommand; }
            set
            {
                if (_backCommand == value)
                    return;

                _backCommand = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The input being edited; the keyboard writes into it.
        /// </summary>
        public IBaseInput AttachedControl { get; private set; }

        /// <summary>
        /// The attached control's Tag, shown as the keyboard's caption.
        /// </summary>
        public string Message
        {
            get { return _message; }
            private set
            {
                if (_message == value)
                    return;

                _message = value;
                NotifyPropertyChanged();
            }
        }

        public void ShowKeyboard(IBaseInput attachedControl, Dictionary<string, object> parameters = null, IClientService clientService = null)
        {
            parameters = parameters ?? new Dictionary<string, object>();

            // A next callback may take the keyboard's result (Action<object>) or nothing (Action).
            var next = parameters.SafeValue("nextCallback");
            _nextCallback = next as Action<object> ?? (next is Action action ? o => action() : (Action<object>)null);
            _backCallback = parameters.SafeValue("backCallback") as Action;
            _closeCallback = parameters.SafeValue("closeCallback") as Action;

            // Shown again for another input without being hidden: the previous one is let go.
            if (AttachedControl != null)
                AttachedControl.PropertyChanged -= AttachedControlPropertyChanged;

            AttachedControl = attachedControl;
            Message = attachedControl?.Tag?.ToString() ?? string.Empty;

            ShowLogo(parameters.SafeValue("logoImage") as ImageSource);

            // An input that stands on no page (made in code for this keyboard) is shown inside it.
            if (FindName("InputHost") is ContentPresenter host)
            {
                var element = attachedControl as FrameworkElement;
                host.Content = element != null && element.Parent == null && VisualTreeHelper.GetParent(element) == null
                    ? element
                    : null;
            }

            OnShowKeyboard(parameters, clientService);
            if (attachedControl != null)
                attachedControl.PropertyChanged += AttachedControlPropertyChanged;
            ShowAsKeyboard();

            Logger.InfoFormat("Відкриття спливаючої клавіатури {0} для: {1} [{2}]", GetType().Name, attachedControl?.Name, Message);
        }

        public void HideControl()
        {
            Logger.InfoFormat("Закриття клавіатури {0} {1} [{2}]", GetType().Name, AttachedControl?.Name, Message);

            UIDispatcher.BlurWindow(false);
            Visibility = Visibility.Collapsed;
            if (AttachedControl != null)
                AttachedControl.PropertyChanged -= AttachedControlPropertyChanged;
            OnHideKeyboard();

            if (FindName("InputHost") is ContentPresenter host)
            {
                host.Content = null;
            }
        }

        /// <summary>
        /// Reads the keyboard's own parameters and attaches its keys to AttachedControl.
        /// </summary>
        protected virtual void OnShowKeyboard(Dictionary<string, object> parameters, IClientService clientService) { }

        protected virtual void OnHideKeyboard() { }

        /// <summary>
        /// Runs on each change of the attached control's text while the keyboard is shown.
        /// </summary>
        protected virtual void OnAttachedTextChanged() { }

        /// <summary>
        /// By default the attached input must be complete.
        /// </summary>
        protected virtual bool CanNext()
        {
            return AttachedControl?.IsComplete == true;
        }

        /// <summary>
        /// Applies the input and returns what the next callback receives: by default the attached
        /// control's text.
        /// </summary>
        protected virtual object OnNext()
        {
            return AttachedControl?.Text;
        }

        /// <summary>
        /// Hides the keyboard and hands result to the next callback.
        /// </summary>
        protected void Complete(object result)
        {
            var callback = _nextCallback;
            HideControl();
            callback?.Invoke(result);
        }

        private void Next(object commandParameter)
        {
            Complete(OnNext());
        }

        protected void Back()
        {
            // Order is hide, then the close callback, then the back callback.
            HideControl();
            _closeCallback?.Invoke();
            _backCallback?.Invoke();
        }

        private void AttachedControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Text")
                OnAttachedTextChanged();
        }

        private void ShowLogo(ImageSource logoImage)
        {
            var logoPanel = FindName("LogoPanel") as ServiceLogoPanel;
            var image = FindName("LogoImage") as Image;

            // Without a supplied image the service logo panel is shown; otherwise only the image.
            if (logoPanel != null)
            {
                logoPanel.UpdateControl(null);
                logoPanel.Visibility = logoImage == null ? Visibility.Visible : Visibility.Collapsed;
            }

            if (image != null)
            {
                image.Source = logoImage;
                image.Visibility = logoImage == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}

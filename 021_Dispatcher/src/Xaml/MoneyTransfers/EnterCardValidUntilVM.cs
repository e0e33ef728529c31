/*
 * View model for the card expiry step: the bound Text and IsComplete properties feed a lazily
 * created NextCommand that can execute only while IsComplete is true. Running the command stores
 * Text in the shared user variables under "card_valid_till", then either invokes NextAction or
 * closes the dialog window when no continuation was given. Uninitialize drops the command and the
 * continuation and raises a change for NextCommand so bindings fetch a new instance.
 */
using System;
using System.Windows.Input;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.MoneyTransfers
{
    internal class EnterCardValidUntilVM : PageVM, IUninitializableModel
    {
        public Action NextAction;

        public ICommand NextCommand
        {
            get
            {
                // CanExecute reads IsComplete each time it is queried, so it follows the current
                // value rather than the value at creation.
                return _nextCommand ?? (_nextCommand = new RelayCommand(
                    ExecuteNext,
                    o => IsComplete));
            }
        }

        public bool IsComplete
        {
            get { return _isComplete; }
            set
            {
                // Equal values return early, so no change notification is raised for a repeated
                // assignment.
                if (value == _isComplete)
                {
                    return;
                }
                _isComplete = value;
                NotifyPropertyChanged("IsComplete");
            }
        }
        public string Text
        {
            get { return _text; }
            set
            {
                if (value == _text)
                {
                    return;
                }
                _text = value;
                NotifyPropertyChanged("Text");
            }
        }

        private bool _isComplete;
        private string _text;

        private ICommand _nextCommand;

        public void Uninitialize()
        {
            // After this the getter builds a fresh command on the same instance whose NextAction
            // is now null, so executing it closes the dialog window instead of continuing.
            _nextCommand = null;
            NextAction = null;
            NotifyPropertyChanged("NextCommand");
        }

        private void ExecuteNext(object o)
        {
            ClientServiceContext.UserVariables["card_valid_till"] = Text;
            if (NextAction != null)
            {
                NextAction?.Invoke();
            }
            else
            {
                UIDispatcher.CloseDialogWindow();
            }
        }
    }
}

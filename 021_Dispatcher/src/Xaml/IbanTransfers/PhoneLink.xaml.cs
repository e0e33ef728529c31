/*
 * Page with a single Next command that calls RequisitesValidator.BeginValidate; the code-behind
 * reads and stores no values of its own.
 */
using Dispatcher.Controls.Commands;
using System.Windows.Input;

namespace Dispatcher.Xaml.IbanTransfers
{
    /// <summary>
    /// Логика взаимодействия для PhoneLink.xaml
    /// </summary>
    public partial class PhoneLink
    {

        public ICommand NextCommand { get;  }

        public PhoneLink()
        {            
            NextCommand = new RelayCommand(ExecuteNextCommand);
            InitializeComponent();
        }

        protected void ExecuteNextCommand(object args)
        {
            RequisitesValidator.BeginValidate();
        }
    }
}

/*
 * AccountEnter is a page with two bindable commands, Back and Next. By default they run
 * WindowCommands.LoadPreviousPage and WindowCommands.Validate. Its constructor loads the display
 * pattern and masks of the AccountID input from the settings of the current service.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Dispatcher.Controls;
using Dispatcher.Controls.Inputs;
using Dispatcher.Controls.Keyboards;

namespace Dispatcher.Xaml.MiddlewarePages
{
	/// <summary>
	/// Логика взаимодействия для AccountEnter.xaml
	/// </summary>
	public partial class AccountEnter : Page
	{

		/// <summary>
		/// Both command properties report changes through
		/// BaseContentControl.PropertyChangedCallback. A binding or setter can replace the default
		/// command for one page instance.
		/// </summary>
		public static readonly DependencyProperty BackCommandProperty = DependencyProperty.Register("BackCommand", typeof(System.Windows.Input.ICommand), typeof(AccountEnter), new PropertyMetadata(Commands.WindowCommands.LoadPreviousPage, Controls.Base.BaseContentControl.PropertyChangedCallback));
		public System.Windows.Input.ICommand BackCommand
		{
			get { return (System.Windows.Input.ICommand)GetValue(BackCommandProperty); }
			set { SetValue(BackCommandProperty, value); }
		}

		public static readonly DependencyProperty NextCommandProperty = DependencyProperty.Register("NextCommand", typeof(System.Windows.Input.ICommand), typeof(AccountEnter), new PropertyMetadata(Commands.WindowCommands.Validate, Controls.Base.BaseContentControl.PropertyChangedCallback));
		public System.Windows.Input.ICommand NextCommand
		{
			get { return (System.Windows.Input.ICommand)GetValue(NextCommandProperty); }
			set { SetValue(NextCommandProperty, value); }
		}

		public AccountEnter()
		{
			InitializeComponent();

			// The account input takes the service's settings for it, as the account page of an
			// account service (Accounts/CredentialsEnter) does.
			var serviceId = ClientServiceContext.CurrentServiceID;
			// All four values come from the AccountID section of the service that is current while
			// the page is built. They are read once, so a later change of the current service does
			// not reach an existing page.
			AccountID.DisplayPattern = ServiceDictionary.GetValue<string>(serviceId, "AccountID", "DisplayPattern");
			AccountID.FullMask = ServiceDictionary.GetValue<string>(serviceId, "AccountID", "FullMask");
			AccountID.CompleteMask = ServiceDictionary.GetValue<string>(serviceId, "AccountID", "CompleteMask");
			AccountID.ProcessMask = ServiceDictionary.GetValue<string>(serviceId, "AccountID", "ProcessMask");
		}
	}
}

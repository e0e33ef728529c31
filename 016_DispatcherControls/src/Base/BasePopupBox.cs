using System.Windows;
using Interfaces.ClientService;
using Interfaces.Event.Dialog;
using Interfaces.Language;
using Interfaces.UI;
using Utilities;

namespace Dispatcher.Controls.Base
{
	/// <summary>
	/// Content of a dialog window. RaiseDialogCompletedEvent tells the window (which handles the
	/// bubbling DialogCompleted event) how the dialog ended; TimerTimeout is called when the
	/// dialog's timer runs out, before the dialog closes.
	/// </summary>
	public class BasePopupBox : BaseContentControl, ITimeoutNotifiable, ICloseNotifiable
	{
		public static readonly RoutedEvent DialogCompletedEvent =
			EventManager.RegisterRoutedEvent("DialogCompleted", RoutingStrategy.Bubble, typeof(DialogResultEventHandler), typeof(BasePopupBox));

		public event DialogResultEventHandler DialogCompleted
		{
			add { AddHandler(DialogCompletedEvent, value); }
			remove { RemoveHandler(DialogCompletedEvent, value); }
		}

		public void RaiseDialogCompletedEvent(DialogResult result = DialogResult.OK)
		{
			RaiseEvent(new DialogEventArgs(result) { RoutedEvent = DialogCompletedEvent, Source = this });
		}

		/// <summary>Seconds the dialog stays open without a touch (UIDispatcher's message box timer).</summary>
		public int Timeout { get; set; } = 60;

		public virtual void TimerTimeout()
		{
		}

		/// <summary>Called by UIDispatcher while the dialog is still shown, before it closes.</summary>
		public virtual void WindowClosing()
		{
		}

		/// <summary>Called by UIDispatcher after the dialog has closed.</summary>
		public virtual void WindowClosed()
		{
		}

		protected IClientServiceContext ClientServiceContext => ClienServiseContext;

		protected static IClientServiceManager ClientServiceManager => DependencyManager.Resolve<IClientServiceManager>();

		protected static ILanguageContext LanguageContext => DependencyManager.Resolve<ILanguageContext>();

		protected static IClientService ClientService => ClientServiceManager.CurrentItem;

		protected static Interfaces.RequisitesValidation.IRequisitesValidator RequisitesValidator => DependencyManager.Resolve<Interfaces.RequisitesValidation.IRequisitesValidator>();
	}
}

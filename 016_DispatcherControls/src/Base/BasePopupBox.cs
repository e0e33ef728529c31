using System.Windows;
using Interfaces.Event.Dialog;
using Interfaces.UI;

namespace Dispatcher.Controls.Base
{
	/// <summary>
	/// Content of a dialog window. RaiseDialogCompletedEvent tells the window (which handles the
	/// bubbling DialogCompleted event) how the dialog ended; TimerTimeout is called when the
	/// dialog's timer runs out, before the dialog closes.
	/// </summary>
	public class BasePopupBox : BaseContentControl, ITimeoutNotifiable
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

		public virtual void TimerTimeout()
		{
		}
	}
}

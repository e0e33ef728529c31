/*
 * Provides a general confirmation popup with a message, a yes button, a reject button and an extra
 * button whose label is translated at construction. Yes and the extra button run their delegate
 * when one is set and otherwise raise the dialog-completed event. Reject runs its delegate and
 * then always closes the dialog. The bindable properties raise change notifications so the XAML
 * updates when callers set them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls.Containers;
using Interfaces.Language;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.MessageBoxes
{
	/// <summary>
	/// Interaction logic for MessageBoxExitToWindowsDialogWindow.xaml
	/// </summary>
	[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
	public partial class MessageBoxExitToWindowsDialogWindow : PopupBox
	{
		/// <summary>
		/// Static, so the resolved context is shared across all instances and resolved at most
		/// once.
		/// </summary>
		private static ILanguageContext languageContext;
		protected ILanguageContext LanguageContext => languageContext = languageContext ?? DependencyManager.Resolve<ILanguageContext>();
		
		public MessageBoxExitToWindowsDialogWindow() : base()
		{
			InitializeComponent();
			// Callers can overwrite this label after construction through the property.
			AdditionalBtnText = LanguageContext.Translate("0", "Відкрити FTP");
		}

		public Action Approve { get; set; }
		public Action ApproveAdditional { get; set; }
		public Action Reject { get; set; }
        public Action Timeout { get; set; }

        private bool _isErrorMessageBox;
        public bool IsErrorMessageBox
        {
            get => _isErrorMessageBox;
            set { _isErrorMessageBox = value; NotifyPropertyChanged(); }
        }

        private bool _useGreenYesButton;
        public bool UseGreenYesButton
        {
            get => _useGreenYesButton;
            set { _useGreenYesButton = value; NotifyPropertyChanged(); }
        }

        private string _message;
        public string Message
        {
            get => _message;
            set { _message = value; NotifyPropertyChanged(); }
        }

        private string _additionalBtnText;
        public string AdditionalBtnText
        {
            get => _additionalBtnText;
            set { _additionalBtnText = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// When ApproveAdditional is set, no completion event is raised here; ending the dialog is
        /// left to the delegate.
        /// </summary>
        private void AdditionalOkButton_Click(object sender, RoutedEventArgs e)
		{
            if (ApproveAdditional != null) { ApproveAdditional(); }
            else { RaiseDialogCompletedEvent(); }
		}

		private void OKButtonClick(object sender, RoutedEventArgs e)
		{
			if(Approve!=null)
            { Approve(); }
            else
            { RaiseDialogCompletedEvent(); }
		}

		private void Reject_Click(object sender, RoutedEventArgs e)
		{
            Reject?.Invoke();
            WindowCommands.CloseDialogWindow.Execute(this);
		}

        /// <summary>
        /// Timeout runs before the base timeout handling.
        /// </summary>
        public override void TimerTimeout()
        {
            Timeout?.Invoke();
            base.TimerTimeout();
        }
    }
}

/*
 * Collects an email address in a popup, prefilled from the service's variables or, failing that,
 * the global ones. Next writes the text to both variable sets, closes the dialog and passes the
 * email to NextAction. Back closes the dialog and calls BackAction. Both commands are dependency
 * properties with window-command defaults, but the constructor replaces them with relay commands
 * bound to these handlers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Utilities.ExtensionHelpers;

namespace Dispatcher.MessageBoxes
{
	[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class MessageBoxEmailEnter
    {
		public MessageBoxEmailEnter() : base()
		{
            InitializeComponent();
            
            BackCommand = new Controls.Commands.RelayCommand(BackCommandExecute);
            NextCommand = new Controls.Commands.RelayCommand(NextCommandExecute);
            // Tries the service's "email" variable first; a null service or value falls back to
            // the global "email", and null-conditionals leave the box empty if neither exists.
            EmailTextBox.Text = ClientService?.Variables.ValueFor<string>("email") ?? ClientServiceManager?.GlobalVariables?.ValueFor<string>("email");

        }

		/// <summary>
		/// LoadPreviousPage is only the registered default; the constructor's SetValue overrides it
		/// with BackCommandExecute for each instance.
		/// </summary>
		public static readonly DependencyProperty BackCommandProperty = DependencyProperty.Register("BackCommand", typeof(ICommand), typeof(MessageBoxEmailEnter),
		                                             new PropertyMetadata(Commands.WindowCommands.LoadPreviousPage, PropertyChangedCallback));
		
		public static readonly DependencyProperty NextCommandProperty = DependencyProperty.Register("NextCommand", typeof(ICommand), typeof(MessageBoxEmailEnter),
		                                             new PropertyMetadata(Commands.WindowCommands.Validate, PropertyChangedCallback));
		
        public Action<string> NextAction { get; set; }
        public Action BackAction { get; set; }
        
        public ICommand BackCommand
        {
	        get => (ICommand)GetValue(BackCommandProperty);
	        set => SetValue(BackCommandProperty, value);
        }
        
        public ICommand NextCommand
        {
	        get => (ICommand)GetValue(NextCommandProperty);
	        set => SetValue(NextCommandProperty, value);
        }
        
		/// <summary>
		/// The email is saved even when empty, and the dialog is closed before NextAction runs.
		/// </summary>
		private void NextCommandExecute(object o)
        {
            var email = EmailTextBox.Text;
            ClientService.Variables.SetValue("email", email);
            ClientServiceManager.GlobalVariables.SetValue("email", email);
            UIDispatcher.CloseDialogWindow();
            NextAction?.Invoke(email);
        }

        private void BackCommandExecute(object o)
        {
            UIDispatcher.CloseDialogWindow();
            BackAction?.Invoke();
        }
    }
}

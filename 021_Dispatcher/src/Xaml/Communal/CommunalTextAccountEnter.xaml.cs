/*
 * Page for typing an account as text. The Back and Next dependency properties default to
 * LoadPreviousPage and Validate, and the constructor replaces both with wrappers. Next routes
 * through the phone-number check before validating. Back can invalidate a multi-service entry
 * before navigating back.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using JetBrains.Annotations;
using Dispatcher.Commands;
using Dispatcher.Context;

namespace Dispatcher.Xaml.Communal
{
    public partial class CommunalTextAccountEnter : Page
    {
        public CommunalTextAccountEnter()
        {
            InitializeComponent();
            NextCommand=new RelayCommand(ExecuteNextCommand);
            BackCommand=new RelayCommand(ExecuteBackCommand);
        }

        public ICommand BackCommand
        {
            get { return (ICommand)GetValue(BackCommandProperty); }
            set { SetValue(BackCommandProperty, value); }
        }
        /// <summary>
        /// The default command is used only until the constructor assigns the wrapper.
        /// </summary>
        public static readonly DependencyProperty BackCommandProperty = DependencyProperty.Register("BackCommand", typeof(ICommand), typeof(CommunalTextAccountEnter), new PropertyMetadata(WindowCommands.LoadPreviousPage, BaseContentControl.PropertyChangedCallback));

        public ICommand NextCommand
        {
            get { return (ICommand) GetValue(NextCommandProperty); }
            set { SetValue(NextCommandProperty, value); }
        }
        public static readonly DependencyProperty NextCommandProperty = DependencyProperty.Register("NextCommand", typeof(ICommand), typeof(CommunalTextAccountEnter), new PropertyMetadata(WindowCommands.Validate, BaseContentControl.PropertyChangedCallback));

        private void ExecuteNextCommand(object obj)
        {
            // Validation is passed as a callback, so it runs only when CheckIfNeedEnterPhoneNumber
            // invokes it.
            UIDispatcher.CheckIfNeedEnterPhoneNumber(() =>
            {
                WindowCommands.Validate.Execute(obj);
            });            
        }

        private void ExecuteBackCommand(object obj)
        {
            // In multi-service mode, leaving the page that is this service's entry page marks the
            // service as not valid before navigating back.
            if (ClientServiceContext.IsMultiService && ClientService.EntryPage.EndsWith("CommunalTextAccountEnter"))
            {
                ClientService.IsValid = false;
            }
            WindowCommands.LoadPreviousPage.Execute(obj);
        }
    }
}

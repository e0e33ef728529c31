/*
 * Code-behind for the communal account entry page, which exposes Back and Next as dependency
 * properties whose metadata defaults are the window's previous-page and validate commands. The
 * constructor replaces both defaults with relay commands. Next runs the phone-number check and
 * passes it the validate command as a continuation. Back marks the client service invalid when
 * several services are active and this page is the service's entry page, then loads the previous
 * page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Commands;

using Garvifen.BusinessObjects.CommunalProperties;
using Newtonsoft.Json;
using Dispatcher.Helpers;
using Utilities;
using Garvifen.BusinessObjects;
using Utilities.ExtensionHelpers;
using AutoMapper;
using Garvifen.BusinessObjects.CommunalProperties.DTO;

namespace Dispatcher.Xaml.Communal
{
    /// <summary>
    /// Interaction logic for CommunalAccountEnter.xaml
    /// </summary>
    public partial class CommunalAccountEnter : Dispatcher.Controls.Page
    {
        public static readonly DependencyProperty BackCommandProperty =
            DependencyProperty.Register("BackCommand", typeof(ICommand), typeof(CommunalAccountEnter),
            new PropertyMetadata(WindowCommands.LoadPreviousPage, BaseContentControl.PropertyChangedCallback));

        public static readonly DependencyProperty NextCommandProperty =
            DependencyProperty.Register("NextCommand", typeof(ICommand), typeof(CommunalAccountEnter),
            new PropertyMetadata(WindowCommands.Validate, BaseContentControl.PropertyChangedCallback));

        public ICommand BackCommand
        {
            get { return (ICommand)GetValue(BackCommandProperty); }
            set { SetValue(BackCommandProperty, value); }
        }


        public ICommand NextCommand
        {
            get { return (ICommand)GetValue(NextCommandProperty); }
            set { SetValue(NextCommandProperty, value); }
        }



        public CommunalAccountEnter()
        {
            InitializeComponent();

            // These assignments override the metadata defaults, so bindings receive the wrapped
            // commands rather than the raw window commands.
            this.NextCommand = new RelayCommand(ExecuteNextCommand);
            this.BackCommand = new RelayCommand(ExecuteBackCommand);
        }

        private void ExecuteNextCommand(object obj)
        {
            // Validation is not run directly but handed to CheckIfNeedEnterPhoneNumber as a
            // callback.
            UIDispatcher.CheckIfNeedEnterPhoneNumber(
                () =>
                {
                    WindowCommands.Validate.Execute(obj);
                });

        }

        private void ExecuteBackCommand(object obj)
        {
            // The entry-page test is a suffix match on the class name, so a namespace-qualified
            // name such as Dispatcher.Xaml.Communal.CommunalAccountEnter also matches.
            if (ClientServiceContext.IsMultiService && ClientService.EntryPage.EndsWith(nameof(CommunalAccountEnter)))
            {
                // Only in the multi-service case with this page as the entry is the service
                // flagged invalid. Every other case goes straight back.
                ClientService.IsValid = false;
            }

            WindowCommands.LoadPreviousPage.Execute(obj);
        }
    }
}

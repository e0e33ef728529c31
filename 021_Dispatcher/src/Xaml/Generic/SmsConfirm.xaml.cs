/*
 * Page for entering an SMS code. It exposes SmsCode with change notification, plus Back and Next
 * commands as dependency properties. The commands default to WindowCommands.LoadPreviousPage and
 * WindowCommands.Validate, and changes to them go through
 * BaseContentControl.PropertyChangedCallback.
 */
using System.Windows;
using System.Windows.Input;
using Dispatcher;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Utilities;
using Garvifen.BusinessObjects;
using Dispatcher.Controls.Base;

namespace Dispatcher.Xaml.Generic
{
    public partial class SmsConfirm : Page
    {
        public static readonly DependencyProperty BackCommandProperty = DependencyProperty.Register(nameof(BackCommand), typeof(ICommand), typeof(SmsConfirm), new PropertyMetadata(WindowCommands.LoadPreviousPage, BaseContentControl.PropertyChangedCallback));
        public static readonly DependencyProperty NextCommandProperty = DependencyProperty.Register(nameof(NextCommand), typeof(ICommand), typeof(SmsConfirm), new PropertyMetadata(WindowCommands.Validate, BaseContentControl.PropertyChangedCallback));

        private string _smsCode;

        public SmsConfirm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Plain backing field with notification, so a two-way binding can update it as the code is
        /// typed.
        /// </summary>
        public string SmsCode
        {
            get { return _smsCode; }
            set
            {
                _smsCode = value;
                NotifyPropertyChanged(nameof(SmsCode));
            }
        }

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
    }
}

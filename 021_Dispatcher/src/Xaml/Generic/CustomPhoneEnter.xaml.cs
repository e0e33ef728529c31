/*
 * Holds a phone number as a plain string property that raises change notification, and two command
 * dependency properties for the back and next buttons. Changes to either command go through the
 * shared BaseContentControl.PropertyChangedCallback.
 */
using System.Windows;
using System.Windows.Input;
using Dispatcher.Commands;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.Generic
{
    /// <summary>
    /// Interaction logic for CustomPhoneEnter.xaml
    /// </summary>
    public partial class CustomPhoneEnter : Controls.Page
    {
        private string _phoneNumber;
        /// <summary>
        /// The default command lives in the type-wide metadata, so every instance that has no value
        /// of its own reads the same WindowCommands.LoadPreviousPage object.
        /// </summary>
        public static readonly DependencyProperty BackCommandProperty = DependencyProperty.Register("BackCommand", typeof (ICommand), typeof (CustomPhoneEnter), new PropertyMetadata(WindowCommands.LoadPreviousPage, BaseContentControl.PropertyChangedCallback));
        /// <summary>
        /// The next button defaults to WindowCommands.Validate, with no payment-amount check in
        /// front of it.
        /// </summary>
        public static readonly DependencyProperty NextCommandProperty = DependencyProperty.Register("NextCommand", typeof (ICommand), typeof (CustomPhoneEnter), new PropertyMetadata(WindowCommands.Validate, BaseContentControl.PropertyChangedCallback));

        public CustomPhoneEnter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Номер телфону
        /// </summary>
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            // Notifies even when the new value equals the old one, unlike setters that compare
            // first.
            set { _phoneNumber = value; NotifyPropertyChanged("PhoneNumber"); }
        }

        /// <summary>
        /// Команда що спрацьовує на кнопку "назад"
        /// </summary>
        public ICommand BackCommand
        {
            get { return (ICommand) GetValue(BackCommandProperty); }
            set { SetValue(BackCommandProperty, value); }
        }

        /// <summary>
        /// Команда що спрацьовує на кнопку "далі"
        /// </summary>
        public ICommand NextCommand
        {
            get { return (ICommand)GetValue(NextCommandProperty); }
            set { SetValue(NextCommandProperty, value); }
        }
    }
}

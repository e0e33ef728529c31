/*
 * Holds the connection details and credentials for one remote server, plus an initial application,
 * as bindable string properties. Each setter compares the new string with the stored one by value
 * and notifies under its own name only on a real change. The field initialisers supply the values
 * returned before anything is assigned or deserialized.
 */
using System;
using System.ComponentModel;

// ReSharper disable once CheckNamespace
namespace SettingsConfig.Sections
{
    [Serializable]
    public class SoldavexSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// initialApp has no initialiser, so InitialApp returns null until it is set.
        /// </summary>
        private string initialApp;
        private string serverURL = "10.10.10.39";
        private string domain = "EXAMPLEDOMAIN";
        private string login = "kiosk-user";
        private string password = "<password>";

        public string InitialApp
        {
            get { return initialApp; }
            set
            {
                // String != compares contents, so assigning an equal string obtained elsewhere
                // raises nothing. Null is stored like any other value.
                if (initialApp != value)
                {
                    initialApp = value;
                    NotifyPropertyChanged("InitialApp");
                }
            }
        }

        public string ServerURL
        {
            get { return serverURL; }
            set
            {
                if (serverURL != value)
                {
                    serverURL = value;
                    NotifyPropertyChanged("ServerURL");
                }
            }
        }

        public string Domain
        {
            get { return domain; }
            set
            {
                if (domain != value)
                {
                    domain = value;
                    NotifyPropertyChanged("Domain");
                }
            }
        }

        public string Login
        {
            get { return login; }
            set
            {
                if (login != value)
                {
                    login = value;
                    NotifyPropertyChanged("Login");
                }
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                if (password != value)
                {
                    password = value;
                    NotifyPropertyChanged("Password");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string nameValue)
        {
            // Copying the event to a local first means that a handler removed on another thread
            // between the null check and the call cannot turn the invocation into a null
            // dereference.
            var handler = PropertyChanged;
            if (handler != null) 
                handler(this, new PropertyChangedEventArgs(nameValue));
        }
    }
}

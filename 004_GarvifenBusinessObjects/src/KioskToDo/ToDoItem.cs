/*
 * Bindable to-do item: each property setter stores a new value and raises PropertyChanged with the
 * property's name, so listeners such as data bindings learn of the change. Setting a value equal
 * to the current one returns early and raises nothing.
 */
using System;
using System.ComponentModel;

namespace Garvifen.BusinessObjects.KioskToDo
{
    public class ToDoItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields; write through the properties, since assigning a field directly raises no
        /// change event.
        /// </summary>
        private long _toDoId;
        private string _message;
        private DateTime _dateFrom;
        private DateTime _dateTo;
        private byte _toDoStatusId;
        private decimal _userId;
        private DateTime? _timeSent;

        public long ToDoId
        {
            get { return _toDoId; }
            set
            {
                // Equal values return early, so repeated assignments cause no extra notifications.
                if (_toDoId == value) return;
                _toDoId = value;

                // The name is a string literal and must match the property name, or listeners will
                // not recognize which property changed.
                NotifyPropertyChanged("ToDoId");
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                if (_message == value) return;
                _message = value;

                NotifyPropertyChanged("Message");
            }
        }

        public DateTime DateFrom
        {
            get { return _dateFrom; }
            set
            {
                if (_dateFrom == value) return;
                _dateFrom = value;

                NotifyPropertyChanged("DateFrom");
            }
        }

        public DateTime DateTo
        {
            get { return _dateTo; }
            set
            {
                if (_dateTo == value) return;
                _dateTo = value;

                NotifyPropertyChanged("DateTo");
            }
        }

        public byte ToDoStatusId
        {
            get { return _toDoStatusId; }
            set
            {
                if (_toDoStatusId == value) return;
                _toDoStatusId = value;

                NotifyPropertyChanged("ToDoStatusId");
            }
        }

        public decimal UserId
        {
            get { return _userId; }
            set
            {
                if (_userId == value) return;
                _userId = value;

                NotifyPropertyChanged("UserId");
            }
        }

        public DateTime? TimeSent
        {
            get { return _timeSent; }
            set
            {
                // Lifted nullable comparison: two nulls are equal, and null against a date is
                // unequal, so clearing a set time does notify.
                if (_timeSent == value) return;
                _timeSent = value;

                NotifyPropertyChanged("TimeSent");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual, so a subclass may override how notifications are raised; the null-conditional
        /// call does nothing when no handler is subscribed.
        /// </summary>
        protected virtual void NotifyPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

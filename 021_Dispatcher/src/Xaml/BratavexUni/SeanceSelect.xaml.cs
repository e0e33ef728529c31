/*
 * Lists the sessions of the chosen show, lets the visitor pick one, and sends them to the seat or
 * ticket-count page that fits the hall. Its sessions come from "entertainments_list", which Enter
 * fills, and only sessions still on sale are shown. A checked radio button sets
 * SelectedEntertainment, whose setter writes the id to UserVariables and the object to
 * Variables["selected_entertainment"]. The TicketOrder page reads that object back later. When a
 * request finishes, the hall in "entertainment_hall" is stored as "current_hall", and its HallType
 * picks the next page.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.Tickets.Entertainments;
using Serializer = Garvifen.BusinessObjects.Archiver.Serializer;

namespace Dispatcher.Xaml.BratavexUni
{
    /// <summary>
    /// Страница выбора сеанса мероприятия
    /// </summary>
    public partial class SeanceSelect : Controls.Page
    {
        /// <summary>
        /// Список сеансов
        /// </summary>
        private Entertainment[] entertainments;

        /// <summary>
        /// Выбранный сеанс
        /// </summary>
        private Entertainment selectedEntertainment;

        public SeanceSelect()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Список сеансов
        /// </summary>
        public Entertainment[] Entertainments
        {
            get
            {
                return entertainments;
            }
            set
            {
                // The comparison is by reference, so only a different array instance raises the
                // change notification.
                if (entertainments == value)
                {
                    return;
                }

                entertainments = value;
                NotifyPropertyChanged("Entertainments");
            }
        }

        /// <summary>
        /// Выбранный сеанс
        /// </summary>
        public Entertainment SelectedEntertainment
        {
            get
            {
                return selectedEntertainment;
            }
            set
            {
                // On a new page the field starts as null, so a missing "selected_entertainment"
                // variable (null) returns here and no variables are written.
                if (value == selectedEntertainment)
                {
                    return;
                }

                selectedEntertainment = value;
                // The id goes into UserVariables and the whole object into Variables.
                // OnInitialized uses the object to restore the choice when the page is shown
                // again, and TicketOrder's CreateVM reads it as well.
                UserVariables["entertainment_id"] = selectedEntertainment.Id;
                Variables["selected_entertainment"] = selectedEntertainment;
                NotifyPropertyChanged("SelectedEntertainment");
            }
        }

        /// <summary>
        /// Инициализация страницы
        /// </summary>
        /// <param name="e">Информация об событии</param>
        protected override void OnInitialized(EventArgs e)
        {
            var list = Variables.ValueFor<Entertainment[]>("entertainments_list");
            if (list != null)
            {
                // Sessions whose sale has closed are dropped against local time. For example,
                // SellValidTill 10:00 with the clock at 10:05 removes that session. When the
                // variable is missing, Entertainments stays null.
                list = list.Where(o => o.SellValidTill > DateTime.Now).ToArray();
                Entertainments = list;
            }

            SelectedEntertainment = Variables.ValueFor<Entertainment>("selected_entertainment");

            // A page-level Checked handler receives the event from every toggle button in the
            // session list, radio buttons included.
            AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(EntertainmentSelected));
            base.OnInitialized(e);
        }

        /// <summary>
        /// Метод обработчик выбора сеанса
        /// </summary>
        /// <param name="sender">Источник возникновения</param>
        /// <param name="routedEventArgs">Параметры события</param>
        private void EntertainmentSelected(object sender, RoutedEventArgs routedEventArgs)
        {
            var radioButton = routedEventArgs.OriginalSource as RadioButton;
            if (radioButton != null)
            {
                // The session is taken from the radio button's DataContext, which the list
                // template supplies.
                SelectedEntertainment = radioButton.DataContext as Entertainment;
            }
        }

        /// <summary>
        /// Метод обратного вызова при окончании проверки
        /// </summary>
        /// <param name="parameters">Параметры запроса</param>
        protected override void ValidationComplete(Garvifen.BusinessObjects.Validation.ValidationParam parameters)
        {
            // Nothing in this method checks the request type. It acts on whatever hall data is
            // present, and returns quietly when that data does not deserialize into a Hall.
            var hall = Serializer.ExtractObject<Hall>(Variables.ValueFor<string>("entertainment_hall"));
            if (hall == null)
            {
                return;
            }

            // "current_hall" is the variable that the CreateVM methods of TicketOrder and
            // TicketOrderSimple read.
            Variables["current_hall"] = hall;

            // A Simple hall leads to a ticket-count page and a Seated hall to a seat map. Any
            // other HallType leaves the visitor on this page.
            switch (hall.HallType)
            {
                case HallTypes.Simple:
                    UIDispatcher.LoadPage("BratavexUni/TicketOrderSimple", fromHistory: true);
                    break;
                case HallTypes.Seated:
                    UIDispatcher.LoadPage("BratavexUni/TicketOrder", fromHistory: true);
                    break;
            }
        }
    }
}

/*
 * Drives the first step of the event-ticket flow, in which the visitor picks a show and then
 * either views its poster or moves on to its sessions. On initialization the page starts a
 * "GetShowList" request, and every finished request comes back through ValidationComplete, which
 * branches on the request type. Clicks from any button inside the page reach SeanceSelected, which
 * stores the clicked show's id in UserVariables["show_id"]. A question button then starts
 * "GetShowInfo", which opens the PosterView popup, and any other button starts "GetEventsShort",
 * which leads to the SeanceSelect page. All data passes between these steps through the shared
 * Variables and UserVariables stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dispatcher.Controls;
using Dispatcher.Controls.Buttons;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Tickets.Entertainments;
using Serializer = Garvifen.BusinessObjects.Archiver.Serializer;

namespace Dispatcher.Xaml.BratavexUni
{
    /// <summary>
    /// Страница выбора мероприятия
    /// </summary>
    public partial class Enter : Controls.Page
    {
        /// <summary>
        /// Список сеансов
        /// </summary>
        private List<ShowInfo> showsList;

        public Enter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Список сеансов
        /// </summary>
        public List<ShowInfo> ShowsList
        {
            get
            {
                return showsList;
            }
            set
            {
                // The check compares references, so only a new list instance raises the change
                // notification, and assigning the same list again does nothing.
                if (showsList != value)
                {
                    showsList = value;
                    NotifyPropertyChanged("ShowsList");
                }
            }
        }

        /// <summary>
        /// Инициализация страницы
        /// </summary>
        /// <param name="e">Информация об событии</param>
        protected override void OnInitialized(EventArgs e)
        {
            RequisitesValidator.CloseKioskLock();

            var param = new Garvifen.BusinessObjects.Validation.ValidationParam();
            // "GetShowList" is the request type that ValidationComplete matches to run ParseShows
            // and then SetHeaders.
            param.RequestType = "GetShowList";
            RequisitesValidator.BeginValidate(param);

            // One handler on the page catches the bubbling Click of every button inside it,
            // including buttons in item templates, so the button that was pressed is taken from
            // e.OriginalSource rather than from sender.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(SeanceSelected));
            base.OnInitialized(e);
        }

        /// <summary>
        /// Метод обработчик выбора сеанса
        /// </summary>
        /// <param name="sender">Источник возникновения</param>
        /// <param name="e">Параметры события</param>
        private void SeanceSelected(object sender, RoutedEventArgs e)
        {
            // If the source is not a Button, target is null, the QuestionButton test fails, and a
            // valid show click still goes to LoadSeances.
            var target = e.OriginalSource as Button;
            // Neither request is started unless a show id was stored, so a click on an element
            // with no ShowInfo DataContext only writes to the log.
            if (SaveSeanceInfo(e.OriginalSource as FrameworkElement))
            {
                if (target is QuestionButton)
                {
                    DisplayShowInfo();
                }
                else
                {
                    LoadSeances();
                }
            }
        }

        /// <summary>
        /// Метод для сохранения данных в переменных
        /// </summary>
        /// <param name="element">Элемент управления</param>
        /// <returns>Признак выполнения сохранения</returns>
        private bool SaveSeanceInfo(FrameworkElement element)
        {
            if (element == null)
            {
                Logger.Error("Элемент не является компонентом интерфейса");
                return false;
            }

            var info = element.DataContext as ShowInfo;
            if (info != null)
            {
                // The id is written before either follow-up request is started, so it is already
                // in place when that request runs.
                UserVariables["show_id"] = info.Id;
                return true;
            }
            Logger.Error("DataContext элемента не содержит данных о сеансе");
            return false;
        }

        /// <summary>
        /// Метод отображения информации о сеансе
        /// </summary>
        private void DisplayShowInfo()
        {
            RequisitesValidator.BeginValidate(
                new Garvifen.BusinessObjects.Validation.ValidationParam("GetShowInfo"));
        }

        /// <summary>
        /// Парсинг сеансов
        /// </summary>
        private void ParseShows()
        {
            // If the variable is absent, ShowsList keeps its previous value and the UI is not
            // notified.
            if (Variables.HasVariable("entertainment_show_list"))
            {
                ShowsList = Serializer.ExtractObject<List<ShowInfo>>(Variables.ValueFor<string>("entertainment_show_list"));
            }
        }

        /// <summary>
        /// Парсинг сеансов
        /// </summary>
        private void ParseSeances()
        {
            if (Variables.HasVariable("entertainment_periods"))
            {
                // Unlike ParseShows, this reads the raw variable through the indexer and converts
                // it with ToString before deserializing.
                var periods = Serializer.ExtractObject<List<Period>>(Variables["entertainment_periods"].ToString());
                // Only the first period's sessions are passed to the next page. An empty period
                // list passes no sessions.
                Variables["entertainments_list"] = periods.Select(p => p.Entertainments).FirstOrDefault();
                // The page changes only when the periods variable exists. Without it, a finished
                // "GetEventsShort" leaves the visitor on this page.
                UIDispatcher.LoadPage("BratavexUni/SeanceSelect", fromHistory: true);
            }
        }

        /// <summary>
        /// Выставление текста заголовков
        /// </summary>
        private void SetHeaders()
        {
            // There is no HasVariable check here. Headers change only when deserialization yields
            // a Place, and a null result leaves the previous values in place.
            var place = Serializer.ExtractObject<Place>(Variables.ValueFor<string>("entertainment_place"));
            if (place != null)
            {
                Variables["placeName"] = place.Name;
                // Location and contacts are joined with CR LF, so the contacts appear on a second
                // line under the address.
                Variables["placeAddress"] = place.Location + "\r\n" + place.Contacts;
                Variables["placeComment"] = place.Comment;
            }
        }

        /// <summary>
        /// Метод обратного вызова при окончании проверки
        /// </summary>
        /// <param name="parameters">Параметры запроса</param>
        protected override void ValidationComplete(
            Garvifen.BusinessObjects.Validation.ValidationParam parameters)
        {
            // A null parameter set is ignored, because the request type is needed to choose the
            // branch.
            if (parameters == null)
            {
                return;
            }

            // Any request type not listed falls through the switch with no effect.
            switch (parameters.RequestType)
            {
                case "GetEventsShort":
                    ParseSeances();
                    break;
                case "GetShowInfo":
                    // PosterView reads "entertainment_show" in its constructor, so the popup has
                    // to be built here, after "GetShowInfo" has completed.
                    UIDispatcher.ShowMessageBox(new PosterView());
                    break;
                case "GetShowList":
                    ParseShows();
                    SetHeaders();
                    break;
            }
        }

        /// <summary>
        /// Загрузка сеансов выбранного мероприятия
        /// </summary>
        private void LoadSeances()
        {
            RequisitesValidator.BeginValidate(
                new Garvifen.BusinessObjects.Validation.ValidationParam("GetEventsShort"));
        }

        /// <summary>
        /// Метод обратного вызова при принятии диалога
        /// </summary>
        protected override void DialogAccept(object sender)
        {
            // When the poster dialog is accepted, the page goes straight to loading sessions,
            // using the show_id stored by the click that opened the poster.
            LoadSeances();
        }
    }
}

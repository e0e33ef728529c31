/*
 * Phone-entry step: when any request finishes, whatever its type, the page moves to the
 * BratavexTickets/Summary page.
 */
using Dispatcher.Controls;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.BratavexUni
{
    public partial class PhoneEnter : Page
    {
        public PhoneEnter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Метод обратного вызова при окончании проверки
        /// </summary>
        /// <param name="parameters">Параметры запроса</param>
        protected override void ValidationComplete(Garvifen.BusinessObjects.Validation.ValidationParam parameters)
        {
            UIDispatcher.LoadPage("BratavexTickets/Summary", fromHistory: true);
        }
    }
}

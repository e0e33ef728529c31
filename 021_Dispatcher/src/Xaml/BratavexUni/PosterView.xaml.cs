/*
 * Popup that shows one show's poster details, read from the "entertainment_show" variable, and
 * closes with Ok or Cancel.
 */
using System.Text;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Controls.Containers;
using Interfaces.Event.Dialog;
using Garvifen.BusinessObjects.Archiver;
using Garvifen.BusinessObjects.Tickets.Entertainments;

namespace Dispatcher.Xaml.BratavexUni
{
    /// <summary>
    /// Логика взаимодействия для PosterView.xaml
    /// </summary>
    public partial class PosterView : PopupBox
    {
        public PosterView()
        {
            Serializer<ShowInfo> serializer = new Serializer<ShowInfo>();
            // The variable's text is encoded as UTF-8 bytes and deserialized into a ShowInfo by
            // the typed Serializer.
            ShowInfo showContent = serializer.ExtractObject(Encoding.UTF8.GetBytes(ModuleContext.ClientServiceContext.AllVariables["entertainment_show"].ToString()));
            // DataContext is set before InitializeComponent, so the XAML bindings see the ShowInfo
            // from the moment they are created.
            DataContext = showContent;

            InitializeComponent();
        }

        private void RejectButtonClick(object sender, RoutedEventArgs e)
        {
            // Closing with Cancel reports DialogResult.Cancel, and closing with accept reports
            // DialogResult.Ok, to whoever handles the dialog's completion.
            RaiseDialogCompletedEvent(DialogResult.Cancel);
        }

        private void AcceptButtonClick(object sender, RoutedEventArgs e)
        {
            RaiseDialogCompletedEvent(DialogResult.Ok);
        }
    }
}

/*
 * Start page for choosing a template. When the "GetTemplatesByAccount" validation reply arrives,
 * it opens the template selection page; every other reply goes to the base handling.
 */
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.Templates;
using Garvifen.BusinessObjects.Validation;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls.Buttons;
using Newtonsoft.Json;
using Garvifen.BusinessObjects.Service;
using Utilities;
using Dispatcher.Commands;

namespace Dispatcher.Xaml.PaymentTemplateSelect
{
    /// <summary>
    /// Логика взаимодействия для Start.xaml
    /// </summary>
    public partial class Start
    {
        public Start() { InitializeComponent(); }

        protected override void ValidationComplete(ValidationParam parameters)
        {
            if (parameters != null && parameters.RequestType == "GetTemplatesByAccount")
                UIDispatcher.LoadPage("PaymentTemplateSelect/TemplateSelect");
            else
                base.ValidationComplete(parameters);
        }
    }
}

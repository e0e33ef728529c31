/*
 * Lets the user choose a payment template from the JSON list in the "templatelist" variable, or
 * fall back to manual entry. Predefined templates take over the list when any exist. A single
 * remaining template is loaded immediately. Row clicks set the selection, which is mirrored into
 * the "selected_template_id" user variable. Loading a predefined template opens the template entry
 * page. Any other template copies its requisites into user variables and starts the
 * "UniversalPayment" service.
 */
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Templates;
using Garvifen.BusinessObjects.Validation;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Dispatcher.Controls.Buttons;
using Newtonsoft.Json;
using Utilities;
using Dispatcher.Commands;
using Garvifen.BusinessObjects.Enums;
using Garvifen.BusinessObjects.Service;
using Garvifen.BusinessObjects;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.PaymentTemplateSelect
{
    using PaymentTemplate = Garvifen.BusinessObjects.Templates.PaymentTemplate;

    /// <summary>
    /// Логика взаимодействия для TemplateSelect.xaml
    /// </summary>
    public partial class TemplateSelect
    {
        public TemplateSelect() { InitializeComponent(); }

        private List<PaymentTemplate> source;

        private PaymentTemplate selectedTemplate;

        private bool isPredefined;

        public List<PaymentTemplate> Source
        {
            get { return source; }
            set
            {
                // Change notification fires only when a different list reference is assigned.
                if (source != value)
                {
                    source = value;
                    NotifyPropertyChanged("Source");
                }
            }
        }

        public bool IsPredefined
        {
            get { return isPredefined; }
            set
            {
                if (isPredefined != value)
                {
                    isPredefined = value;
                    NotifyPropertyChanged("IsPredefined");
                }
            }
        }

        protected override void OnPageLoaded()
        {
            var json = Variables.ValueFor<string>("templatelist");
            // A missing or empty JSON string goes straight to manual entry, and so does a list
            // that deserializes with no templates.
            if (!string.IsNullOrEmpty(json))
            {
                var allTemplates = JsonConvert.DeserializeObject<List<PaymentTemplate>>(json);
                if (allTemplates.IsEmpty())
                    LoadManualEnter();
                else
                {
                    // Example: with three templates, one of them predefined, Source holds only
                    // that one, and the check below loads it at once.
                    IsPredefined = allTemplates.Any(o => o.IsPredefined);
                    Source = IsPredefined ? allTemplates.Where(o => o.IsPredefined).ToList() : allTemplates;
                }

                // If the list was empty, Source may still be null here, so it is checked before
                // counting.
                if (Source != null && Source.Count == 1)
                {
                    SelectedTemplate = Source.FirstOrDefault();
                    LoadSelectedTemplate();
                }
            }
            else
                LoadManualEnter();

            // PreviewMouseDown tunnels down from the page, so a click inside a row is seen even
            // when a child control would handle the normal event. A row is recognized by its
            // element's DataContext being a template.
            AddHandler(PreviewMouseDownEvent, new RoutedEventHandler(HandleRowClick));
            base.OnPageLoaded();
        }

        void HandleRowClick(object sender, RoutedEventArgs routedEventArgs)
        {
            var element = routedEventArgs.OriginalSource as FrameworkElement;
            if (element != null && element.DataContext is PaymentTemplate)
            {
                var t = element.DataContext as PaymentTemplate;
                SelectedTemplate = t;
            }                
        }

        public PaymentTemplate SelectedTemplate
        {
            get { return selectedTemplate; }
            set
            {
                if (selectedTemplate != value)
                {
                    selectedTemplate = value;
                    // A null selection removes the user variable, so no stale template id is left
                    // behind.
                    if (selectedTemplate != null)
                        UserVariables["selected_template_id"] = selectedTemplate.Id;
                    else
                        UserVariables.Remove("selected_template_id");
                    NotifyPropertyChanged("SelectedTemplate");
                }
            }
        }

        private void LoadSelectedTemplate()
        {
            var template = SelectedTemplate;
            if (template != null)
            {
                Logger.InfoFormat("Загрузка шаблона ({0}){1}", template.Id, template);
                // A predefined template is stored whole in Variables, switches to its service when
                // a ServiceId is present, and opens the UserEnter page.
                if (template.IsPredefined)
                {
                    Variables["selected_template"] = template;
                    if (template.ServiceId != null)
                        ClientServiceContext.ChangeUpService(template.ServiceId.Value);
                    UIDispatcher.LoadPage("PaymentTemplate/UserEnter");
                }
                else
                {
                    // A template that is not predefined is spread into user variables that prefill
                    // the "UniversalPayment" service.
                    UserVariables["payer_name"] = template.PayerName;
                    UserVariables["dest_name"] = template.RecipientName;
                    UserVariables["dest_okpo"] = template.RecipientOkpo;
                    UserVariables["credit_account_number"] = template.AccountNumber;
                    UserVariables["credit_mfo"] = template.BankMfo;
                    UserVariables["tran_dest"] = template.TranDest;
                    ClientServiceContext.LoadServiceByIdentity("UniversalPayment");
                }
            }
        }

        private void LoadManualEnter()
        {
            // Manual entry still prefills the account number from the "acc_number" variable.
            UserVariables["credit_account_number"] = Variables.ValueFor<string>("acc_number");
            ClientServiceContext.LoadServiceByIdentity("UniversalPayment");
        }

        private void TemplateSelectClick(object sender, RoutedEventArgs e)
        {
            LoadSelectedTemplate();
        }

        private void ManualEnterClick(object sender, RoutedEventArgs e)
        {
            LoadManualEnter();
        }
    }
}

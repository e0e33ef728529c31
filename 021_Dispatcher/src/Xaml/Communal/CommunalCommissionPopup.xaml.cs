/*
 * Shows a summary of the communal payment for the current ClientService. The constructor decides
 * whether utilities are converted to client services, then fills the pay amount, commission and
 * total from CommunalUtilityHelper. Each setter raises change notification even when the value is
 * unchanged.
 */
using System.Linq;
using Dispatcher.Xaml.Communal.Helpers;
using Interfaces.Language;
using JetBrains.Annotations;
using Dispatcher.Controls.Containers;
using Utilities;

namespace Dispatcher.Xaml.Communal
{
    public partial class CommunalCommissionPopup        
    {
        readonly ILanguageContext _languageContext = DependencyManager.Resolve<ILanguageContext>();

        private decimal _payAmount;
        private decimal _commissionByPaySum;
        private decimal _paySumWithCommission;

        public CommunalCommissionPopup()
        {
            InitializeComponent();
            // True only when the context's ConvertToClientServices flag is set and at least one
            // utility marked to pay has a nonzero ServiceId. A null context or list yields false.
            ConvertToClientServices = (ClientService.CommunalInfoContext?.ConvertToClientServices ?? false) && (ClientService.CommunalInfoContext?.CommunalUtilities?.Any(x => x.UtilityToPay && x.ServiceId != 0) ?? false);
            if (ConvertToClientServices)
            {
                // The subheader uses translated text 2679, formatted with the number of utilities
                // marked to pay.
                SubHeader.Text = string.Format(_languageContext.Translate(2679), ClientService.CommunalInfoContext?.CommunalUtilities?.Count(x => x.UtilityToPay));
            }
            PayAmount = CommunalUtilityHelper.GetPaySumForCommunal(ClientService);
            CommissionByPaySum = CommunalUtilityHelper.GetTotalCommissionSumForCommunal(ClientService);
            PaySumWithCommission = CommunalUtilityHelper.GetPaySumWithCommissionForCommunal(ClientService);
        }

        public decimal PayAmount
        {
            get { return _payAmount; }
            set
            {
                _payAmount = value;
                NotifyPropertyChanged("PayAmount");
            }
        }
        public decimal CommissionByPaySum
        {
            get { return _commissionByPaySum; }
            set
            {
                _commissionByPaySum = value;
                NotifyPropertyChanged("CommissionByPaySum");
            }
        }
        public decimal PaySumWithCommission
        {
            get { return _paySumWithCommission; }
            set
            {
                _paySumWithCommission = value;
                NotifyPropertyChanged("PaySumWithCommission");
            }
        }

        private bool _convertToClientServices;
        public bool ConvertToClientServices
        {
            get { return _convertToClientServices; }
            set
            {
                _convertToClientServices = value;
                NotifyPropertyChanged("ConvertToClientServices");
            }
        }
    }
}

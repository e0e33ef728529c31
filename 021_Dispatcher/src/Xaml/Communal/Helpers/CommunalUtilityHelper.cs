/*
 * Extension methods that total a communal payment from the utilities selected for payment with a
 * positive amount. If the context converts to client services and every utility has its own
 * service, commission is computed per utility and summed. Otherwise a single commission is taken
 * on the whole total through the client service. The with-commission and commission-only methods
 * share this branching logic.
 */
using System.Collections.Generic;
using System.Linq;
using Interfaces.ClientService;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Dispatcher.Xaml.Communal.Helpers
{
    internal static class CommunalUtilityHelper
    {
        //Сумма оплаты без учёта комиссии
        public static decimal GetPaySumForCommunal(this IClientService clientService)
        {
            // A missing context or list gives 0 through ?? 0; a utility with no PayAmount fails
            // the > 0 test and is left out.
            var communalUtilities =
                clientService.CommunalInfoContext?.CommunalUtilities?.Where(x => x.UtilityToPay &&
                                                                                 x.PayAmount > 0);
            return communalUtilities?.Sum(x => x.PayAmount) ?? 0;
        }

        //Сумма оплаты с комиссией PayAmount + CommissionSum
        public static decimal GetPaySumWithCommissionForCommunal(this IClientService clientService)
        {
            var communalUtilities =
                clientService.CommunalInfoContext?.CommunalUtilities?.Where(x => x.UtilityToPay &&
                                                    x.PayAmount > 0);
            var payAmount = communalUtilities?.Sum(x => x.PayAmount) ?? 0;

            // The All check runs over every utility in the context, not only the selected ones.
            // For example, one unselected utility with no service is enough to switch to a single
            // commission on the whole sum.
            if (clientService?.CommunalInfoContext?.ConvertToClientServices != true ||
                clientService?.CommunalInfoContext?.CommunalUtilities?.All(x => x.UtilityService != null) != true)
                return clientService.GetCommissionByPaySum(payAmount) + payAmount;

            // Each selected utility adds its own commission to its amount: amounts 100 and 50 with
            // commissions 2 and 1 give 153.
            return communalUtilities?.Sum(x => CalculateCommissionSum(x, clientService) + x?.PayAmount) ?? 0;
        }

        //Сумма коммиссии
        public static decimal GetTotalCommissionSumForCommunal(this IClientService clientService)
        {
            var communalUtilities =
                clientService.CommunalInfoContext?.CommunalUtilities?.Where(x => x.UtilityToPay &&
                                                                                x.PayAmount > 0);
            var payAmount = communalUtilities?.Sum(x => x.PayAmount) ?? 0;


            if (clientService?.CommunalInfoContext?.ConvertToClientServices != true ||
                clientService?.CommunalInfoContext?.CommunalUtilities?.All(x => x.UtilityService != null) != true)
                return clientService.GetCommissionByPaySum(payAmount);

            return communalUtilities?.Sum(x => CalculateCommissionSum(x, clientService)) ?? 0;
        }

        public static decimal CalculateCommissionSum(CommunalUtility utility, IClientService clientService)
        {
            // A utility with no amount adds no commission.
            if (!utility.PayAmount.HasValue)
                return 0;
            // Without its own service, the utility's commission comes from CommissionByCashSum on
            // the client service, not from GetCommissionByPaySum.
            return utility.UtilityService == null
                ? clientService.CommissionByCashSum(utility.PayAmount.GetValueOrDefault())
                : utility.UtilityService.GetCommissionByPaySum(utility.PayAmount.GetValueOrDefault());
        }
    }
}

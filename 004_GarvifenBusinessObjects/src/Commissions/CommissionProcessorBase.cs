/*
 * Defines the band selection and rounding shared by commission calculators: subclasses implement
 * the four calculation overloads, call GetRequiredCommission to pick the band matching a sum and
 * moment, then pass the raw amount through RoundCommission. IsComissionInDateTimeRange filters
 * bands by date and time-of-day bounds for both band selectors. AdditionalCommission yields a flat
 * surcharge from request variables independently of the bands.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvifen.BusinessObjects.Commissions
{
    public abstract class CommissionProcessorBase
    {
        /// <summary>
        /// Рассчитать комиссию от суммы перечисляемой в счет платежа
        /// </summary>
        public abstract decimal CommissionByPaySum(IList<Commission> commissions, decimal paySum, DateTime openTime, bool useLastHighestCommission);

        /// <summary>
        /// Рассчитать комиссию от суммы перечисляемой в счет платежа
        /// </summary>
        public abstract decimal CommissionByPaySum(IList<Commission> commissions, decimal paySum, DateTime openTime, out Commission commission, bool useLastHighestCommission);

        /// <summary>
        /// Рассчитать комиссию от полной суммы
        /// </summary>
        public abstract decimal CommissionByCashSum(IList<Commission> commissions, decimal cashSum, DateTime openTime, bool useLastHighestCommission);

        /// <summary>
        /// Рассчитать комиссию от полной суммы
        /// </summary>
        public abstract decimal CommissionByCashSum(IList<Commission> commissions, decimal cashSum, DateTime openTime, out Commission commission, bool useLastHighestCommission);

        /// <summary>
        /// Walks the bands in list order and returns the first whose window holds openTime and
        /// whose amount range contains the sum, bounds inclusive; with useLastHighestCommission a
        /// band whose AmountTo is below the sum is kept as a fallback, later ones overwriting
        /// earlier. Example: bands 0–100 and 100–500 with sum 700 give the 100–500 band, or null
        /// without the flag; sum 100 matches the first band. Returns null for a null list or no
        /// match.
        /// </summary>
        public Commission GetRequiredCommission(IList<Commission> commissions, decimal totalSumReceived, DateTime openTime, bool useLastHighestCommission)
        {
            Commission comm = null;
            if (commissions != null)
            {
                // Computed once so every band's time-of-day check reuses it.
                int openTimeSec = DispatcherCommon.GetSeconds(openTime);

                foreach (Commission commission in commissions)
                {
                    if (!IsComissionInDateTimeRange(commission, openTime, openTimeSec)) continue;

                    if (commission.AmountFrom != null // const amount                
                        && totalSumReceived < commission.AmountFrom.Value)
                            continue;

                    if (commission.AmountTo != null) // const amount
                    {
                        if (totalSumReceived > commission.AmountTo.Value)
                        {
                            if (!useLastHighestCommission)
                                continue;
                            comm = commission;
                            continue;
                        }
                    }

                    comm = commission;
                    break;
                }
            }
            return comm;
        }

        /// <summary>
        /// Returns the in-window band with the largest AmountFrom among those whose AmountTo is
        /// strictly below the sum; bands with no AmountTo never qualify because the lifted
        /// comparison with null is false.
        /// </summary>
        public Commission GetCommissionForLess(IList<Commission> commissions, decimal totalSumReceived, DateTime openTime)
        {
            if (commissions != null)
            {
                int openTimeSec = DispatcherCommon.GetSeconds(openTime);

                return commissions.OrderByDescending(o => o.AmountFrom).Where(o => IsComissionInDateTimeRange(o, openTime, openTimeSec) && o.AmountTo < totalSumReceived).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// All four bounds are optional and inclusive; dates compare against the full openTime,
        /// time bounds compare openTimeSec with GetSeconds of each bound.
        /// </summary>
        public static bool IsComissionInDateTimeRange(Commission comm, DateTime openTime, int openTimeSec)
        {
            if (comm.DateFrom != null && openTime < comm.DateFrom)
                return false;

            if (comm.DateTo != null && openTime > comm.DateTo)
                return false;

            if (comm.TimeFrom != null)
            {
                int commTimeFromSec = DispatcherCommon.GetSeconds(comm.TimeFrom.Value);
                if (openTimeSec < commTimeFromSec) return false;
            }

            if (comm.TimeTo != null)
            {
                int commTimeToSec = DispatcherCommon.GetSeconds(comm.TimeTo.Value);
                if (openTimeSec > commTimeToSec) return false;
            }

            return true;
        }

        /// <summary>
        /// With a positive grain, keeps the whole number of grains and rounds up when the remainder
        /// is at least half a grain, or for any remainder when roundRight is true; roundLeft true
        /// turns that round-up into a round-down. Example with grain 1: 12.30 gives 12, 12.60 gives
        /// 13, 12.30 with roundRight gives 13. Without a positive grain, rounds to two decimals
        /// using Math.Round's default banker's rounding.
        /// </summary>
        protected decimal RoundCommission(decimal commission, bool? roundLeft, bool? roundRight, decimal? roundGrain)
        {
            const int handleMore = 2;
            decimal roundedCommission;
            if (roundGrain != null && roundGrain.Value > 0)
            {
                int integer = (int) (commission/roundGrain);
                decimal afterPoint = commission%roundGrain.Value;

                if (afterPoint != 0)
                {
                    // Dividing the grain by the remainder gives 2 or less exactly when the
                    // remainder is half a grain or more.
                    if (roundGrain/afterPoint <= handleMore
                        || (roundRight != null && roundRight.Value))
                    {
                        if (roundLeft == null || !roundLeft.Value)
                        {
                            roundedCommission = integer * roundGrain.Value + roundGrain.Value;
                        }
                        else
                        {
                            roundedCommission = integer * roundGrain.Value;
                        }
                    }
                    else
                    {
                        roundedCommission = integer * roundGrain.Value;
                    }
                }
                else
                {
                    roundedCommission = integer * roundGrain.Value;
                }
            }
            else
            {
                roundedCommission = Math.Round(commission, 2);
            }

            return roundedCommission;
        }

        /// <summary>
        /// Returns 1 when a variable named send_sms has a value whose text is 1, else 0; a null
        /// list makes FirstOrDefault throw.
        /// </summary>
        public decimal AdditionalCommission(IList<Variable> vars)
        {
            Variable sendSms = vars.FirstOrDefault(o => o.Name == "send_sms");
            if (sendSms != null && sendSms.Value.ToString().Equals("1"))
            {
                return 1;
            }
            
            return 0;
        }
    }
}

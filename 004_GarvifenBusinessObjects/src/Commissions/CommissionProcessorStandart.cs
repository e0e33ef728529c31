/*
 * Computes commission straight from the selected band with no search for a consistent band: the
 * cash-sum path treats the sum as money that includes the commission and caps each step at it,
 * while the pay-sum path adds commission on top without that cap.
 */
using System;
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Commissions
{
    public class CommissionProcessorStandart : CommissionProcessorBase
    {
        /// <summary>
        /// Convenience overload that discards the chosen band.
        /// </summary>
        public override decimal CommissionByCashSum(IList<Commission> commissions, decimal cashSum, DateTime openTime, bool useLastHighestCommission)
        {
            Commission commission;
            return CommissionByCashSum(commissions, cashSum, openTime, out commission, useLastHighestCommission);
        }

        /// <summary>
        /// Fixed part capped at cashSum plus rate times cashSum, rounded, raised to CommissionMin
        /// or cut to CommissionMax, then capped at cashSum. Example: cash 100, fixed 2, rate 0.01,
        /// no grain gives 3.00; with CommissionMin 5 it becomes 5. Returns 0 and a null band when
        /// none matches.
        /// </summary>
        public override decimal CommissionByCashSum(IList<Commission> commissions, decimal cashSum, DateTime openTime, out Commission commission, bool useLastHighestCommission)
        {
            decimal commissionSum = 0m;

            Commission comm = GetRequiredCommission(commissions, cashSum, openTime, useLastHighestCommission);
            if (comm != null)
            {
                if (comm.CommissionSum != null)
                {
                    commissionSum = Math.Min(comm.CommissionSum.Value, cashSum);
                }
                if (comm.CommissionRate != null)
                {
                    commissionSum += cashSum * comm.CommissionRate.Value;
                }

                commissionSum = RoundCommission(commissionSum, comm.RoundLeft, comm.RoundRight, comm.RoundGrain);

                if (comm.CommissionMin != null)
                {
                    if (commissionSum < comm.CommissionMin.Value)
                    {
                        // The minimum is itself capped at cashSum, so a cash sum of 3 with minimum
                        // 5 yields 3.
                        commissionSum = Math.Min(cashSum, comm.CommissionMin.Value);
                    }
                }
                if (comm.CommissionMax != null)
                {
                    if (commissionSum > comm.CommissionMax.Value)
                    {
                        commissionSum = Math.Min(cashSum, comm.CommissionMax.Value);
                    }
                }

                // Final cap so the commission never exceeds the cash handed in, even after
                // rounding up.
                commissionSum = Math.Min(commissionSum, cashSum);
            }

            commission = comm;

            return commissionSum;
        }

        public override decimal CommissionByPaySum(IList<Commission> commissions, decimal paySum, DateTime openTime, bool useLastHighestCommission)
        {
            Commission commission;
            return CommissionByPaySum(commissions, paySum, openTime, out commission, useLastHighestCommission);
        }

        /// <summary>
        /// Same formula on paySum with no cap at the sum, so a minimum above the payment is charged
        /// in full; the out band is set even when it is null.
        /// </summary>
        public override decimal CommissionByPaySum(IList<Commission> commissions, decimal paySum, DateTime openTime, out Commission commission, bool useLastHighestCommission)
        {
            decimal commissionSum = 0m;

            // The band lookup compares paySum itself with the band amounts.
            commission = GetRequiredCommission(commissions, paySum, openTime, useLastHighestCommission);
            if (commission != null)
            {
                if (commission.CommissionSum != null)
                {
                    commissionSum = commission.CommissionSum.Value;
                }
                if (commission.CommissionRate != null)
                {
                    commissionSum += paySum * commission.CommissionRate.Value;
                }

                commissionSum = RoundCommission(commissionSum, commission.RoundLeft, commission.RoundRight, commission.RoundGrain);

                if (commission.CommissionMin != null)
                {
                    if (commissionSum < commission.CommissionMin.Value)
                    {
                        commissionSum = Math.Max(commissionSum, commission.CommissionMin.Value);
                    }
                }
                if (commission.CommissionMax != null)
                {
                    if (commissionSum > commission.CommissionMax.Value)
                    {
                        commissionSum = Math.Min(commissionSum, commission.CommissionMax.Value);
                    }
                }
            }

            return commissionSum;
        }
    }
}

/*
 * Splits a cash sum that already includes commission so that the commission matches the band of
 * the remaining net amount. The cash-sum path first tries the band selected by the gross sum; if
 * the result is zero or fails the round-trip check in IsCalculationValid, it walks down through
 * lower bands via GetCommissionForLess. The pay-sum path computes commission on a net amount and
 * is what that check calls.
 */
using System;
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Commissions
{
    public class CommissionProcessorVat : CommissionProcessorBase
    {
        public override decimal CommissionByCashSum(IList<Commission> commissions, decimal cashSum, DateTime openTime, bool useLastHighestCommission)
        {
            Commission commission;
            return CommissionByCashSum(commissions, cashSum, openTime, out commission, useLastHighestCommission);
        }

        public override decimal CommissionByCashSum(IList<Commission> commissions, decimal cashSum, DateTime openTime, out Commission commission, bool useLastHighestCommission)
        {
            decimal commissionSum = 0m;
            bool check = false;

            Commission comm = GetRequiredCommission(commissions, cashSum, openTime, useLastHighestCommission);
            if (comm != null)
            {
                commissionSum = CalculateCommissionByCashSum(comm, cashSum);
                // A candidate is kept only if charging the net remainder through
                // CommissionByPaySum gives back the same amount.
                check = IsCalculationValid(commissions, cashSum, openTime, commissionSum, useLastHighestCommission);
            }

            // Also entered when no band matched, since check then stays false.
            if (!check || commissionSum == 0m)
            {
                decimal totalSumReceived = cashSum;
                Commission prevComm;

                // Each pass moves totalSumReceived to the found band's AmountTo, strictly below
                // the previous value, so the loop visits each lower band once and stops; later
                // valid results overwrite earlier ones, and the returned band is the last one
                // visited whether or not its result was kept.
                while ((prevComm = GetCommissionForLess(commissions, totalSumReceived, openTime)) != null)
                {
                    decimal tempCommission = CalculateCommissionByCashSum(prevComm, cashSum);
                    if (IsCalculationValid(commissions, cashSum, openTime, tempCommission, useLastHighestCommission))
                    {
                        commissionSum = tempCommission;
                    }
                    totalSumReceived = prevComm.AmountTo.GetValueOrDefault();
                    comm = prevComm;
                }
            }

            commission = comm;

            return commissionSum;
        }

        /// <summary>
        /// Example: cash 103 with a 3 percent rate leaves net 100, whose pay-sum commission is 3,
        /// and 3 + 100 = 103, so the split is valid; the pay-sum commission is capped at cashSum
        /// before adding.
        /// </summary>
        private bool IsCalculationValid(IList<Commission> commissions, decimal cashSum, DateTime openTime, decimal calculatedCommission, bool useLastHighestCommission)
        {
            decimal totalSum = cashSum - calculatedCommission;
            return Math.Min(CommissionByPaySum(commissions, totalSum, openTime, useLastHighestCommission), cashSum) + totalSum == cashSum;
        }

        /// <summary>
        /// Same steps as the standard cash-sum calculation, except the minimum is applied uncapped
        /// and only the final return caps at cashSum.
        /// </summary>
        private decimal CalculateCommissionByCashSum(Commission comm, decimal cashSum)
        {
            decimal commissionSum = 0m;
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
                    commissionSum = Math.Max(commissionSum, comm.CommissionMin.Value);
                }
            }
            if (comm.CommissionMax != null)
            {
                if (commissionSum > comm.CommissionMax.Value)
                {
                    commissionSum = Math.Min(cashSum, comm.CommissionMax.Value);
                }
            }
            return Math.Min(commissionSum, cashSum);
        }

        public override decimal CommissionByPaySum(IList<Commission> commissions, decimal paySum, DateTime openTime, bool useLastHighestCommission)
        {
            Commission commission;
            return CommissionByPaySum(commissions, paySum, openTime, out commission, useLastHighestCommission);
        }

        /// <summary>
        /// Same formula as the standard pay-sum path: commission on the net sum with no cap at that
        /// sum.
        /// </summary>
        public override decimal CommissionByPaySum(IList<Commission> commissions, decimal totalSumReceived, DateTime openTime, out Commission comm, bool useLastHighestCommission)
        {
            decimal commissionSum = 0m;

            comm = GetRequiredCommission(commissions, totalSumReceived, openTime, useLastHighestCommission);
            if (comm != null)
            {
                if (comm.CommissionSum != null)
                {
                    commissionSum = comm.CommissionSum.Value;
                }
                if (comm.CommissionRate != null)
                {
                    commissionSum += totalSumReceived * comm.CommissionRate.Value;
                }

                commissionSum = RoundCommission(commissionSum, comm.RoundLeft, comm.RoundRight, comm.RoundGrain);

                if (comm.CommissionMin != null)
                {
                    if (commissionSum < comm.CommissionMin.Value)
                    {
                        commissionSum = Math.Max(commissionSum, comm.CommissionMin.Value);
                    }
                }
                if (comm.CommissionMax != null)
                {
                    if (commissionSum > comm.CommissionMax.Value)
                    {
                        commissionSum = Math.Min(commissionSum, comm.CommissionMax.Value);
                    }
                }
            }

            return commissionSum;
        }
    }
}

/*
 * Holds one encashment condition of an encashmentor: a stacker size plus optional cash count, cash
 * sum and stacker count that may be left null.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Encashmentors
{
    public class EncashmentCondition
    {
        [DataMember]
        public int ConditionId { get; set; }

        [DataMember]
        public int EncashmentorId { get; set; }

        [DataMember]
        public int StackerSize { get; set; }

        [DataMember]
        public int? StackersCount { get; set; }

        [DataMember]
        public int? CashCount { get; set; }

        [DataMember]
        public decimal? CashSum { get; set; }

        /// <summary>
        /// Parameter order is cashCount, cashSum, stackersCount, not the property order, so
        /// positional callers must follow it.
        /// </summary>
        public EncashmentCondition(int conditionId, int encashmentorId, int stackerSize, int? cashCount, decimal? cashSum, int? stackersCount)
        {
            ConditionId = conditionId;
            EncashmentorId = encashmentorId;
            StackerSize = stackerSize;
            CashCount = cashCount;
            CashSum = cashSum;
            StackersCount = stackersCount;
        }

        public EncashmentCondition()
        {
        }
    }
}

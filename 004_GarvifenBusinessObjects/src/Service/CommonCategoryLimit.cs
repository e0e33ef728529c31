namespace Garvifen.BusinessObjects.Service
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Лимит общей категории услуг (финмониторинг): сколько еще можно заплатить по всем услугам категории
    /// в текущей корзине. Услуги корзины одной категории делят один экземпляр и отмечают в нем свои суммы.
    /// </summary>
    [Serializable]
    [DataContract(Name = "CommonCategoryLimit", Namespace = "")]
    public class CommonCategoryLimit
    {
        public CommonCategoryLimit()
        {
        }

        public CommonCategoryLimit(int commonCategoryId, decimal payMaxForCommonCatrgory, int? fmPaymentsCount)
        {
            CommonCategoryId = commonCategoryId;
            PayMaxForCommonCatrgory = payMaxForCommonCatrgory;
            FMPaymentsCount = fmPaymentsCount;
        }

        [DataMember]
        public int CommonCategoryId { get; set; }

        /// <summary>
        /// Максимальная сумма платежей категории.
        /// </summary>
        [DataMember]
        public decimal PayMaxForCommonCatrgory { get; set; }

        /// <summary>
        /// Допустимое число платежей категории.
        /// </summary>
        [DataMember]
        public int? FMPaymentsCount { get; set; }

        /// <summary>
        /// Сумма, уже введенная по услугам категории в корзине.
        /// </summary>
        public decimal UsedPayMaxForCommonCatrgory { get; private set; }

        /// <summary>
        /// Остаток лимита категории; отрицателен, когда лимит превышен.
        /// </summary>
        public decimal AvaliablePayMaxForCommonCatrgory => PayMaxForCommonCatrgory - UsedPayMaxForCommonCatrgory;

        /// <summary>
        /// Сумма услуги изменилась с oldSum на newSum: использованная часть лимита меняется на разницу.
        /// </summary>
        public void UpdateUsedPayMaxForCommonCatrgory(decimal? oldSum, decimal? newSum)
        {
            UsedPayMaxForCommonCatrgory += (newSum ?? 0m) - (oldSum ?? 0m);
        }

        /// <summary>
        /// Остаток лимита для услуги, у которой уже введена сумма ownSum: ее собственная сумма не в счет.
        /// </summary>
        public decimal GetAvaliablePayMaxWithoutSum(decimal? ownSum)
        {
            return AvaliablePayMaxForCommonCatrgory + (ownSum ?? 0m);
        }
    }
}

/*
 * Holds one commission rule for a service: optional date, time and amount ranges, a rate, a fixed
 * sum, minimum and maximum limits, and rounding settings. It carries attributes for both data
 * contract and XML serialization. Equality, hashing and ordering all compare only the commission
 * ID. The payment method is resolved lazily from three sources and cached on first read.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Garvifen.BusinessObjects.Payments;

namespace Garvifen.BusinessObjects
{
    [DataContract(Name = "Commission", Namespace = "")]
    [Serializable]
    public class Commission : IComparable
    {
        /// <summary>
        /// This is the only key for Equals, GetHashCode and CompareTo. Changing it while the object
        /// sits in a hash set or dictionary leaves the object in the wrong bucket.
        /// </summary>
        [DataMember]
        private decimal commId;

        [DataMember]
        private int serviceId;

        /// <summary>
        /// With EmitDefaultValue false, a null value on these nullable members is left out of data
        /// contract output rather than written as an empty element.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private DateTime? dateFrom;

        [DataMember(EmitDefaultValue = false)]
        private DateTime? dateTo;

        [DataMember(EmitDefaultValue = false)]
        private DateTime? timeFrom;

        [DataMember(EmitDefaultValue = false)]
        private DateTime? timeTo;

        [DataMember(EmitDefaultValue = false)]
        private decimal? amountFrom;

        [DataMember(EmitDefaultValue = false)]
        private decimal? amountTo;

        [DataMember(EmitDefaultValue = false)]
        private decimal? commRate;

        [DataMember(EmitDefaultValue = false)]
        private decimal? commSum;

        [DataMember(EmitDefaultValue = false)]
        private decimal? commMin;

        [DataMember(EmitDefaultValue = false)]
        private decimal? commMax;

        [DataMember(EmitDefaultValue = false)]
        private bool? roundLeft;

        [DataMember(EmitDefaultValue = false)]
        private bool? roundRight;

        [DataMember(EmitDefaultValue = false)]
        private decimal? roundGrain;

        [DataMember(EmitDefaultValue = false, Name = "PayMethodId")]
        [XmlElement("PayMethodId")]
        private int? _payMethodId;

        /// <summary>
        /// This field has no DataMember attribute, so it is not part of the data contract. It
        /// caches the value that PaymentMethod resolves on its first read.
        /// </summary>
        private int? _paymentMethod;

        /// <summary>
        /// Element names cross over between formats. In the data contract this enum is written as
        /// PaymentMethod, while under XmlSerializer it is PaymentMethodName and the int property
        /// below takes PaymentMethod.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "PaymentMethod")]
        [XmlElement("PaymentMethodName")]
        public PaymentMethod PaymentMethodEnum { get; set; }

        [XmlElement("PaymentMethod")]
        public int PaymentMethod
        {
            // Resolves in order: the cached value, then _payMethodId, then
            // PaymentMethodEnum.GetId(), and stores the result so later reads skip the lookup.
            // Example: with _payMethodId set to 5, the first read returns and caches 5; setting
            // PayMethodId to 7 afterwards still leaves PaymentMethod at 5.
            get
            {
                if (_paymentMethod.HasValue)
                {
                    return _paymentMethod.Value;
                }

                if (_payMethodId.HasValue)
                {
                    _paymentMethod = _payMethodId.Value;
                    return _paymentMethod.Value;
                }

                _paymentMethod = PaymentMethodEnum.GetId();
                return _paymentMethod.Value;
            }
            set
            {
                _paymentMethod = value;
            }
        }

        /// <summary>
        /// Returns 0 when no ID was set, so 0 and unset look the same to callers. The setter does
        /// not clear the PaymentMethod cache.
        /// </summary>
        public int PayMethodId
        {
            get
            {
                if (!_payMethodId.HasValue)
                {
                    return 0;
                }
                return _payMethodId.Value;
            }

            set
            {
                _payMethodId = value;
            }
        }

        public Commission()
        {
        }

        /// <summary>
        /// Leaves the date and time ranges and all payment method fields unset.
        /// </summary>
        public Commission(decimal commId, int serviceId, decimal? amountFrom, decimal? amountTo, decimal? commRate,
            decimal? commSum, decimal? commMin, decimal? commMax, bool? roundLeft, bool? roundRight, decimal? roundGrain)
        {
            this.commId = commId;
            this.serviceId = serviceId;
            this.amountFrom = amountFrom;
            this.amountTo = amountTo;
            this.commRate = commRate;
            this.commSum = commSum;
            this.commMin = commMin;
            this.commMax = commMax;
            this.roundLeft = roundLeft;
            this.roundRight = roundRight;
            this.roundGrain = roundGrain;
        }

        /// <summary>
        /// Orders by commission ID only. A null argument or any non-Commission throws
        /// ArgumentException instead of sorting first.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is Commission)
            {
                Commission c = obj as Commission;
                return commId.CompareTo(c.CommissionID);
            }
            throw new ArgumentException("Object is not a Commission");
        }

        public override int GetHashCode()
        {
            return commId.GetHashCode();
        }

        /// <summary>
        /// Two commissions with the same ID are equal even when every range, rate and limit
        /// differs, which keeps Equals consistent with GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Commission c = obj as Commission;
            if (c == null)
            {
                return false;
            }

            return commId == c.CommissionID;
        }

        public decimal CommissionID
        {
            get { return commId; }
            set { commId = value; }
        }

        public int ServiceID
        {
            get { return serviceId; }
            set { serviceId = value; }
        }

        public DateTime? DateFrom
        {
            get { return dateFrom; }
            set { dateFrom = value; }
        }

        public DateTime? DateTo
        {
            get { return dateTo; }
            set { dateTo = value; }
        }

        public DateTime? TimeFrom
        {
            get { return timeFrom; }
            set { timeFrom = value; }
        }

        public DateTime? TimeTo
        {
            get { return timeTo; }
            set { timeTo = value; }
        }

        public decimal? AmountFrom
        {
            get { return amountFrom; }
            set { amountFrom = value; }
        }

        public decimal? AmountTo
        {
            get { return amountTo; }
            set { amountTo = value; }
        }

        public decimal? CommissionRate
        {
            get { return commRate; }
            set { commRate = value; }
        }

        public decimal? CommissionSum
        {
            get { return commSum; }
            set { commSum = value; }
        }

        public decimal? CommissionMin
        {
            get { return commMin; }
            set { commMin = value; }
        }

        public decimal? CommissionMax
        {
            get { return commMax; }
            set { commMax = value; }
        }

        public bool? RoundLeft
        {
            get { return roundLeft; }
            set { roundLeft = value; }
        }

        public bool? RoundRight
        {
            get { return roundRight; }
            set { roundRight = value; }
        }

        public decimal? RoundGrain
        {
            get { return roundGrain; }
            set { roundGrain = value; }
        }

        public override string ToString()
        {
            // Null values print as empty text. Example: ID 3, no PayMethodId, minimum 1.5, no
            // maximum and range 10 to 100 gives "3:0 1.5 - , 10-100".
            return string.Format("{0}:{1} {2} - {3}, {4}-{5}", CommissionID, PayMethodId, CommissionMin, CommissionMax, AmountFrom, AmountTo);
        }
    }
}

/*
 * Describes one order line for a service: its name, cost, paid amount, display and selection
 * flags, variables, products and optional commission overrides. The outstanding amount is derived
 * from cost and paid amount.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Garvifen.BusinessObjects
{
    public class OrderProducts
    {
        public int ServiceId { get; set; }
        public long PayId { get; set; }
        public string Name { get; set; }
        public string NameDescription { get; set; }
        public decimal? Cost { get; set; }
        public decimal PaidAmount { get; set; }

        /// <summary>
        /// Uses lifted decimal subtraction, so a null Cost yields null; otherwise it returns Cost
        /// minus PaidAmount, e.g. 150 - 40 = 110. Nothing clamps the result, so 120 paid on a cost
        /// of 100 gives -20. With no setter, XmlSerializer leaves it out of output.
        /// </summary>
        public decimal? Amount
        {
            get
            {
                var cost = Cost;
                var paidAmount = PaidAmount;
                return cost - paidAmount;
            }
        }

        public string PropsStr { get; set; }
        public bool IsSelected { get; set; }
        public bool AllowSelection { get; set; }
        public bool AllowEdit { get; set; }
        public bool ProhibitEditingOnMultipleServicesPage { get; set; }
        public bool SkipOrdersProducts { get; set; }
        public bool ConvertProductsToServices { get; set; }
        public bool UseRadioButtonToSelect { get; set; }
        public bool HideNameLabel { get; set; }
        public bool HidePaidAmount { get; set; }
        public bool HideSumLabel { get; set; }
        public bool HideTotalOrdersCount { get; set; }
        public bool HideTotalSum { get; set; }
        public bool RecalculateCost { get; set; }
        public IEnumerable<Variable> Variables { get; set; }
        [XmlArrayItem("Product")]
        public IEnumerable<Product> Products { get; set; }
        [XmlArrayItem("Commission")]
        public IList<Commission> CommissionsOverride { get; set; }
    }
}

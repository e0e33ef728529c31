/*
 * Looks up which configured payment services can be offered as add-on services for mobile top-up
 * and cash-to-card flows, and records which services and menu buttons carry no commission. Every
 * lookup scans the parameter arrays in the inherited Data map, keyed by service id, matches
 * parameters by name, turns each matching key into a ServiceInfo through ServiceDataProvider, and
 * keeps only services that pass InsureServiceValid. The commission maps are filled only by Load or
 * Reload, so CheckIfTheServiceIsFree and CheckIfTheServiceButtonIsFree return false until one of
 * them has run.
 */
using Interfaces.ClientService.Data;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Repositories.Dictionary
{
    internal class XmlServiceDictionary : XmlDictionary, Interfaces.IServiceDictionary, Interfaces.IServiceParametersProvider
    {
        private const string MobilePage = "Mobile/Mobile_PhoneEnter";
        private const string CreditCardPage = "CreditCard/CardNumberEnter";

        public XmlServiceDictionary()
            : base(DictionaryName.ServiceDictionary)
        { }

        /// <summary>
        /// Maps a service id to true when all of its commissions are zero. Services whose
        /// DisableFreeCommissionLabel parameter is true are left out, so lookups for them return
        /// false.
        /// </summary>
        public IDictionary<int, bool> ServicesWithoutCommissions { get; set; }

        /// <summary>
        /// Holds each button id found above a free service in the button hierarchy, always with the
        /// value true.
        /// </summary>
        public IDictionary<int, bool> ServiceButtonWithoutCommissions { get; set; }

        public IDictionary<int, IEnumerable<Commission>> ServicesCommissions { get; set; }

        /// <summary>
        /// Returns the first valid service that has a numeric AdditionalServiceSortOrder, uses the
        /// mobile entry page, and has a complex parameter whose Codes value contains the compare
        /// value. It returns null for an empty phone number or when nothing matches.
        /// </summary>
        public ServiceInfo FindMobileAdditionalService(string phoneNumber, bool isExactCode = false, decimal? needAddAmount = null)
        {
            if (string.IsNullOrEmpty(phoneNumber))
            {
                return null;
            }

            // Without isExactCode, three characters starting at index 5 are taken: for
            // "79161234567" the compare value is "234". With isExactCode the whole string must
            // appear inside Codes.
            var compareValue = isExactCode
                                ? phoneNumber
                                : phoneNumber.Substring(5, 3);

            return
                this.Data.Where(o =>
                    {
                        if (o.Value.Any(v => (!v.IsComplex) && v.Name == "AdditionalServiceSortOrder" && v.NumberValue.HasValue))
                        {
                            if (o.Value.Any(v => (!v.IsComplex) && v.Name == "EntryPage" && v.StringValue == MobilePage))
                            {
                                return o.Value.Any(v => v.IsComplex && v.InnerParameters.Any(p => p.Name == "Codes" && p.StringValue != null && p.StringValue.Contains(compareValue)));
                            }
                        }
                        return false;
                    })
                .Select(o => ServiceDataProvider.GetServiceInfo(o.Key))
                .Where(o => (o != null) && (!needAddAmount.HasValue ||
                                           (o.Service.PayMax.GetValueOrDefault() >= needAddAmount.Value &&
                                            o.Service.PayMin.GetValueOrDefault() <= needAddAmount.Value)))
                .FirstOrDefault(InsureServiceValid);
        }

        /// <summary>
        /// Works in two passes over cash-to-card services that use the card entry page and whose
        /// NeedEnterPhoneNumber parses as false. The first pass wants a CardBINs value that
        /// contains the bin. The second is tried only if the first finds nothing, and takes a
        /// service whose CardBINs is empty.
        /// </summary>
        public ServiceInfo FindCreditCardAdditionalService(string bin, decimal? needAddAmount = null)
        {
            if (string.IsNullOrEmpty(bin))
            {
                return null;
            }

            var ret =
                this.Data.Where(o =>
                    {
                        if (o.Value.Any(v => (!v.IsComplex) && v.Name == "CashToCardAdditionalService" && !string.IsNullOrEmpty(v.StringValue)))
                        {
                            if (o.Value.Any(v => (!v.IsComplex) && v.Name == "EntryPage" && v.StringValue == CreditCardPage))
                                if (o.Value.Any(v => { bool needPhone; return (!v.IsComplex) && v.Name == "NeedEnterPhoneNumber" &&
                                                     bool.TryParse(v.StringValue, out needPhone) && !needPhone; }))
                                    return o.Value.Any(v => (!v.IsComplex) && v.Name == "CardBINs" && !string.IsNullOrEmpty(v.StringValue) &&
                                                            v.StringValue.Contains(bin));
                        }
                        return false;
                    }
                )
                    .Select(o => ServiceDataProvider.GetServiceInfo(o.Key))
                    .Where(o => (o != null) && (!needAddAmount.HasValue ||
                                (o.Service.PayMax.GetValueOrDefault() >= needAddAmount.Value &&
                                 o.Service.PayMin.GetValueOrDefault() <= needAddAmount.Value)))
                    .FirstOrDefault(InsureServiceValid);

            if (ret == null)
            {
                // без указания bin
                ret =
                    this.Data.Where(o =>
                    {
                        if (o.Value.Any(v => (!v.IsComplex) && v.Name == "CashToCardAdditionalService" && !string.IsNullOrEmpty(v.StringValue)))
                        {
                            if (o.Value.Any(v => (!v.IsComplex) && v.Name == "EntryPage" && v.StringValue == CreditCardPage))
                                if (o.Value.Any(v => { bool needPhone; return (!v.IsComplex) && v.Name == "NeedEnterPhoneNumber" &&
                                                     bool.TryParse(v.StringValue, out needPhone) && !needPhone; }))
                                    return o.Value.Any(v => (!v.IsComplex) && v.Name == "CardBINs" && string.IsNullOrEmpty(v.StringValue));
                        }
                        return false;
                    }
                    )
                        .Select(o => ServiceDataProvider.GetServiceInfo(o.Key))
                        .Where(o => (o != null) && (!needAddAmount.HasValue ||
                                    (o.Service.PayMax.GetValueOrDefault() >= needAddAmount.Value &&
                                     o.Service.PayMin.GetValueOrDefault() <= needAddAmount.Value)))
                        .FirstOrDefault(InsureServiceValid);
            }
            return ret;
        }

        /// <summary>
        /// Follows the same two passes as FindCreditCardAdditionalService, but the first pass tests
        /// the card number against each listed BIN as a prefix, using CheckIfPanContainsBin.
        /// </summary>
        public ServiceInfo FindCreditCardAdditionalServiceByCardNumber(string cardNumber, decimal? needAddAmount = null)
        {
            if (string.IsNullOrEmpty(cardNumber))
            {
                return null;
            }

            var ret =
                this.Data.Where(o =>
                {
                    if (o.Value.Any(v => (!v.IsComplex) && v.Name == "CashToCardAdditionalService" && !string.IsNullOrEmpty(v.StringValue)))
                    {
                        if (o.Value.Any(v => (!v.IsComplex) && v.Name == "EntryPage" && v.StringValue == CreditCardPage))
                            if (o.Value.Any(v => { bool needPhone; return (!v.IsComplex) && v.Name == "NeedEnterPhoneNumber" &&
                                                 bool.TryParse(v.StringValue, out needPhone) && !needPhone; }))
                                return o.Value.Any(v => (!v.IsComplex) && v.Name == "CardBINs" && !string.IsNullOrEmpty(v.StringValue) &&
                                                        CheckIfPanContainsBin(v.StringValue, cardNumber));
                    }
                    return false;
                }
                )
                    .Select(o => ServiceDataProvider.GetServiceInfo(o.Key))
                    .Where(o => (o != null) && (!needAddAmount.HasValue ||
                                (o.Service.PayMax.GetValueOrDefault() >= needAddAmount.Value &&
                                 o.Service.PayMin.GetValueOrDefault() <= needAddAmount.Value)))
                    .FirstOrDefault(InsureServiceValid);

            if (ret == null)
            {
                // без указания bin
                ret =
                    this.Data.Where(o =>
                    {
                        if (o.Value.Any(v => (!v.IsComplex) && v.Name == "CashToCardAdditionalService" && !string.IsNullOrEmpty(v.StringValue)))
                        {
                            if (o.Value.Any(v => (!v.IsComplex) && v.Name == "EntryPage" && v.StringValue == CreditCardPage))
                                if (o.Value.Any(v => { bool needPhone; return (!v.IsComplex) && v.Name == "NeedEnterPhoneNumber" &&
                                                     bool.TryParse(v.StringValue, out needPhone) && !needPhone; }))
                                    return o.Value.Any(v => (!v.IsComplex) && v.Name == "CardBINs" && string.IsNullOrEmpty(v.StringValue));
                        }
                        return false;
                    }
                    )
                        .Select(o => ServiceDataProvider.GetServiceInfo(o.Key))
                        .Where(o => (o != null) && (!needAddAmount.HasValue ||
                                    (o.Service.PayMax.GetValueOrDefault() >= needAddAmount.Value &&
                                     o.Service.PayMin.GetValueOrDefault() <= needAddAmount.Value)))
                        .FirstOrDefault(InsureServiceValid);
            }
            return ret;
        }

        /// <summary>
        /// The query is deferred, so it reads Data each time it is enumerated. Services without
        /// AdditionalServiceSortOrder sort last, and invalid or unknown services are dropped by
        /// InsureServiceValid.
        /// </summary>
        public IEnumerable<ServiceInfo> GetServicesByPage(string page)
        {
            return
                this.Data.Where(o => o.Value.Any(v => (!v.IsComplex) && v.Name == "EntryPage" &&
                                                      !string.IsNullOrEmpty(v.StringValue) && v.StringValue == page))
                    .OrderBy(o =>
                    {
                        var val = o.Value.FirstOrDefault(v => (!v.IsComplex) && v.Name == "AdditionalServiceSortOrder")?.NumberValue;
                        // A missing or non-numeric sort order becomes Int32.MaxValue, so such
                        // services follow all ordered ones.
                        return val.GetValueOrDefault(Int32.MaxValue);
                    })
                    .Select(o => ServiceDataProvider.GetServiceInfo(o.Key))
                    .Where(InsureServiceValid);
        }

        /// <summary>
        /// Lists services that have a numeric sort order and a non-empty entry page other than the
        /// mobile page, in ascending sort order. The sort key is the NumberValue of the first
        /// AdditionalServiceSortOrder parameter.
        /// </summary>
        public IEnumerable<ServiceInfo> AdditionalServices
        {
            get
            {
                return this.Data.Where(o => o.Value.Any(v => (!v.IsComplex) && v.Name == "AdditionalServiceSortOrder" &&
                                                             v.NumberValue.HasValue)
                                             && o.Value.Any(v => (!v.IsComplex) && v.Name == "EntryPage" &&
                                                                 !string.IsNullOrEmpty(v.StringValue) && v.StringValue != MobilePage))
                     .OrderBy(o => o.Value.First(v => (!v.IsComplex) && v.Name == "AdditionalServiceSortOrder").NumberValue)
                     .Select(o => ServiceDataProvider.GetServiceInfo(o.Key))
                     .Where(InsureServiceValid);
            }
        }

        /// <summary>
        /// Applies the same cash-to-card filter as the card lookups but ignores CardBINs. It
        /// returns the first valid service in Data order, or null.
        /// </summary>
        public ServiceInfo DefaultCashToCardAdditionalService
        {
            get
            {
                return
                this.Data.Where(
                        o =>
                        {
                            if (o.Value.Any(v => (!v.IsComplex) && v.Name == "CashToCardAdditionalService" && !string.IsNullOrEmpty(v.StringValue)))
                            {
                                if (o.Value.Any(v => (!v.IsComplex) && v.Name == "EntryPage" && v.StringValue == CreditCardPage))
                                    if (o.Value.Any(v => { bool needPhone; return (!v.IsComplex) && v.Name == "NeedEnterPhoneNumber" &&
                                                         bool.TryParse(v.StringValue, out needPhone) && !needPhone; }))
                                        return true;
                            }
                            return false;
                        }
                    )
                    .Select(o => ServiceDataProvider.GetServiceInfo(o.Key))
                    .Where(InsureServiceValid)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// A service is usable when it exists and is activated, and it must not have a fixed
        /// amount. For example, PayMin 100 with PayMax 100 is rejected, while PayMin null with
        /// PayMax null is kept.
        /// </summary>
        private bool InsureServiceValid(ServiceInfo serInfo)
        {
            return (serInfo!= null) && serInfo.Service.Activated && !(serInfo.Service.PayMin == serInfo.Service.PayMax && serInfo.Service.PayMin != null);
        }

        /// <summary>
        /// These methods hide the base methods with new rather than overriding them. A call made
        /// through an XmlDictionary reference therefore skips rebuilding the commission maps.
        /// </summary>
        public new void Load()
        {
            base.Load();
            this.LoadServicesWithoutCommissions();
        }

        public new void Reload(bool needFullUpdate = true)
        {
            base.Reload();

            // With needFullUpdate false, only the base data is reloaded and the commission maps
            // keep their earlier contents.
            if (needFullUpdate)
            {
                this.LoadServicesWithoutCommissions();
            }
        }


        public new void Unload()
        {
            base.Unload();
            this.ServicesWithoutCommissions.Clear();
            this.ServicesCommissions.Clear();
        }

        private void LoadServicesWithoutCommissions()
        {
            // The three maps are built locally and assigned only at the end, so callers keep
            // seeing the previous maps until the rebuild finishes.
            IDictionary<int, bool> idsToDisplayCommission = new Dictionary<int, bool>();
            IDictionary<int, bool> serviceButtonWithoutCommissions = new Dictionary<int, bool>();
            IDictionary<int, IEnumerable<Commission>> commissions = new Dictionary<int, IEnumerable<Commission>>();

            if (this.Data != null)
            {

                foreach (KeyValuePair<int, IServiceParameter[]> kvp in this.Data)
                {
                    // Keys with no ServiceInfo get no entry in any of the maps.
                    ServiceInfo serInfo = ServiceDataProvider.GetServiceInfo(kvp.Key);

                    if (serInfo != null)
                    {
                        List<Commission> serviceCommissions = serInfo.PayCommissions;
                        commissions.Add(kvp.Key, serviceCommissions);

                        // A service that sets DisableFreeCommissionLabel is still added to the
                        // commissions map but is never marked free, and its buttons are not marked
                        // either.
                        if (!(bool)this.GetValue(serInfo.ID, string.Empty, "DisableFreeCommissionLabel", false, typeof(bool)))
                        {
                            // A commission is free when both its rate and its sum are null or
                            // zero. All returns true for an empty list, so a service with no
                            // commissions counts as free.
                            var isFreeCommission = serviceCommissions.All(c => ((!c.CommissionRate.HasValue || (c.CommissionRate.HasValue && c.CommissionRate.Value == 0)) && (!c.CommissionSum.HasValue || (c.CommissionSum.HasValue && c.CommissionSum.Value == 0))));
                            idsToDisplayCommission.Add(kvp.Key, isFreeCommission);

                            if (serInfo.Service.ParentButtonId.HasValue && isFreeCommission)
                            {
                                // Every button id returned for the parent button is marked free.
                                // The ContainsKey check stops a Dictionary.Add exception when two
                                // free services share a button.
                                IEnumerable<int> levelIds = ServiceDataProvider.GetButtonIdsLevelsUp(serInfo.Service.ParentButtonId.Value);

                                if (levelIds != null)
                                {
                                    foreach (var level in levelIds)
                                    {
                                        if (!serviceButtonWithoutCommissions.ContainsKey(level))
                                        {
                                            serviceButtonWithoutCommissions.Add(level, true);
                                        }
                                    }
                                }
                            }
                        }                    
                    }
                }
            }

            this.ServicesWithoutCommissions = idsToDisplayCommission;
            this.ServicesCommissions = commissions;
            this.ServiceButtonWithoutCommissions = serviceButtonWithoutCommissions;
        }

        /// <summary>
        /// Returns false when the map is null, when the id is missing, or when the stored value is
        /// false.
        /// </summary>
        public bool CheckIfTheServiceIsFree(int srviceId)
        {
            bool ret = false;
            return (ServicesWithoutCommissions?.TryGetValue(srviceId, out ret) ?? false) && ret;
        }

        public bool CheckIfTheServiceButtonIsFree(int buttonId)
        {
            bool ret = false;
            return (ServiceButtonWithoutCommissions?.TryGetValue(buttonId, out ret) ?? false) && ret;
        }

        /// <summary>
        /// Splits the comma-separated list, trims each entry, skips blank ones and tests the card
        /// number as a prefix. For bins "4276, 5469" and card number "4276123456789012", the first
        /// entry matches.
        /// </summary>
        private bool CheckIfPanContainsBin(string bins, string pan)
        {
            if (String.IsNullOrEmpty(bins))
            {
                return false;
            }
            var binsArray = bins.Split(',');
            if (binsArray == null)
            {
                return false;
            }

            return binsArray.Select(x => x.Trim()).Where(x => !string.IsNullOrEmpty(x)).Any(x => pan.StartsWith(x));
        }
    }
}

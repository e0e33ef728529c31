/*
 * Sums money fields over the bound PaymentItem list, counting only items whose client service is
 * user-selected; the converter parameter picks which total.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using System.Windows.Data;
using Dispatcher.Xaml.PaymentBatch.ViewModels;

namespace Dispatcher.Xaml.PaymentBatch.Data
{
    public class MoneyAggregateConverter : IValueConverter
    {
        #region Методы

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var model = value as IEnumerable<PaymentItem>;
            // A null parameter becomes an empty string and, like any unknown name or a null list,
            // yields decimal zero.
            var aggregateType = (parameter ?? string.Empty).ToString();

            if (model == null)
            {
                return decimal.Zero;
            }

            switch (aggregateType)
            {
                case "UserMoneyInput":
                    return model.Where(o => o.ClientService.IsUserSelected).Sum(o => o.ClientService.UserMoneyInput ?? 0);
                case "UserMoneyCash":
                    return model.Where(o => o.ClientService.IsUserSelected).Sum(o => o.ClientService.UserMoneyCash ?? 0);

                case "Commission":
                    // Materialising once lets both sums below run over the same snapshot rather
                    // than enumerating the source twice.
                    var list = model.ToList();

                    var userMoneyTotalInput =
                        list.Where(o => o.ClientService.IsUserSelected).Sum(o => o.ClientService.UserMoneyInput ?? 0);
                    var userMoneyCashTotalInput =
                        list.Where(o => o.ClientService.IsUserSelected).Sum(o => o.ClientService.UserMoneyCash ?? 0);

                    // Commission is the selected cash total minus the selected input total, with
                    // nullable amounts counted as zero; e.g. 105 cash and 100 input give 5.
                    return userMoneyCashTotalInput - userMoneyTotalInput;
            }

            return decimal.Zero;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

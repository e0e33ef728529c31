/*
 * Turns PayerInfos into at most CountDisplayItems rows (three by default), each wrapped as
 * PayerInfoData, and exposes them through ItemsSource for the template. Uids are translated
 * through the language context as the rows are built. Only a change of PayerInfos triggers a
 * rebuild, so changing CountDisplayItems alone leaves the current rows as they are.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dispatcher.Controls.Base;
using Interfaces.Language;
using Garvifen.BusinessObjects.CommunalProperties;
using Utilities;

namespace Dispatcher.Controls.Primitive
{
	public class PayerInfoDisplayer : BaseControl
	{
		private ILanguageContext _languageContext;

		public static readonly DependencyProperty PayerInfosProperty =
			DependencyProperty.Register("PayerInfos", typeof(List<PayerInfo>), typeof(PayerInfoDisplayer),
				new PropertyMetadata(null, PropertyChangedCallback));

		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
			"ItemsSource", typeof(List<PayerInfoData>), typeof(PayerInfoDisplayer),
			new PropertyMetadata(null, PropertyChangedCallback));

		public static readonly DependencyProperty CountDisplayItemsProperty =
			DependencyProperty.Register("CountDisplayItems", typeof(int), typeof(PayerInfoDisplayer),
				new PropertyMetadata(3, PropertyChangedCallback));

		protected ILanguageContext LanguageContext => _languageContext ?? (_languageContext = DependencyManager.Resolve<ILanguageContext>());

		static PayerInfoDisplayer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(PayerInfoDisplayer),
				new FrameworkPropertyMetadata(typeof(PayerInfoDisplayer)));
		}

		public List<PayerInfo> PayerInfos
		{
			get => (List<PayerInfo>) GetValue(PayerInfosProperty);
			set => SetValue(PayerInfosProperty, value);
		}

		public List<PayerInfoData> ItemsSource
		{
			get => (List<PayerInfoData>) GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public int CountDisplayItems
		{
			get => (int) GetValue(CountDisplayItemsProperty);
			set => SetValue(CountDisplayItemsProperty, value);
		}

		public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
		{
			// Other properties are ignored here, including ItemsSource, which UpdateInfo writes
			// itself.
			if (ReferenceEquals(args.Property, PayerInfosProperty))
			{
				UpdateInfo();
			}
		}

		private void UpdateInfo()
		{
			var items = new List<PayerInfoData>();

			if (PayerInfos?.Any() == true)
			{
				foreach (var payerInfo in PayerInfos.Take(CountDisplayItems))
				{
					if (payerInfo != null && payerInfo.HasUid)
					{
						// Overwrites Uid on the PayerInfo object itself, so the caller's list also
						// sees the translated text, and a later rebuild passes that text back in
						// as the key.
						payerInfo.Uid = LanguageContext.Translate(payerInfo.Uid, payerInfo.Uid);
					}

					// A null entry still becomes a row, with a null PayerInfo.
					items.Add(new PayerInfoData() {PayerInfo = payerInfo});
				}

				if (items.Any())
				{
					items.Last().IsLast = true;
				}
			}

			// An empty result sets ItemsSource to null rather than to an empty list. This happens
			// when PayerInfos is null or empty, or when CountDisplayItems is zero or less.
			if (items.Any())
			{
				ItemsSource = items;
			}
			else
			{
				ItemsSource = null;
			}
		}
	}
}

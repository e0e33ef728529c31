/*
 * Turns the Details dictionary of name–value pairs into localized DetailsData rows on ItemsSource
 * for the control's style to show. Update rebuilds the rows when Details is replaced and when the
 * language context's BindablePath property changes. The language handler is subscribed on
 * construction, re-subscribed on Loaded and dropped on Unloaded.
 */
using System.Windows;
using Dispatcher.Controls.Base;
using System.Collections.Generic;
using System.Linq;
using Interfaces.UI;
using Utilities;
using Interfaces.Language;
using System.ComponentModel;

namespace Dispatcher.Controls.Primitive
{
	public class CommunalDetailsDisplayer : BaseControl
	{
		#region Protected

		private ILanguageContext _languageContext;

		/// <summary>
		/// Resolved on first use and cached; a null result is retried on the next read.
		/// </summary>
		protected ILanguageContext LanguageContext
		{
			get { return _languageContext ?? (_languageContext = DependencyManager.Resolve<ILanguageContext>()); }
		}

		#endregion

		#region Конструкторы

		static CommunalDetailsDisplayer()
		{
			ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable<DetailsData>),
				typeof(CommunalDetailsDisplayer), new PropertyMetadata(null, PropertyChangedCallback));

			DetailsProperty = DependencyProperty.Register("Details", typeof(Dictionary<string, string>),
				typeof(CommunalDetailsDisplayer), new PropertyMetadata(null, PropertyChangedCallback));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(CommunalDetailsDisplayer), new FrameworkPropertyMetadata(typeof(CommunalDetailsDisplayer)));
		}

		private readonly IUIManager _uiManager = DependencyManager.Resolve<IUIManager>();

		/// <summary>
		/// The language handler is attached here and on each Loaded, and removed on Unloaded.
		/// </summary>
		public CommunalDetailsDisplayer()
		{
			Loaded += CommunalDetailsDisplayer_Loaded;
			Unloaded += CommunalDetailsDisplayer_Unloaded;
			if (LanguageContext != null)
				LanguageContext.PropertyChanged += OnLanguageChanged;
		}

		#endregion

		#region Свойства

		#region ItemsSource

		public static readonly DependencyProperty ItemsSourceProperty;

		public IEnumerable<DetailsData> ItemsSource
		{
			get { return (IEnumerable<DetailsData>)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		#endregion

		#region Details

		public static readonly DependencyProperty DetailsProperty;

		public Dictionary<string, string> Details
		{
			get { return (Dictionary<string, string>)GetValue(DetailsProperty); }
			set { SetValue(DetailsProperty, value); }
		}

		#endregion

		#endregion

		#region Методы

		/// <summary>
		/// Remove-then-add leaves a single subscription even if the constructor's subscription is
		/// still attached.
		/// </summary>
		private void CommunalDetailsDisplayer_Loaded(object sender, RoutedEventArgs e)
		{
			if (LanguageContext != null)
			{
				LanguageContext.PropertyChanged -= OnLanguageChanged;
				LanguageContext.PropertyChanged += OnLanguageChanged;
			}
			Unloaded -= CommunalDetailsDisplayer_Unloaded;
			Unloaded += CommunalDetailsDisplayer_Unloaded;
		}

		private void CommunalDetailsDisplayer_Unloaded(object sender, RoutedEventArgs e)
		{
			if (LanguageContext != null)
				LanguageContext.PropertyChanged -= OnLanguageChanged;
			Unloaded -= CommunalDetailsDisplayer_Unloaded;
		}

		public void Update()
		{
			// With no Details, the previous ItemsSource stays as it is.
			if (Details == null)
				return;
			var itemsSource = new List<DetailsData>();
			// Only the first five entries in dictionary enumeration order are considered, before
			// filtering, so keys without a localized name can leave fewer than five rows.
			foreach (var item in Details.Take(5))
			{
				var localizationInfo = ParameterLocalizer.GetLocalizedParameter(item.Key, item.Key);
				if (!string.IsNullOrEmpty(localizationInfo.LocalizedUid))
					itemsSource.Add(new DetailsData
					{
						Name = localizationInfo.LocalizedUid,
						Key = item.Key,
						Value = item.Value.TrimStart(),
						Priority = localizationInfo.Priority
					});
			}
			// Higher priority comes first, null counts as 0, and ties keep their earlier order:
			// priorities 2, null, 5 give 5, 2, null.
			itemsSource = itemsSource.OrderByDescending(x => x.Priority ?? 0).ToList();
			// IsLast is set only on a non-empty list; an empty list is still assigned to
			// ItemsSource.
			if (itemsSource.Any())
				itemsSource.Last().IsLast = true;
			ItemsSource = itemsSource;
		}

		public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
		{
			// Matched by property name, so only a new Details value triggers a rebuild; changes
			// inside the same dictionary are not seen here.
			if (args.Property.Name == "Details")
				Update();

			base.OnPropertyUpdated(args);
		}

		private void OnLanguageChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == LanguageContext.BindablePath)
				Update();
		}

		#endregion
	}
}

/*
 * Holds a CityIdStatus and four limit figures as dependency properties for a themed template to
 * display. It has no logic of its own beyond registering them and its default style key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Dispatcher.Controls.Base;
using Garvifen.BusinessObjects.CityId;

namespace Dispatcher.Controls.Primitive
{
	public class CityIdLimitsDispalyer : BaseControl
	{
		#region Dependance Propertys

		/// <summary>
		/// The default is cast to CityIdStatus because WPF rejects a default whose type differs
		/// from the registered property type, and a bare 0 would box as int.
		/// </summary>
		public static readonly DependencyProperty CityIdStatusProperty = DependencyProperty.Register("CityIdStatus", typeof(CityIdStatus), typeof(CityIdLimitsDispalyer), new PropertyMetadata((CityIdStatus)0));
		public CityIdStatus CityIdStatus
		{
			get { return (CityIdStatus)GetValue(CityIdStatusProperty); }
			set { SetValue(CityIdStatusProperty, value); }
		}

		/// <summary>
		/// For the same reason the defaults are decimal zero rather than int zero. None of these
		/// properties registers a change callback, so new values only reach bindings and the
		/// template.
		/// </summary>
		public static readonly DependencyProperty AmountPerQuarterProperty = DependencyProperty.Register("AmountPerQuarter", typeof(decimal), typeof(CityIdLimitsDispalyer), new PropertyMetadata((decimal)0M));
		public decimal AmountPerQuarter
		{
			get { return (decimal)GetValue(AmountPerQuarterProperty); }
			set { SetValue(AmountPerQuarterProperty, value); }
		}

		public static readonly DependencyProperty AvailableAmountPerQuarterProperty = DependencyProperty.Register("AvailableAmountPerQuarter", typeof(decimal), typeof(CityIdLimitsDispalyer), new PropertyMetadata((decimal)0M));
		public decimal AvailableAmountPerQuarter
		{
			get { return (decimal)GetValue(AvailableAmountPerQuarterProperty); }
			set { SetValue(AvailableAmountPerQuarterProperty, value); }
		}


		public static readonly DependencyProperty AmountPerDayProperty = DependencyProperty.Register("AmountPerDay", typeof(decimal), typeof(CityIdLimitsDispalyer), new PropertyMetadata((decimal)0M));
		public decimal AmountPerDay
		{
			get { return (decimal)GetValue(AmountPerDayProperty); }
			set { SetValue(AmountPerDayProperty, value); }
		}

		/// <summary>
		/// Registered as decimal although it holds a count, so bindings and converters see a
		/// decimal value.
		/// </summary>
		public static readonly DependencyProperty CountPerDayProperty = DependencyProperty.Register("CountPerDay", typeof(decimal), typeof(CityIdLimitsDispalyer), new PropertyMetadata((decimal)0M));
		public decimal CountPerDay
		{
			get { return (decimal)GetValue(CountPerDayProperty); }
			set { SetValue(CountPerDayProperty, value); }
		}

		#endregion

		#region Static methodes

		static CityIdLimitsDispalyer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(CityIdLimitsDispalyer), new FrameworkPropertyMetadata(typeof(CityIdLimitsDispalyer)));
		}

		#endregion

	}
}

/*
 * Builds a list of operator-code and phone-number pairs from two kiosk settings and exposes it as
 * ItemsSource for the control's template. The constructor reads both settings once through the
 * lazily resolved kiosk data service, splits each on carriage return, line feed and slash, and
 * pairs the pieces by position. Separately, the OperatorCodes property splits its own string and,
 * when it yields exactly three codes, copies them into TelCodeOne to TelCodeThree. Its change
 * callback sends values set by bindings or styles back through that setter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Utilities;
using Interfaces.DB;

namespace Dispatcher.Controls.Primitive
{
	public class CallCenterDisplayer : Control
	{
		private IDBKioskData _kioskData;
		/// <summary>
		/// Resolved on first access, which happens inside the constructor, so the dependency
		/// container must already hold an IDBKioskData when the control is created.
		/// </summary>
		protected IDBKioskData KioskData => _kioskData ?? (_kioskData = DependencyManager.Resolve<IDBKioskData>());

		#region Dependency Properties

		public static readonly DependencyProperty OperatorCodesProperty = DependencyProperty.Register(nameof(OperatorCodes), typeof(string), typeof(CallCenterDisplayer), new PropertyMetadata(null, OperatorCodesChanged));
		public static readonly DependencyProperty TelCodeOneProperty = DependencyProperty.Register(nameof(TelCodeOne), typeof(string), typeof(CallCenterDisplayer), new PropertyMetadata(null));
		public static readonly DependencyProperty TelCodeTwoProperty = DependencyProperty.Register(nameof(TelCodeTwo), typeof(string), typeof(CallCenterDisplayer), new PropertyMetadata(null));
		public static readonly DependencyProperty TelCodeThreeProperty = DependencyProperty.Register(nameof(TelCodeThree), typeof(string), typeof(CallCenterDisplayer), new PropertyMetadata(null));
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable<PhoneNumberDisplay>), typeof(CallCenterDisplayer), new PropertyMetadata(null));

		#endregion



		#region Static methods

		static CallCenterDisplayer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(CallCenterDisplayer), new FrameworkPropertyMetadata(typeof(CallCenterDisplayer)));
		}

		#endregion


		#region Constructors

		public CallCenterDisplayer()
		{
			List<PhoneNumberDisplay> phoneNumbers = new List<PhoneNumberDisplay>();

			// A value such as "050", carriage return, line feed, "052" leaves an empty piece
			// between the two line-break characters; the Where filter drops it, giving "050" and
			// "052".
			string[] operatorCodes = KioskData.GetKioskProperty("HeaderPhoneOperatorCodes")?.Split(new[] { '\r', '\n', '/' }).Where(x => !string.IsNullOrEmpty(x)).ToArray();
			string[] phoneNumbersBefore12 = KioskData.GetKioskProperty("HeaderPhoneNumber")?.Split(new[] { '\r', '\n', '/' }).Where(x => !string.IsNullOrEmpty(x)).ToArray();

			// If either setting is absent, ItemsSource keeps its null default. An empty code list
			// passes this check and yields an empty list.
			if (operatorCodes == null || phoneNumbersBefore12 == null || (operatorCodes.Length > 0 && phoneNumbersBefore12.Length == 0))
				return;

			int iterator = 0;
			foreach (string operatorCode in operatorCodes)
			{
				// Codes pair with numbers by position. Spare codes reuse the first number, and
				// spare numbers are ignored. With 3 codes and 1 number, all three get that number.
				// The check above returns early when codes exist but no number does, so index 0
				// is always present here.
				string phoneNumber = phoneNumbersBefore12.Length - 1 >= iterator ? phoneNumbersBefore12[iterator] : phoneNumbersBefore12[0];
				phoneNumbers.Add(new PhoneNumberDisplay { OperatorCode = operatorCode, PhoneNumber = phoneNumber });
				iterator++;
			}

			ItemsSource = phoneNumbers;
		}

		#endregion



		#region Properties

		public string OperatorCodes
		{
			get { return (string)GetValue(OperatorCodesProperty); }
			set
			{
				// Only a value that splits into exactly three non-empty parts updates the TelCode
				// properties. Any other count, or null, leaves them as they were, while
				// OperatorCodes still stores the raw string.
				string[] operatorsStrings = value?.Split(new[] { '\r', '\n', '/' }).Where(x => !string.IsNullOrEmpty(x)).ToArray();
				if (operatorsStrings?.Length == 3)
				{
					TelCodeOne = operatorsStrings[0];
					TelCodeTwo = operatorsStrings[1];
					TelCodeThree = operatorsStrings[2];
				}
				SetValue(OperatorCodesProperty, value);
			}
		}

		public string TelCodeOne
		{
			get { return (string)GetValue(TelCodeOneProperty); }
			set { SetValue(TelCodeOneProperty, value); }
		}

		public string TelCodeTwo
		{
			get { return (string)GetValue(TelCodeTwoProperty); }
			set { SetValue(TelCodeTwoProperty, value); }
		}

		public string TelCodeThree
		{
			get { return (string)GetValue(TelCodeThreeProperty); }
			set { SetValue(TelCodeThreeProperty, value); }
		}

		public IEnumerable<PhoneNumberDisplay> ItemsSource
		{
			get { return (IEnumerable<PhoneNumberDisplay>)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		#endregion



		#region Property methods

		private static void OperatorCodesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Bindings and styles set the value through SetValue without calling the CLR setter,
			// so this callback routes the new value through it to keep the TelCode properties in
			// step.
			if (d is CallCenterDisplayer callcenter && e.Property == OperatorCodesProperty)
				callcenter.OperatorCodes = e.NewValue as string;
		}

		#endregion
	}

	public class PhoneNumberDisplay
	{
		public string PhoneNumber { get; set; }
		public string OperatorCode { get; set; }
		/// <summary>
		/// A two-character code gets a leading zero: "50" gives "(050)", while "050" stays "(050)".
		/// A null or empty code gives null.
		/// </summary>
		public string OperatorCodeFormated => !string.IsNullOrEmpty(OperatorCode) ? string.Format("({0})", (OperatorCode.Length == 2 ? "0" + OperatorCode : OperatorCode)) : null;
		/// <summary>
		/// Drops the first character of a three-character code, so "050" gives "(50)"; codes of
		/// other lengths are wrapped unchanged.
		/// </summary>
		public string OperatorCodeShortFormated => !string.IsNullOrEmpty(OperatorCode) ? string.Format("({0})", (OperatorCode.Length == 3 ? OperatorCode.Substring(1, 2) : OperatorCode)) : null;
	}
}

/*
 * A keyboard key for text input whose label, visibility and enabled state are each computed from
 * several properties through multi-bindings built in OnApplyTemplate. Culture, NumberViewCulture,
 * IsShifted, IsAltGrPressed, IsNumberViewShifted and IsNumberView are inheriting attached
 * properties, so a container can set them once and every key below it follows. The label goes
 * through KeyboardKeyConverter, visibility through KeyboardKeyVisibilityConverter, and IsEnabled
 * through DisabledSymbolsConverter, which checks the first character of the label against
 * TextKeyboard.AllowedSymbols.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Converters.Keyboard;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dispatcher.Controls.Keyboards;

namespace Dispatcher.Controls.Buttons.Keyboard
{
	public class TextKeyboardButton : KeyboardButton
	{
		private static readonly KeyboardKeyVisibilityConverter KeyVisibilityConverter = new KeyboardKeyVisibilityConverter();

		/// <summary>
		/// Second key value, handed to the label and visibility converters right after Key;
		/// defaults to Key.None.
		/// </summary>
		public static readonly DependencyProperty NumberKeyProperty =
			DependencyProperty.Register("NumberKey", typeof(Key), typeof(TextKeyboardButton),
				new PropertyMetadata(Key.None, PropertyChangedCallback));

		/// <summary>
		/// The default is CultureInfo.CurrentUICulture as read once when the type is initialized,
		/// not re-read later.
		/// </summary>
		public static readonly DependencyProperty CultureProperty =
			DependencyProperty.RegisterAttached("Culture", typeof(CultureInfo), typeof(TextKeyboardButton),
				new FrameworkPropertyMetadata(CultureInfo.CurrentUICulture, FrameworkPropertyMetadataOptions.Inherits, PropertyChangedCallback));

		public static void SetCulture(DependencyObject element, CultureInfo value)
		{
			element.SetValue(CultureProperty, value);
		}

		public static CultureInfo GetCulture(DependencyObject element)
		{
			return (CultureInfo) element.GetValue(CultureProperty);
		}

		/// <summary>
		/// Separate culture for the number view, passed to the label converter as the seventh
		/// value; same default as Culture.
		/// </summary>
		public static readonly DependencyProperty NumberViewCultureProperty =
			DependencyProperty.RegisterAttached("NumberViewCulture", typeof (CultureInfo), typeof (TextKeyboardButton),
				new FrameworkPropertyMetadata(CultureInfo.CurrentUICulture, FrameworkPropertyMetadataOptions.Inherits, PropertyChangedCallback));

		public static void SetNumberViewCulture(DependencyObject element, CultureInfo value)
		{
			element.SetValue(NumberViewCultureProperty, value);
		}

		public static CultureInfo GetNumberViewCulture(DependencyObject element)
		{
			return (CultureInfo)element.GetValue(NumberViewCultureProperty);
		}

		public static readonly DependencyProperty IsShiftedProperty =
			DependencyProperty.RegisterAttached("IsShifted", typeof(bool), typeof(TextKeyboardButton),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, PropertyChangedCallback));

		public static void SetIsShifted(DependencyObject element, bool value)
		{
			element.SetValue(IsShiftedProperty, value);
		}

		public static bool GetIsShifted(DependencyObject element)
		{
			return (bool)element.GetValue(IsShiftedProperty);
		}

		public static readonly DependencyProperty IsAltGrPressedProperty =
			DependencyProperty.RegisterAttached("IsAltGrPressed", typeof(bool), typeof(TextKeyboardButton),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, PropertyChangedCallback));

		public static readonly DependencyProperty IsNumberViewShiftedProperty =
			DependencyProperty.RegisterAttached("IsNumberViewShifted", typeof(bool), typeof(TextKeyboardButton),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, PropertyChangedCallback));

		public static void SetIsNumberViewShifted(DependencyObject element, bool value)
		{
			element.SetValue(IsNumberViewShiftedProperty, value);
		}

		public static bool GetIsNumberViewShifted(DependencyObject element)
		{
			return (bool)element.GetValue(IsNumberViewShiftedProperty);
		}

		/// <summary>
		/// Unlike the other attached properties it has no change callback; it feeds both the label
		/// and the visibility bindings.
		/// </summary>
		public static readonly DependencyProperty IsNumberViewProperty =
			DependencyProperty.RegisterAttached("IsNumberView", typeof(bool), typeof(TextKeyboardButton),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

		public static void SetIsNumberView(DependencyObject element, bool value)
		{
			element.SetValue(IsNumberViewProperty, value);
		}

		public static bool GetIsNumberView(DependencyObject element)
		{
			return (bool)element.GetValue(IsNumberViewProperty);
		}

		/// <summary>
		/// Per-key switch fed as the third value of the IsEnabled multi-binding; it defaults to
		/// true, so a key is enabled unless this or AllowedSymbols rules it out.
		/// </summary>
		public static readonly DependencyProperty IsEnabledKeyProperty =
			DependencyProperty.Register("IsEnabledKey", typeof(bool), typeof(TextKeyboardButton),
				new PropertyMetadata(true, PropertyChangedCallback));

		public Key NumberKey
		{
			get { return (Key)GetValue(NumberKeyProperty); }
			set { SetValue(NumberKeyProperty, value); }
		}

		public CultureInfo Culture
		{
			get { return (CultureInfo)GetValue(CultureProperty); }
			set { SetValue(CultureProperty, value); }
		}

		public bool IsEnabledKey
		{
			get { return (bool)GetValue(IsEnabledKeyProperty); }
			set { SetValue(IsEnabledKeyProperty, value); }
		}

		public bool IsAltGrPressed
		{
			get { return (bool)GetValue(IsAltGrPressedProperty); }
			set { SetValue(IsAltGrPressedProperty, value); }
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// KeyboardButton.OnApplyTemplate may have bound Content to Key alone; that binding is
			// removed so the multi-binding below can take its place. ClearBinding drops only a
			// binding, so Content given as a plain value stays and the check below then skips the
			// label binding.
			BindingOperations.ClearBinding(this, ContentProperty);

			// These four bindings read this control's own properties and are reused in more than
			// one multi-binding below.
			var keyBinding = new Binding
			{
				Path = new PropertyPath(KeyProperty),
				Source = this,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
			};

			var numberKeyBinding = new Binding
			{
				Path = new PropertyPath(NumberKeyProperty),
				Source = this,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
			};

			var isNumberViewBinding = new Binding
			{
				Path = new PropertyPath(IsNumberViewProperty),
				Source = this,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
			};

			var isEnabledKeyBinding = new Binding
			{
				Path = new PropertyPath(IsEnabledKeyProperty),
				Source = this,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};

			// Only a key without its own Content gets a computed label; keys with fixed content
			// keep it, while visibility and enabled state are still bound for them.
			if (Content == null)
			{
				var cultureBinding = new Binding
				{
					Path = new PropertyPath(CultureProperty),
					Source = this,
					UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				};

				var isShiftedBinding = new Binding
				{
					Path = new PropertyPath(IsShiftedProperty),
					Source = this,
					UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				};

				var isAltGrPressedBinding = new Binding
				{
					Path = new PropertyPath(IsAltGrPressedProperty),
					Source = this,
					UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				};

				var isNumberViewShiftedBinding = new Binding
				{
					Path = new PropertyPath(IsNumberViewShiftedProperty),
					Source = this,
					UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				};

				var isNumberViewCultureBinding = new Binding
				{
					Path = new PropertyPath(NumberViewCultureProperty),
					Source = this,
					UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				};

				// The converter gets values by position, so this order is a contract: Key,
				// NumberKey, Culture, IsShifted, IsNumberView, IsNumberViewShifted,
				// NumberViewCulture, IsAltGrPressed. Adding or moving a binding shifts every later
				// index.
				var multiBinding = new MultiBinding
				{
					Converter = KeyConverter
				};
				multiBinding.Bindings.Add(keyBinding);
				multiBinding.Bindings.Add(numberKeyBinding);
				multiBinding.Bindings.Add(cultureBinding);
				multiBinding.Bindings.Add(isShiftedBinding);
				multiBinding.Bindings.Add(isNumberViewBinding);
				multiBinding.Bindings.Add(isNumberViewShiftedBinding);
				multiBinding.Bindings.Add(isNumberViewCultureBinding);
				multiBinding.Bindings.Add(isAltGrPressedBinding);
				BindingOperations.SetBinding(this, ContentProperty, multiBinding);
			}

			// Visibility gets Key, NumberKey and IsNumberView in that order, so the converter can
			// decide from the two keys and the current view.
			var visibilityMultiBinding = new MultiBinding
			{
				Converter = KeyVisibilityConverter,
			};

			visibilityMultiBinding.Bindings.Add(keyBinding);
			visibilityMultiBinding.Bindings.Add(numberKeyBinding);
			visibilityMultiBinding.Bindings.Add(isNumberViewBinding);
			BindingOperations.SetBinding(this, VisibilityProperty, visibilityMultiBinding);

			// Reads Content after the label binding above has set it, so the enabled check follows
			// the symbol the key displays.
			var contentBinding = new Binding
			{
				Path = new PropertyPath(ContentProperty),
				Source = this,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
			};

			// AllowedSymbols is TextKeyboard's property, read on this key itself; a value that is
			// not an ICollection<char>, null included, leaves the key enabled.
			var allowedSymbolsBinding = new Binding
			{
				Path = new PropertyPath(TextKeyboard.AllowedSymbolsProperty),
				Source = this,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
			};

			// Each key gets its own DisabledSymbolsConverter; values arrive as Content,
			// AllowedSymbols, IsEnabledKey.
			var isEnabledBinding = new MultiBinding
			{
				Converter = new DisabledSymbolsConverter()
			};

			isEnabledBinding.Bindings.Add(contentBinding);
			isEnabledBinding.Bindings.Add(allowedSymbolsBinding);
			isEnabledBinding.Bindings.Add(isEnabledKeyBinding);
			BindingOperations.SetBinding(this, IsEnabledProperty, isEnabledBinding);
		}
	}

	/// <summary>
	/// Подключение доступных для ввода клавиш клавиатуры
	/// </summary>
	class DisabledSymbolsConverter : IMultiValueConverter
	{
		/// <summary>
		/// values[0] is read as a string (other content counts as none), and values[2] has to be a bool. A false IsEnabledKey
		/// disables the key whatever its symbol.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var symbolValue = values[0] as string;
			var allowedSymbols = values[1] as ICollection<char>;
			var isEnabled = (bool) values[2];

			if (!isEnabled)
			{
				return isEnabled;
			}

			if (symbolValue != null && allowedSymbols != null)
			{
				// Only the first character counts and case is ignored: content "a" with allowed
				// {'A', 'B'} gives true, "c" gives false. Empty content yields '\0', which passes
				// only if '\0' is itself allowed.
				var symbol = symbolValue.FirstOrDefault();
				return allowedSymbols.Any(o => Char.ToUpperInvariant(symbol) == Char.ToUpperInvariant(o));
			}

			// No label text or no allowed set means no restriction.
			return true;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			// Used one way only, from the properties to IsEnabled.
			throw new NotSupportedException();
		}
	}
}

using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using Interfaces.UI.Interfaces;
using Utilities;

namespace Dispatcher.Controls.Inputs
{
	/// <summary>
	/// Phone number input. Mask is the shown template, e.g. "+38 (0••) •••-••-••": its mask
	/// characters take the typed digits, so the number is complete when every one is filled.
	/// Codes is a '|'-separated list of allowed prefixes, e.g. "50|66|95"; when it is set, a number
	/// is complete only if its digits start with one of them, and ActiveCode hands back that one.
	/// </summary>
	public class PhoneInput : RegexMaskedLabel, IPhoneInput
	{
		public static readonly DependencyProperty MaskProperty =
			DependencyProperty.Register("Mask", typeof(string), typeof(PhoneInput), new PropertyMetadata(null, PropertyChangedCallback));

		public static readonly DependencyProperty CodesProperty =
			DependencyProperty.Register("Codes", typeof(string), typeof(PhoneInput), new PropertyMetadata(null, PropertyChangedCallback));

		public static readonly DependencyProperty ActiveCodeProperty =
			DependencyProperty.Register("ActiveCode", typeof(string), typeof(PhoneInput), new PropertyMetadata(null, PropertyChangedCallback));

		static PhoneInput()
		{
			TextProperty.OverrideMetadata(typeof(PhoneInput), new PropertyMetadata(string.Empty, PropertyChangedCallback));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PhoneInput), new FrameworkPropertyMetadata(typeof(PhoneInput)));
		}

		public string Mask
		{
			get { return (string)GetValue(MaskProperty); }
			set { SetValue(MaskProperty, value); }
		}

		public string Codes
		{
			get { return (string)GetValue(CodesProperty); }
			set { SetValue(CodesProperty, value); }
		}

		public string ActiveCode
		{
			get { return (string)GetValue(ActiveCodeProperty); }
			set { SetValue(ActiveCodeProperty, value); }
		}

		public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
		{
			if (args.Property == MaskProperty && !string.IsNullOrEmpty(Mask))
			{
				var maskChar = MaskHelpers.GetPatternChar(Mask, DefaultMaskChar);
				DisplayPattern = Mask;
				MaxChars = Mask.Count(c => c == maskChar);
				CompleteMask = BuildCompleteMask(Mask, maskChar);
			}

			if ((args.Property == IsCompleteProperty || args.Property == CodesProperty) && IsComplete && !HasAllowedCode(UnmaskedText, Codes))
			{
				IsComplete = false;
			}

			if (args.Property == TextProperty || args.Property == CodesProperty)
			{
				ActiveCode = FindCode(UnmaskedText, Codes);
			}

			base.OnPropertyUpdated(args);
		}

		/// <summary>
		/// A regex for the shown text: the literals of the mask as they are, a digit in each mask
		/// place.
		/// </summary>
		public static string BuildCompleteMask(string mask, char maskChar)
		{
			var sb = new StringBuilder("^");
			foreach (var c in mask)
			{
				sb.Append(c == maskChar ? @"\d" : Regex.Escape(c.ToString()));
			}
			return sb.Append('$').ToString();
		}

		/// <summary>
		/// True when no codes are given, or when the digits start with one of the '|'-separated
		/// codes.
		/// </summary>
		public static bool HasAllowedCode(string digits, string codes)
		{
			return string.IsNullOrEmpty(codes) || FindCode(digits, codes) != null;
		}

		/// <summary>
		/// The first of the '|'-separated codes that the digits start with, or null.
		/// </summary>
		public static string FindCode(string digits, string codes)
		{
			return (codes ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(code => code.Trim())
				.FirstOrDefault(code => (digits ?? string.Empty).StartsWith(code, StringComparison.Ordinal));
		}
	}
}

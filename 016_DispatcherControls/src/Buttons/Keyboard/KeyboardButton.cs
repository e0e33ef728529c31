/*
 * Base for on-screen keyboard keys: it holds a Key value and, when no Content is given, binds
 * Content to Key through a shared KeyboardKeyConverter so the key shows a label made from its own
 * Key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Dispatcher.Controls.Base;
using System.Windows.Input;

namespace Dispatcher.Controls.Buttons.Keyboard
{
	public class KeyboardButton : BaseButton
	{
		public static readonly DependencyProperty KeyProperty =
			DependencyProperty.Register("Key", typeof(Key), typeof(KeyboardButton),
				new PropertyMetadata(Key.None, PropertyChangedCallback));

		/// <summary>
		/// Shared by all instances; it serves here as a single-value converter and in
		/// TextKeyboardButton as a multi-value converter, so it implements both converter
		/// interfaces.
		/// </summary>
		protected static readonly Converters.Keyboard.KeyboardKeyConverter KeyConverter =
			new Converters.Keyboard.KeyboardKeyConverter();

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			if (Content == null)
			{
				var contentBinding = new Binding
				{
					Path = new PropertyPath(KeyProperty),
					Source = this,
					Converter = KeyConverter
				};

				BindingOperations.SetBinding(this, ContentProperty, contentBinding);
			}
		}

		/// <summary>
		/// Keys that give no character: Other marks the clear keys of a keyboard.
		/// </summary>
		public static class ButtonKeys
		{
			public const Key Other = Key.OemClear;
		}

		public Key Key
		{
			get { return (Key)GetValue(KeyProperty); }
			set { SetValue(KeyProperty, value); }
		}
	}
}

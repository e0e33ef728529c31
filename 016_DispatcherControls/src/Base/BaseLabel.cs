using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Garvifen.BusinessObjects.Enums;

namespace Dispatcher.Controls.Base
{
	/// <summary>
	/// Base of the label-style inputs (masked label, money, IBAN): keeps the highlight, completeness
	/// and keyboard type that IBaseInput callers read, and raises InputStarted when the user taps
	/// an input, so that the page can attach its keyboard to it.
	/// </summary>
	public class BaseLabel : Label, INotifyPropertyChanged
	{
		/// <summary>
		/// Bubble routing lets a page or panel above the inputs handle InputStarted for all of them
		/// with one handler.
		/// </summary>
		public static readonly RoutedEvent InputStartedEvent =
			EventManager.RegisterRoutedEvent("InputStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BaseLabel));

		/// <summary>
		/// Every property here uses PropertyChangedCallback, which passes the change on as
		/// PropertyChanged under the property's registered name.
		/// </summary>
		public static readonly DependencyProperty IsHighlightedProperty =
			DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(BaseLabel), new PropertyMetadata(false, PropertyChangedCallback));

		public static readonly DependencyProperty IsCompleteProperty =
			DependencyProperty.Register("IsComplete", typeof(bool), typeof(BaseLabel), new PropertyMetadata(false, PropertyChangedCallback));

		public static readonly DependencyProperty InputTypeProperty =
			DependencyProperty.Register("InputType", typeof(KeyboardType), typeof(BaseLabel), new PropertyMetadata(default(KeyboardType), PropertyChangedCallback));

		public static readonly DependencyProperty HasErrorProperty =
			DependencyProperty.Register("HasError", typeof(bool), typeof(BaseLabel), new PropertyMetadata(false, PropertyChangedCallback));

		public static readonly DependencyProperty DisableHighlightProperty =
			DependencyProperty.Register("DisableHighlight", typeof(bool), typeof(BaseLabel), new PropertyMetadata(false, PropertyChangedCallback));

		/// <summary>
		/// Where the editable part of the shown template starts, and how long it is: the skin's
		/// style marks that part.
		/// </summary>
		public static readonly DependencyProperty PatternStartPositionProperty =
			DependencyProperty.Register("PatternStartPosition", typeof(int), typeof(BaseLabel), new PropertyMetadata(0, PropertyChangedCallback));

		public static readonly DependencyProperty PatternLengthProperty =
			DependencyProperty.Register("PatternLength", typeof(int), typeof(BaseLabel), new PropertyMetadata(0, PropertyChangedCallback));

		public event PropertyChangedEventHandler PropertyChanged;

		public bool HasError
		{
			get { return (bool)GetValue(HasErrorProperty); }
			set { SetValue(HasErrorProperty, value); }
		}

		public bool DisableHighlight
		{
			get { return (bool)GetValue(DisableHighlightProperty); }
			set { SetValue(DisableHighlightProperty, value); }
		}

		public int PatternStartPosition
		{
			get { return (int)GetValue(PatternStartPositionProperty); }
			set { SetValue(PatternStartPositionProperty, value); }
		}

		public int PatternLength
		{
			get { return (int)GetValue(PatternLengthProperty); }
			set { SetValue(PatternLengthProperty, value); }
		}

		public event RoutedEventHandler InputStarted
		{
			add { AddHandler(InputStartedEvent, value); }
			remove { RemoveHandler(InputStartedEvent, value); }
		}

		public bool IsHighlighted
		{
			get { return (bool)GetValue(IsHighlightedProperty); }
			set { SetValue(IsHighlightedProperty, value); }
		}

		public bool IsComplete
		{
			get { return (bool)GetValue(IsCompleteProperty); }
			set { SetValue(IsCompleteProperty, value); }
		}

		public KeyboardType InputType
		{
			get { return (KeyboardType)GetValue(InputTypeProperty); }
			set { SetValue(InputTypeProperty, value); }
		}

		/// <summary>
		/// Static because dependency property metadata takes a static callback. Objects that are
		/// not a BaseLabel are skipped.
		/// </summary>
		public static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as BaseLabel)?.OnPropertyUpdated(e);
		}

		/// <summary>
		/// Subclasses override this to react to their own properties. An override that doesn't call
		/// the base stops the PropertyChanged notification.
		/// </summary>
		public virtual void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
		{
			// The registered name matches the CLR property name, so bindings listening through
			// INotifyPropertyChanged see the right name.
			NotifyPropertyChanged(args.Property.Name);
		}

		public void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// A null target raises nothing and returns null. Otherwise the args come back after all
		/// handlers have run, so the caller can read Handled.
		/// </summary>
		public static RoutedEventArgs RaiseInputStartedEvent(UIElement target)
		{
			if (target == null)
			{
				return null;
			}
			// The target becomes the Source, and the route starts there. The target need not be a
			// BaseLabel.
			var e = new RoutedEventArgs(InputStartedEvent, target);
			target.RaiseEvent(e);
			return e;
		}
	}
}

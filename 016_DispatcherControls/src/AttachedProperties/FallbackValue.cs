/*
 * Attached properties that push a text value into TextBlocks, ServiceNameDisplayer controls and
 * BaseContentControl content. Any change to MainValue, FallbackValue or ServiceInfo reruns one
 * handler, which prefers FallbackValue and uses MainValue when the fallback is null.
 */
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Primitive;
using Garvifen.BusinessObjects.Service;
using System.Windows;
using System.Windows.Controls;

namespace Dispatcher.Controls.AttachedProperties
{
	public static class FallbackValue
	{
		#region Fallback value

		public static readonly DependencyProperty FallbackValueProperty =
			DependencyProperty.RegisterAttached("FallbackValue", typeof(string), typeof(FallbackValue),
				new PropertyMetadata(default(string?), ValueChanged));

		public static void SetFallbackValue(DependencyObject element, string value)
		{
			element.SetValue(FallbackValueProperty, value);
		}

		public static string GetFallbackValue(DependencyObject element)
		{
			return (string)element.GetValue(FallbackValueProperty);
		}

		#endregion

		#region Main value

		public static readonly DependencyProperty MainValueProperty =
			DependencyProperty.RegisterAttached("MainValue", typeof(string), typeof(FallbackValue),
				new PropertyMetadata(default(string?), ValueChanged));

		public static void SetMainValue(DependencyObject element, string value)
		{
			element.SetValue(MainValueProperty, value);
		}

		public static string GetMainValue(DependencyObject element)
		{
			return (string)element.GetValue(MainValueProperty);
		}

		#endregion

		#region ServiceInfo

		/// <summary>
		/// ValueChanged never reads ServiceInfo; changing it only reapplies the two text values.
		/// </summary>
		public static readonly DependencyProperty ServiceInfoProperty =
			DependencyProperty.RegisterAttached("ServiceInfo", typeof(object), typeof(FallbackValue),
				new PropertyMetadata(default(ServiceInfo), ValueChanged));

		public static void SetServiceInfo(DependencyObject element, string value)
		{
			element.SetValue(ServiceInfoProperty, value);
		}

		public static string GetServiceInfo(DependencyObject element)
		{
			return (string)element.GetValue(MainValueProperty);
		}

		#endregion

		private static void ValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var mainValue = GetMainValue(sender);
			var value = GetFallbackValue(sender);

			// ServiceNameDisplayer is tested first, so it gets its own rule: only a non-null
			// FallbackValue is applied and MainValue is ignored.
			if (sender is ServiceNameDisplayer serviceNameDisplayer)
			{
				if (value == null)
				{
					return;
				}

				serviceNameDisplayer.Text = value;
			}

			else if (sender is TextBlock textBlock)
			{
				// For example, MainValue "A" with no fallback shows "A"; setting FallbackValue to
				// "B" shows "B".
				textBlock.Text = value ?? mainValue;
			}

			else if (sender is BaseContentControl baseContentControl)
			{
				// Only string content or a TextBlock as content is updated; any other content is
				// left as is.
				if (baseContentControl.Content is string)
				{
					baseContentControl.Content = value ?? mainValue;
				}
				else if (baseContentControl.Content is TextBlock textBlockContent)
				{
					textBlockContent.Text = value ?? mainValue;
				}
			}
		}
	}


}

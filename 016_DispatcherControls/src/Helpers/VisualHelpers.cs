using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace Dispatcher.Controls.Helpers
{
	/// <summary>
	/// Fills a TextBlock from the small markup that translations and messages carry:
	/// &lt;b&gt; bold, &lt;i&gt; italic, &lt;u&gt; underlined, &lt;n&gt; normal weight,
	/// &lt;br/&gt; a line break, &lt;Color value="Key"&gt; the brush of that resource key
	/// (or a colour name / #code), &lt;Center&gt; a centred paragraph, &lt;Span&gt; a group.
	/// Tag names are not case sensitive. Text that is not such markup is shown as it is.
	/// </summary>
	public static class VisualHelpers
	{
		/// <summary>
		/// Every element of type T below parent in the visual tree, depth first.
		/// </summary>
		public static System.Collections.Generic.IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
		{
			if (parent == null)
				yield break;

			for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				var child = VisualTreeHelper.GetChild(parent, i);
				if (child is T found)
					yield return found;

				foreach (var descendant in FindVisualChildren<T>(child))
					yield return descendant;
			}
		}

		/// <summary>
		/// The element named name inside root (its name scope first, then its visual tree), as T;
		/// null when there is none.
		/// </summary>
		public static T FindByName<T>(this string name, FrameworkElement root) where T : class
		{
			if (string.IsNullOrEmpty(name) || root == null)
				return null;

			return root.FindName(name) as T
				?? root.FindVisualChildren<FrameworkElement>().FirstOrDefault(e => e.Name == name) as T;
		}

		public static void SetFormattedText(this TextBlock textBlock, string formattedText)
		{
			textBlock.Inlines.Clear();
			if (string.IsNullOrEmpty(formattedText))
			{
				return;
			}

			XElement root;
			try
			{
				var xml = formattedText.Replace("<br>", "<br/>").Replace("<BR>", "<br/>");
				root = XElement.Parse("<root>" + xml + "</root>", LoadOptions.PreserveWhitespace);
			}
			catch (XmlException)
			{
				textBlock.Inlines.Add(new Run(formattedText));
				return;
			}

			foreach (var node in root.Nodes())
			{
				textBlock.Inlines.Add(ToInline(textBlock, node, node.NextNode != null));
			}
		}

		private static Inline ToInline(TextBlock textBlock, XNode node, bool hasNext)
		{
			if (node is XText text)
			{
				return new Run(text.Value);
			}

			var element = (XElement)node;
			var name = element.Name.LocalName.ToLowerInvariant();
			if (name == "br")
			{
				return new LineBreak();
			}

			Span span;
			switch (name)
			{
				case "b":
					span = new Bold();
					break;
				case "i":
					span = new Italic();
					break;
				case "u":
					span = new Underline();
					break;
				case "n":
					span = new Span { FontWeight = FontWeights.Normal };
					break;
				default:
					span = new Span();
					break;
			}

			if (name == "color")
			{
				var brush = GetBrush(textBlock, (string)element.Attributes().FirstOrDefault(a => a.Name.LocalName.ToLowerInvariant() == "value"));
				if (brush != null)
				{
					span.Foreground = brush;
				}
			}

			foreach (var child in element.Nodes())
			{
				span.Inlines.Add(ToInline(textBlock, child, child.NextNode != null));
			}

			if (name == "center")
			{
				textBlock.TextAlignment = TextAlignment.Center;
				if (hasNext)
				{
					span.Inlines.Add(new LineBreak());
				}
			}
			return span;
		}

		private static Brush GetBrush(FrameworkElement element, string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			if (element.TryFindResource(value) is Brush resourceBrush)
			{
				return resourceBrush;
			}
			if (element.TryFindResource(value + "Brush") is Brush namedBrush)
			{
				return namedBrush;
			}
			try
			{
				return (Brush)new BrushConverter().ConvertFromString(value);
			}
			catch (Exception e) when (e is FormatException || e is NotSupportedException)
			{
				return null;
			}
		}
	}
}

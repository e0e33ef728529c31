using System.Windows;

namespace Dispatcher.Browser
{
    /// <summary>
    /// Attached data of the hyperlinks in the terminal's texts (the user agreement): Metadata is the
    /// caption shown with the link's QR code.
    /// </summary>
    public static class HyperlinkAttached
    {
        public static class HyperlinkMetadata
        {
            public static readonly DependencyProperty MetadataProperty =
                DependencyProperty.RegisterAttached("Metadata", typeof(string), typeof(HyperlinkMetadata), new PropertyMetadata(default(string)));

            public static string GetMetadata(DependencyObject element)
            {
                return (string)element.GetValue(MetadataProperty);
            }

            public static void SetMetadata(DependencyObject element, string value)
            {
                element.SetValue(MetadataProperty, value);
            }
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;

namespace Dispatcher.Xaml.WebWindow.Helpers
{
    /// <summary>
    /// WebBrowser.Source is not a dependency property: this attached property lets a binding set it.
    /// </summary>
    public static class BindableSourcePropertyHelper
    {
        /// <summary>
        /// The default is null. The callback runs on every change of the value, including the first
        /// binding.
        /// </summary>
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(string), typeof(BindableSourcePropertyHelper),
                new UIPropertyMetadata(null, BindableSourcePropertyChanged));

        public static string GetBindableSource(DependencyObject obj)
        {
            return (string)obj.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(DependencyObject obj, string value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }

        private static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var browser = o as WebBrowser;
            var uri = e.NewValue as string;
            // A null or empty value, or an element that is not a WebBrowser, leaves the browser
            // alone. new Uri throws for a relative or malformed string, so bound values must be
            // absolute.
            if (browser != null && !string.IsNullOrEmpty(uri))
            {
                browser.Source = new Uri(uri);
            }
        }
    }
}

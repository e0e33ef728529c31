using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dispatcher.Controls.Inputs
{
    public class AutosizeTextBlock : TextBlock
    {
        static AutosizeTextBlock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AutosizeTextBlock), new FrameworkPropertyMetadata(typeof(AutosizeTextBlock)));
        }

        /// <summary>
        /// Shrinks the font before the base handler runs.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            ResizeToFontSize();
            base.OnRenderSizeChanged(sizeInfo);
        }

        private void ResizeToFontSize()
        {
            double width = this.ActualWidth;
            Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            var fontSize = FontSize;
            // Starts from the current FontSize and steps down by 1 until the text fits
            // ActualWidth or the size is no more than 1. Example: at size 20, text that first fits at 17 ends at 17. Because it
            // never starts larger, a later wider layout does not enlarge the font again.
            do
            {
                var formattedText = new FormattedText(Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, Foreground);
                if (formattedText.Width <= width || fontSize <= 1) break;
                
                fontSize--;
            } while (fontSize > 0);
            FontSize = fontSize;
        }
    }
}

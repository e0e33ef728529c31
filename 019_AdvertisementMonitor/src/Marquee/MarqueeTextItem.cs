/*
 * Wraps one marquee string as measured FormattedText and tracks its horizontal scroll Offset in
 * pixels. The owner advances Offset and draws the text at x = -Offset, and the flags report when
 * the text has reached the left edge or has scrolled fully out.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace AdvertisementMonitor.Marquee
{
    public class MarqueeTextItem
    {
        private readonly FormattedText formattedText;

        public MarqueeTextItem(string textValue, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, double fontSize, Brush foreground)
        {
            formattedText = new FormattedText(textValue, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(fontFamily, fontStyle, fontWeight, new FontStretch()), fontSize, foreground);
            // Starting at -1 means the first one-pixel step lands on 0, so InInitialPosition is
            // true for exactly that frame.
            Offset = -1;
        }

        public FormattedText Text
        {
            get { return formattedText; }
        }

        public int Offset { get; set; }

        public bool InInitialPosition
        {
            get { return Offset == 0; }
        }

        public bool Finished
        {
            // Width is floored to whole pixels, e.g. 250.7 becomes 250, so Finished turns true at
            // Offset 251.
            get { return Offset > Width; }
        }

        public int Height
        {
            get { return Convert.ToInt32(Math.Floor(formattedText.Height)); }
        }

        public int Width
        {
            get { return Convert.ToInt32(Math.Floor(formattedText.Width)); }
        }
    }
}

/*
 * Shows discount information: a translated description parsed as XAML inline markup, an optional
 * product image and, when an expiration moment is configured, a countdown refreshed once per
 * second. The timer starts only after the ExpirationDate parameter parses, and it is stopped when
 * the page unloads.
 */
using System;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Controls.Helpers;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.Discounts
{
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Threading;

    using Dispatcher.Controls;

    /// <summary>
    /// Interaction logic for DiscountInfo.xaml
    /// </summary>
    public partial class DiscountInfoClass
    {
        readonly DispatcherTimer timer = new DispatcherTimer();
        private DateTime? expirationDate;

        public DiscountInfoClass()
        {
            InitializeComponent();

            InitData();

            Unloaded += DiscountPageUnloaded;
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.LoadPage("Discounts/DiscountDesc", false, false, true);
        }

        private void DiscountPageUnloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
        }

        private void InitData()
        {
            var discountText = string.Empty;
            try
            {
                discountText = ModuleContext.LanguageContext.Translate(1410);
                // The translated text is wrapped in a Span carrying the WPF namespaces so that
                // inline elements inside it are parsed, and xml:space preserve keeps its spacing;
                // text that isn't well-formed XAML throws and falls back to plain text below.
                var discountSpan = (Span)XamlReader.Parse(string.Format(@"<Span xml:space=""preserve""
                                    xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" 
                                    xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">{0}</Span>", discountText));
                DiscountDescr.Inlines.Add(discountSpan);

                var expDateText = ServiceParametersProvider.GetValue<string>("ExpirationDate");
                DateTime expirationDateParsed;
                // An empty or unparsable value leaves expirationDate null, so no timer runs and
                // RemainsInfo isn't written.
                if (!string.IsNullOrEmpty(expDateText) && DateTime.TryParse(expDateText, out expirationDateParsed))
                {
                    expirationDate = expirationDateParsed;

                    timer.Tick += TimerTick;
                    timer.Interval = TimeSpan.FromSeconds(1);
                    timer.Start();

                    // Set at once so the countdown shows before the first tick a second later.
                    RemainsInfo.Text = ExpirationDateText;
                }

                var prodImageName = ServiceParametersProvider.GetValue<string>("ProductImage");
                if (!string.IsNullOrEmpty(prodImageName))
                {
                    // The Uri(string) constructor needs an absolute URI; a relative name throws
                    // and lands in the catch.
                    ProductImage.Source = ModuleContext.CachedImageRepository.GetBitmapImage(new Uri(prodImageName));
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                // Any exception in the block, including one from the date or image steps, replaces
                // the description with the plain translated text.
                DiscountDescr.Text = discountText;
            }
        }

        private void TimerTick(object sender, EventArgs e)
        {
            RemainsInfo.Text = ExpirationDateText;
        }

        private string ExpirationDateText
        {
            get
            {
                if (expirationDate == null)
                {
                    return string.Empty;
                }

                var now = DateTime.Now;

                // Example: 2 days, 3 hours, 4 minutes and 5 seconds remaining formats as "2", then
                // the translated days text, six spaces and "03:04:05".
                var diff = (DateTime) expirationDate - now;

                var expirationDaysText = ModuleContext.LanguageContext.Translate(1406);
                return
                    string.Format(
                        "{0}{1}      {2:00}:{3:00}:{4:00}",
                        diff.Days, 
                        expirationDaysText,
                        diff.Hours, 
                        diff.Minutes, 
                        diff.Seconds);
            }
        }
    }
}

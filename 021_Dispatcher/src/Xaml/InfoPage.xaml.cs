/*
 * Shows a user agreement stored as XAML in kiosk properties, with web addresses, e-mails and phone
 * numbers in its text turned into links that open a QR popup. The first page constructed parses
 * the agreement once into a static TextBlock through CacheUserAgreement and ProcessInlines. Every
 * later page puts that same element into InfoViewer, and WindowClosing detaches it again. A static
 * IsOpen flag makes a page constructed while another is open skip all setup. Next and Back page
 * the scroll viewer by a height rounded to whole font lines, remembering the last step so Back can
 * undo a short final step.
 */
using Dispatcher.Browser;
using Dispatcher.Commands;
using Dispatcher.Context;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Buttons;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Dispatcher.MessageBoxes;
using Interfaces.DB;
using Interfaces.DB.Enums;
using Interfaces.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml
{
    public partial class InfoPage : ICloseNotifiable
    {
        #region Атрибуты
        /// <summary>
        /// Height of the most recent Next step; Back subtracts it, so a shortened final page is
        /// undone exactly before full page steps resume.
        /// </summary>
        private double _lastAgreementOffset;
        /// <summary>
        /// Static, so the agreement is parsed at most once per process; it is cleared before
        /// parsing starts, so a failed parse is not retried by later pages.
        /// </summary>
        private static bool _needLoadAgreement = true;
        /// <summary>
        /// Shared parsed agreement, null when nothing is configured or parsing failed; one
        /// ContentControl can hold it at a time, which is why WindowClosing clears
        /// InfoViewer.Content.
        /// </summary>
        private static TextBlock userAgreement = null;
        public double _pageHight;
        #endregion

        #region Свойства

        /// <summary>
        /// Set by the constructor and cleared in WindowClosing; while it is true, a newly
        /// constructed page returns before InitializeComponent.
        /// </summary>
        public static bool IsOpen { get; set; }

        /// <summary>
        /// Команда открытия ссылки
        /// </summary>
        public static ICommand OpenLink { get; set; } = new RelayCommand(OpenLinkCommanExecute);
        #endregion        

        #region Конструкторы

        /// <summary>
        /// A URL ends at whitespace, a quote, a closing bracket or a comma, so trailing punctuation
        /// such as ')' stays outside the link.
        /// </summary>
        static readonly Regex UrlRegex = new Regex(@"(http|https)://[^\s""')>\],]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        static readonly Regex EmailRegex = new Regex(@"[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Accepts a digit prefix from the pattern's alternatives or a leading zero followed by a
        /// 2-3 digit area code (bracketed or not), or only a bracketed area code, then six or seven
        /// digits grouped 3-3 or 3-2-2 with optional spaces or dashes; "0 (44) 123-45-67" matches,
        /// and the lookarounds stop a match inside a longer digit run.
        /// </summary>
        static readonly Regex PhoneRegex = new Regex(@"(?<!\d)(?:(?:\+?(?:380|38)|0)[\s\-]*(?:\(\d{2,3}\)|\d{2,3})|\(\d{2,3}\))[\s\-]*(?:\d{3}[\s\-]*\d{3}|\d{3}[\s\-]*\d{2}[\s\-]*\d{2})(?!\d)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// One brush shared by every generated link.
        /// </summary>
        static SolidColorBrush LinkForeground = new SolidColorBrush(Color.FromRgb(0, 157, 209));

        public InfoPage()
        {
            // A page constructed while another is open skips all setup, including
            // InitializeComponent, so it shows no content.
            if (IsOpen)
                return; // Защита от повторного открытия

            IsOpen = true; // Помечаем страницу как открытую            
            if (_needLoadAgreement)
            {
                _needLoadAgreement = false;
                CacheUserAgreement();
            }

            InitializeComponent();
            // Must follow InitializeComponent because it needs the InfoViewer element from the
            // markup.
            ShowUserAgreement();
            _lastAgreementOffset = 0;
        }

        /// <summary>
        /// Zero means not yet computed. GetPageHeight reads the font of userAgreement, or of a
        /// default TextBlock when none is loaded.
        /// </summary>
        public double PageHight
        {
            get
            {
                if (_pageHight > 0)
                    return _pageHight;

                _pageHight = GetPageHeight(userAgreement ?? new TextBlock());
                return _pageHight;
            }
        }
        /// <summary>
        /// Парсит ссылки и подставляет ссылки на сторонние ресурсы.
        /// </summary>
        private static void ProcessInlines(InlineCollection inlines, List<Inline> newInlines, bool isHyperlink = false)
        {
            // Iterates a snapshot and writes results to newInlines instead of editing inlines,
            // because the caller clears and refills that same collection afterwards; Hyperlink and
            // Span children are handled by recursion.
            foreach (var inline in inlines.ToList())
            {
                if (inline is Run run)
                {
                    int lastIndex = 0;
                    // Inside an existing hyperlink no detection runs: lastIndex stays 0 and the
                    // tail step below copies the whole run as plain text.
                    if (!isHyperlink)
                    {
                        var urlMatches = UrlRegex.Matches(run.Text);
                        var emailMatches = EmailRegex.Matches(run.Text);
                        var phoneMatches = PhoneRegex.Matches(run.Text);

                        // Matches in text order; OrderBy is stable, so at equal positions a URL
                        // precedes an e-mail and an e-mail precedes a phone, and the overlap check
                        // below drops later matches such as an address lying inside a URL.
                        var allMatches = urlMatches.Cast<Match>()
                            .Concat(emailMatches.Cast<Match>())
                            .Concat(phoneMatches.Cast<Match>())
                            .OrderBy(m => m.Index);

                        foreach (var match in allMatches)
                        {
                            //Пробелы
                            int leadingSpaces = match.Value
                                        .TakeWhile(c => c == ' ')
                                        .Count();

                            int realIndex = match.Index + leadingSpaces;
                            int realLength = match.Length - leadingSpaces;
                            string cleanText = match.Value.Trim();
                            // Text between the previous match and this one becomes a plain run. A
                            // match starting before lastIndex overlaps a previous link and is skipped.
                            if (realIndex < lastIndex)
                                continue;
                            if (realIndex > lastIndex)
                                newInlines.Add(new Run(run.Text.Substring(lastIndex, realIndex - lastIndex)));

                            //Подставляем схему для ссылки
                            string linkType = match.Value.StartsWith("http")
                                ? ""
                                : EmailRegex.IsMatch(cleanText)
                                    ? "mailto:"
                                    : PhoneRegex.IsMatch(cleanText)
                                        ? "tel:"
                                        : "";

                            // Ищем первый пробел слева от match.Index
                            int reversedIndex = run.Text.LastIndexOfAny(new[] { ' ', '\t', '\r', '\n', '\u00A0', '\u202F' }, realIndex);

                            // Проверяем: символ пройден до match.Index и имеет пробел (или tab, или перевод строки)
                            var paymentcode = reversedIndex <= match.Index && reversedIndex >= 0
                                        ? run.Text.Substring(reversedIndex, match.Index - reversedIndex)
                                        : "";

                            var hyperlink = new Hyperlink
                            {
                                NavigateUri = new Uri(linkType + cleanText),
                                Foreground = LinkForeground,
                                Tag = paymentcode
                            };
                            // The command comes from OpenLink of the nearest InfoPage ancestor,
                            // and the parameter is the hyperlink itself, from which
                            // OpenLinkCommanExecute reads NavigateUri and Tag.
                            hyperlink.SetBinding(Hyperlink.CommandProperty, new Binding("OpenLink")
                            {
                                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(InfoPage), 1)
                            });
                            hyperlink.SetBinding(Hyperlink.CommandParameterProperty, new Binding
                            {
                                RelativeSource = new RelativeSource(RelativeSourceMode.Self)
                            });
                            hyperlink.Inlines.Add(cleanText);
                            newInlines.Add(hyperlink);

                            // Continues after this link; when no match remains, the tail step
                            // below copies the rest of the run.
                            lastIndex = realIndex + realLength;
                        }
                    }

                    // Also copies the whole run when nothing matched, or the text after the last
                    // link.
                    if (lastIndex < run.Text.Length)
                        newInlines.Add(new Run(run.Text.Substring(lastIndex)));
                }
                else if (inline is Hyperlink hl)
                {
                    // Rebuilt with the same concrete type so it can join the new collection; its
                    // attached metadata becomes the Tag passed to the popup, and its children are
                    // copied with detection off so no link is created inside it.
                    var newHl = (Hyperlink)Activator.CreateInstance(hl.GetType());
                    newHl.Tag = HyperlinkAttached.HyperlinkMetadata.GetMetadata(hl);
                    newHl.NavigateUri = hl.NavigateUri;
                    newHl.Foreground = LinkForeground;
                    newHl.SetBinding(Hyperlink.CommandProperty, new Binding("OpenLink")
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(InfoPage), 1)
                    });
                    newHl.SetBinding(Hyperlink.CommandParameterProperty, new Binding
                    {
                        RelativeSource = new RelativeSource(RelativeSourceMode.Self)
                    });

                    var innerList = new List<Inline>();
                    ProcessInlines(hl.Inlines, innerList, true);
                    foreach (var inner in innerList)
                        newHl.Inlines.Add(inner);

                    newInlines.Add(newHl);
                }
                else if (inline is Span span)
                {
                    // Keeps the concrete type, such as Bold, so formatting that comes from the
                    // type survives, and runs link detection on its children; only the type and
                    // the children are carried over.
                    var newSpan = (Span)Activator.CreateInstance(span.GetType());
                    var innerList = new List<Inline>();
                    ProcessInlines(span.Inlines, innerList);
                    foreach (var inner in innerList)
                        newSpan.Inlines.Add(inner);

                    newInlines.Add(newSpan);
                }
                else
                {
                    // Other inlines, such as line breaks, are moved unchanged; they leave the
                    // original collection when the caller clears it.
                    newInlines.Add(inline);
                }
            }
        }

        private static void CacheUserAgreement()
        {
            try
            {
                // The two kiosk properties are combined through GetValueOrDefault; a null or empty
                // result means no agreement is cached and the page stays empty.
                string fileHash = DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.UserAgreement);
                string xaml = fileHash?.GetValueOrDefault(DBContext.KioskData.GetKioskProperty(KioskPropertyKeys.PrefixUserAgreement));
                if (string.IsNullOrEmpty(xaml))
                    return;
                // The stored XAML must have a TextBlock as its root, otherwise the cast throws and
                // the catch below logs it, leaving userAgreement null.
                var textBlock = (TextBlock)XamlReader.Parse(xaml);
                textBlock.LineHeight = 32;
                textBlock.TextAlignment = TextAlignment.Justify;
                textBlock.TextWrapping = TextWrapping.WrapWithOverflow;
                textBlock.Foreground = Application.Current.Resources["Primary1"] as Brush;
                textBlock.IsHitTestVisible = true;
                textBlock.IsEnabled = true;
                var newInlines = new List<Inline>();
                ProcessInlines(textBlock.Inlines, newInlines);
                // Clearing first detaches the reused inlines from this collection so they can be
                // added back.
                textBlock.Inlines.Clear();
                foreach (var inline in newInlines)
                    textBlock.Inlines.Add(inline);


                // Assigned only after all processing succeeded, so any exception leaves the cache
                // null.
                userAgreement = textBlock;
            }
            catch (Exception ex)
            {
                BaseContentControl.Logger.Error("Ошибка загрузки соглашения", ex);
            }
        }

        #endregion

        #region Методы
        private void ShowUserAgreement()
        {
            try
            {
                if (userAgreement != null)
                {
                    // The style is looked up from this page's resources each time the shared
                    // element is shown.
                    userAgreement.Style = TryFindResource("TerminalOfferTextStyle") as System.Windows.Style;

                    if (InfoViewer != null)
                    {
                        if (InfoViewer?.Content == null)
                            InfoViewer.Content = null;
                    }

                    InfoViewer.Content = userAgreement;
                }
            }
            catch (Exception error)
            {
                BaseContentControl.Logger.Error(error.Message);
            }
        }

        public void WindowClosing()
        {
            // Detaches the shared TextBlock so the next InfoPage can host it, and clears IsOpen so
            // that page will load.
            if (InfoViewer != null)
                InfoViewer.Content = null;
            IsOpen = false;
        }

        public void WindowClosed()
        { }

        private void NextPageClick(object sender, RoutedEventArgs e)
        {
            // Each press restarts the message box timer with this page's Timeout.
            UIDispatcher.StartMessageBoxTimer(Timeout);
            // With PageHight 680 and ScrollableHeight 1000, from offset 680 the step is 320: the
            // view scrolls to 1000 and Next hides because 1000 > 990, and Back then returns to
            // 680.
            _lastAgreementOffset = CalcNextPageHeight();
            double scrollOffset = Scroll.VerticalOffset + _lastAgreementOffset;
            Scroll.ScrollToVerticalOffset(scrollOffset);
            // Visibility is computed from the requested offset rather than from VerticalOffset
            // read back; the 10-unit margin hides Next when the view is at the bottom or nearly
            // there.
            NextButton.Visibility = scrollOffset > (Scroll.ScrollableHeight - 10) ? Visibility.Hidden : Visibility.Visible;
            BackButton.Visibility = scrollOffset < PageHight ? Visibility.Hidden : Visibility.Visible;
        }

        private void BackPageClick(object sender, RoutedEventArgs e)
        {
            UIDispatcher.StartMessageBoxTimer(Timeout);
            // Subtracts the last Next step before resetting it to a full page, so after a
            // shortened step the first Back undoes exactly that step: 1000 - 320 = 680, then 680 -
            // 680 = 0 and Back hides.
            double scrollOffset = Scroll.VerticalOffset - _lastAgreementOffset;
            if (_lastAgreementOffset != PageHight)
                _lastAgreementOffset = PageHight;
            Scroll.ScrollToVerticalOffset(scrollOffset);
            NextButton.Visibility = scrollOffset > (Scroll.ScrollableHeight - 10) ? Visibility.Hidden : Visibility.Visible;
            BackButton.Visibility = scrollOffset < PageHight ? Visibility.Hidden : Visibility.Visible;
        }

        private static double GetPageHeight(TextBlock textBlock)
        {
            double fontHeight = GetFontHeight(textBlock);
            // Rounds the view height to a whole number of font lines: FontSize 16 with LineSpacing
            // 1.2 gives ceil(19.2) = 20, 672 / 20 = 33.6 rounds to 34, so a page is 680.
            double PageHeightByCurrentFont = (Math.Round(672.0 / fontHeight)) * fontHeight;//672 - это высота окна прокрутки
            return PageHeightByCurrentFont;
        }

        private static double GetFontHeight(TextBlock textBlock)
        {
            // Font size times the family's line spacing, rounded up to a whole unit.
            return Math.Ceiling(textBlock.FontSize * textBlock.FontFamily.LineSpacing);
        }

        private double CalcNextPageHeight()
        {
            // Shortens the step so it ends at the bottom of the scrollable range.
            if ((Scroll.VerticalOffset + PageHight) > Scroll.ScrollableHeight)
                return Scroll.ScrollableHeight - Scroll.VerticalOffset;

            return PageHight;
        }

        private static void OpenLinkCommanExecute(object sender)
        {
            // The parameter is the hyperlink bound as CommandParameter in ProcessInlines; anything
            // else is ignored.
            if (sender is Hyperlink hyperlink)
            {
                UIDispatcher.ShowMessageBoxForPopup(new ShowQRLink(hyperlink.NavigateUri, hyperlink.Tag?.ToString()), 60, true);
            }
        }
        #endregion
    }
}

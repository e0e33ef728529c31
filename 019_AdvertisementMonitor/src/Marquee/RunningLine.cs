/*
 * Scrolls the strings of TextSource from right to left, one after another, by repainting on a fast
 * render timer. Two MarqueeTextItem objects are kept in a queue: the leading one, and the next one
 * following 100 pixels behind it. Each render pass moves both items by one pixel. When the leading
 * text reaches the left edge, rendering pauses for WaitTimeout; once it has scrolled out, it is
 * dropped and the next string is appended, cycling through the list. Setting TextSource restarts
 * from its first string.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace AdvertisementMonitor.Marquee
{
    public class RunningLine : ContentControl, IDisposable
    {
        /// <summary>
        /// Pixels that both items move per render pass; with the 8 ms render interval this is up to
        /// about 125 pixels per second.
        /// </summary>
        private const int Offset = 1;
        private DispatcherTimer renderTimer = new DispatcherTimer(DispatcherPriority.Render) { IsEnabled = false };
        /// <summary>
        /// Pause length at the left edge; the WaitTimeout change callback replaces it.
        /// </summary>
        private readonly DispatcherTimer waitTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5), IsEnabled = false };

        /// <summary>
        /// Index into TextSource of the string last turned into an item; it starts at -1 so that
        /// the first Next call yields index 0.
        /// </summary>
        private int currentItemIndex = -1;
        /// <summary>
        /// Holds either nothing or exactly two items; OnRender draws only when there are two.
        /// </summary>
        private readonly List<MarqueeTextItem> currentQueue = new List<MarqueeTextItem>(2);

        public RunningLine()
        {
            ClipToBounds = true;
            waitTimer.Tick += WaitTimerTick;
            renderTimer.Tick += RenderTimerTick;
            renderTimer.Interval = TimeSpan.FromMilliseconds(8);
        }

        /// <summary>
        /// Resumes scrolling after the pause that PerformWait began.
        /// </summary>
        private void WaitTimerTick(object sender, EventArgs e)
        {
            renderTimer.Start();
        }

        public static readonly DependencyProperty TextSourceProperty = DependencyProperty.Register(
            "TextSource",
            typeof(List<string>),
            typeof(RunningLine),
            new PropertyMetadata(null, TextSourceChangedCallback));

        private static void TextSourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var marqueeLabel = d as RunningLine;
            if (marqueeLabel != null)
            {
                // Reset so that the refilled queue starts with the first string of the new list.
                marqueeLabel.currentItemIndex = -1;
                marqueeLabel.Run();
            }
        }

        public List<string> TextSource
        {
            get { return (List<string>)GetValue(TextSourceProperty); }
            set { SetValue(TextSourceProperty, value); }
        }

        public static readonly DependencyProperty WaitTimeoutProperty = DependencyProperty.Register(
            "WaitTimeout",
            typeof(TimeSpan),
            typeof(RunningLine),
            new PropertyMetadata(TimeSpan.FromSeconds(5), PropertyChangedCallback));

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var marqueeLabel = d as RunningLine;
            if (marqueeLabel != null)
            {
                if (e.NewValue != null)
                    marqueeLabel.waitTimer.Interval = (TimeSpan)e.NewValue;
            }
        }

        public TimeSpan WaitTimeout
        {
            get { return (TimeSpan)GetValue(WaitTimeoutProperty); }
            set { SetValue(WaitTimeoutProperty, value); }
        }

        private void SwitchToNextItem()
        {
            var item = Next;
            if (item == null)
            {
                return;
            }
            currentQueue.RemoveAt(0);
            currentQueue.Add(item);
        }

        private MarqueeTextItem MarqueeTextItemFromString(string value)
        {
            return new MarqueeTextItem(value, FontFamily, FontStyle, FontWeight, FontSize, Foreground);
        }

        private MarqueeTextItem Next
        {
            get
            {
                var items = TextSource;
                if (items == null || items.Count == 0)
                {
                    return null;
                }

                // Wraps around: with three strings and currentItemIndex 2, index becomes 0. With a
                // single string, every call yields a new item for that same string, so the string
                // follows itself.
                int index = currentItemIndex + 1;
                if (index >= items.Count)
                {
                    index = 0;
                }
                currentItemIndex = index;
                var itemValue = items[index];
                var item = MarqueeTextItemFromString(itemValue);
                return item;
            }
        }

        public void Run()
        {
            if (TextSource == null || TextSource.Count == 0)
            {
                return;
            }

            // Replaces any queued items, so scrolling restarts with the first item drawn at the
            // left edge, where it pauses first.
            currentQueue.Clear();
            currentQueue.Add(Next);
            currentQueue.Add(Next);
            if (renderTimer != null)
            {
                renderTimer.Start();
            }
        }

        /// <summary>
        /// Releases the render timer; after this, Run and PerformWait find it null and no longer
        /// start it on this instance.
        /// </summary>
        public void Stop()
        {
            waitTimer.Stop();
            if (renderTimer != null)
            {
                renderTimer.Stop();
                renderTimer.Tick -= RenderTimerTick;
                renderTimer = null;
            }
        }

        private void RenderTimerTick(object sender, EventArgs e)
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Scrolling state advances here rather than in the timer handler, so any render pass,
        /// including one caused by layout, moves the text by a pixel.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (currentQueue.Count != 2)
            {
                return;
            }

            var item1 = currentQueue[0];
            var item2 = currentQueue[1];
            // Places item2 100 pixels after item1's right edge. After both steps, item2 is drawn
            // at x = item1.Width - item1.Offset + 100; e.g. width 300 and offset 50 give x 350.
            item2.Offset = -(item1.Width - item1.Offset + 100);
            item1.Offset += Offset;
            item2.Offset += Offset;

            dc.DrawText(item1.Text, new Point(0 - item1.Offset, 0));
            dc.DrawText(item2.Text, new Point(0 - item2.Offset, 0));

            // A freshly queued item starts at -1, and an item promoted from second place arrives
            // from behind the gap; either way, the frame where the leader sits at x 0 pauses
            // rendering.
            if (item1.InInitialPosition)
            {
                PerformWait();
            }

            // Once item1 is fully off the left edge, item2 becomes the leader with its offset as
            // set above, which is -99 at that moment, so it scrolls 99 more pixels before its
            // pause.
            if (item1.Finished)
            {
                SwitchToNextItem();
            }
        }

        /// <summary>
        /// Pauses by swapping timers; it does nothing once Stop has released the render timer.
        /// </summary>
        private void PerformWait()
        {
            if (renderTimer == null)
            {
                return;
            }
            renderTimer.Stop();
            waitTimer.Start();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}

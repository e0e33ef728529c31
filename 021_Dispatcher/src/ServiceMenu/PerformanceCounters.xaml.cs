/*
 * Samples processor load, free system memory and this process's private memory once a second and
 * keeps the recent readings in three bounded collections for graph binding. The view model fills
 * each collection with twenty empty points at construction, then a DispatcherTimer appends one
 * timestamped value per counter on every tick. The timer starts in the constructor and runs until
 * Unload is called.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Dispatcher.Collections;
using Dispatcher.Helpers;

namespace Dispatcher.ServiceMenu
{
    /// <summary>
    /// Interaction logic for PerformanceCounters.xaml
    /// </summary>
    public partial class PerformanceCounters : UserControl
    {
        public PerformanceCounters()
        {
            InitializeComponent();
        }
    }

    class PerformanceCountersVM
    {
        /// <summary>
        /// DispatcherTimer ticks on the thread that created it, so the collections are changed on
        /// that thread.
        /// </summary>
        private readonly DispatcherTimer graphReloadTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private readonly LimitedCollection<CounterValueData> cpuUsage = new LimitedCollection<CounterValueData> { Limit = 20 };
        private readonly LimitedCollection<CounterValueData> memoryUsage = new LimitedCollection<CounterValueData> { Limit = 20 };
        private readonly LimitedCollection<CounterValueData> dispatcherMemoryUsage = new LimitedCollection<CounterValueData> { Limit = 20 };

        /// <summary>
        /// The first NextValue on this counter returns 0 because a rate needs two samples, so the
        /// first CPU point after the placeholders reads 0.
        /// </summary>
        private readonly PerformanceCounter cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
        private readonly PerformanceCounter ramCounter = new PerformanceCounter("Memory", "Available MBytes");

        /// <summary>
        /// Placeholders are added before the timer starts, so they always come first in each
        /// series.
        /// </summary>
        public PerformanceCountersVM()
        {
            GenerateEmptyGraph();
            graphReloadTimer.Tick += GraphReloadTimerTick;
            graphReloadTimer.Start();
        }

        /// <summary>
        /// Must be called when the view goes away; a running DispatcherTimer stays referenced by
        /// the dispatcher and keeps ticking.
        /// </summary>
        public void Unload()
        {
            graphReloadTimer.Stop();
            graphReloadTimer.Tick -= GraphReloadTimerTick;
        }

        void GenerateEmptyGraph()
        {
            // Twenty null entries match each collection's Limit of 20. CounterValueData is a
            // struct, so one array can fill all three collections; each gets copies.
            var empty = new[]
            {
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null),
                new CounterValueData(null)
            };

            cpuUsage.AddRange(empty);
            memoryUsage.AddRange(empty);
            dispatcherMemoryUsage.AddRange(empty);
        }

        void GraphReloadTimerTick(object sender, EventArgs e)
        {
            CPUUsage.Add(new CounterValueData(CurrentCPUUsage));
            MemoryUsage.Add(new CounterValueData(CurrentAvailableRAM));
            DispatcherMemoryUsage.Add(new CounterValueData(CurrentDispatcherMemory));
        }

        public LimitedCollection<CounterValueData> CPUUsage => cpuUsage;

        public LimitedCollection<CounterValueData> MemoryUsage => memoryUsage;

        public LimitedCollection<CounterValueData> DispatcherMemoryUsage => dispatcherMemoryUsage;

        public float CurrentCPUUsage => cpuCounter.NextValue();

        public float CurrentAvailableRAM => ramCounter.NextValue();

        /// <summary>
        /// Integer division truncates: 157,286,400 bytes gives 150 MB, and anything under 1 MB
        /// gives 0.
        /// </summary>
        public long CurrentDispatcherMemory => Process.GetCurrentProcess().PrivateMemorySize64 / 1024 / 1024;  // convert to MBytes
    }
    
    /// <summary>
    /// One graph point: a value and the local time it was created; a null Value marks a
    /// placeholder.
    /// </summary>
    struct CounterValueData
    {
        public DateTime Time { get; set; }
        public double? Value { get; set; }

        public CounterValueData(double? val)
        {
            Time = DateTime.Now;
            Value = val;
        }

        public override string ToString() => Value.ToString();
    }
}

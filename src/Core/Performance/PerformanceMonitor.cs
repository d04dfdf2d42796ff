namespace Miko2.Core.Performance
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Measures performance by project, for optimization and logging purposes.
    /// </summary>
    public class PerformanceMonitor
    {
        /// <summary>
        /// Singleton instance of this monitor.
        /// </summary>
        private static PerformanceMonitor instance = new PerformanceMonitor();

        /// <summary>
        /// Dictionary of entries to measure.
        /// </summary>
        private Dictionary<string, PerformanceMonitor.PerformanceEntry> performanceEntries;

        /// <summary>
        /// Instantiates an instance of the <see cref="PerformanceMonitor"/> class.
        /// </summary>
        private PerformanceMonitor()
        {
            // Entries are created on first use, keyed by name.
            this.performanceEntries = new Dictionary<string, PerformanceEntry>();
        }

        /// <summary>
        /// Starts measurement of a named profile.
        /// </summary>
        /// <param name="name">The name to measure against.</param>
        private void StartMeasurementInternal(string name)
        {
            // Calling End for a name never started throws KeyNotFoundException.
            if (!this.performanceEntries.ContainsKey(name))
            {
                this.performanceEntries.Add(name, new PerformanceEntry());
            }

            // Starting a running name again discards its current interval.
            this.performanceEntries[name].Start();
        }

        /// <summary>
        /// Ends measurement of a named profile.
        /// </summary>
        /// <param name="name">The name to measure against.</param>
        private void EndMeasurementInternal(string name)
        {
            this.performanceEntries[name].End();
        }

        /// <summary>
        /// Starts measurement of a named profile.
        /// </summary>
        /// <param name="name">The name of the measurement.</param>
        public static void StartMeasurement(string name)
        {
            instance.StartMeasurementInternal(name);
        }

        /// <summary>
        /// Ends measurement of a named profile.
        /// </summary>
        /// <param name="name">The name of the measurement.</param>
        public static void EndMeasurement(string name)
        {
            instance.EndMeasurementInternal(name);
        }

        /// <summary>
        /// Represents a single sampled measurement of performance.
        /// </summary>
        private class PerformanceEntry
        {
            /// <summary>
            /// Stopwatch object to count ticks.
            /// </summary>
            public Stopwatch stopwatch;

            /// <summary>
            /// Queue of entries to collect an average from.
            /// </summary>
            public Queue<double> entries;

            /// <summary>
            /// Average of all performance entries.
            /// </summary>
            public double average;

            /// <summary>
            /// Initializes a new instance of the <see cref="PerformanceEntry"/> class.
            /// </summary>
            public PerformanceEntry()
            {
                this.stopwatch = new Stopwatch();
                this.entries = new Queue<double>();
            }

            /// <summary>
            /// Starts the stopwatch.
            /// </summary>
            public void Start()
            {
                // Reset before Start makes each sample one interval, not a running total.
                this.stopwatch.Reset();
                this.stopwatch.Start();
            }

            /// <summary>
            /// Stops the stopwatch and adds an entry.
            /// </summary>
            public void End()
            {
                this.stopwatch.Stop();
                this.entries.Enqueue(this.stopwatch.Elapsed.TotalMilliseconds);

                // Keeps a rolling window of the latest 300 samples. The average is recomputed over
                // the whole window on every End.
                if (this.entries.Count > 300)
                {
                    this.entries.Dequeue();
                }

                this.average = this.entries.Average();
            }
        }
    }
}

using System;
using System.Globalization;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// The engine keeps its name tables, pools and curves in static fields, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Win32Demo.Tests
{
    /// <summary>
    /// Empties the program's registry key (test.runsettings gives the tests a registry of their own).
    /// </summary>
    public static class TestRegistry
    {
        public static void Clear()
        {
            Registry.CurrentUser.DeleteSubKeyTree("Software\\taltalin\\miko2demo", false);
        }
    }

    /// <summary>
    /// Runs the calling thread under a culture that writes decimals with a comma until disposed.
    /// </summary>
    public sealed class CommaCulture : IDisposable
    {
        private readonly CultureInfo previous = Thread.CurrentThread.CurrentCulture;

        public CommaCulture()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = previous;
        }
    }
}

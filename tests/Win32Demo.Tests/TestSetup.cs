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
}

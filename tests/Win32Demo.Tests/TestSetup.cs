using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The engine keeps its name tables, pools and curves in static fields, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Win32Demo.Tests
{
    /// <summary>
    /// Points Mono's registry at a fresh temporary folder before anything reads it, and empties
    /// the program's key.
    /// </summary>
    public static class TestRegistry
    {
        static TestRegistry()
        {
            var folder = Path.Combine(Path.GetTempPath(), "win32demo-registry-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", folder);
        }

        public static void Clear()
        {
            Registry.CurrentUser.DeleteSubKeyTree("Software\\taltalin\\miko2demo", false);
        }
    }
}

using System;
using System.IO;
using Xunit;

// One database file and one LogicControl for the whole run: the tests must not run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Points LocalApplicationData (where DataControl keeps its database) at a fresh temporary
    /// folder before the first DataControl is made. Call Init() at the start of every test class.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "seltaRenTests-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Directory.CreateDirectory(Root);
            // Mono reads XDG_DATA_HOME for LocalApplicationData.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
            Environment.SetEnvironmentVariable("LOCALAPPDATA", Root);
        }

        public static void Init()
        {
        }
    }
}

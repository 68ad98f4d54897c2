using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// One phone runs per process (Xamarin.Forms is process-wide), and the settings stand-in keeps one
// file: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melnoza.BrinoTra.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// Points the user's data folder (where the settings stand-in keeps its file) at a fresh
        /// temporary folder before any test runs, so tests never touch a real user's data.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            var dataHome = Path.Combine(Path.GetTempPath(), "melnoza-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        }
    }
}

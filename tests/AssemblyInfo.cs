using System.Globalization;
using System.Runtime.CompilerServices;
using Xunit;

// The engine stand-in is one process-wide world (objects, scenes, time): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    internal static class TestCulture
    {
        /// <summary>A first start takes the system's language; the tests read English texts, whatever the host's.</summary>
        [ModuleInitializer]
        internal static void English() => CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo("en-US");
    }
}

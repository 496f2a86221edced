using Xunit;

// The test classes share the registry, environment variables and ports; they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SupportTests
{
    internal static class TestFolder
    {
        /// <summary>The build output that holds the tests and the programs they start; the tests run in the runner's own domain, whose base is the runner's folder.</summary>
        internal static readonly string Path = System.IO.Path.GetDirectoryName(typeof(TestFolder).Assembly.Location);
    }
}

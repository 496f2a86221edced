using Xunit;

// The test classes share the registry, environment variables and ports; they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

using Xunit;

// The tests share the registry, the component container and the engine stand-in, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

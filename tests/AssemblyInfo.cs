using Xunit;

// The stand-in world is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

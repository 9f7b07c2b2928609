using Xunit;

// The add-in keeps its context in static fields, as the host process would; tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

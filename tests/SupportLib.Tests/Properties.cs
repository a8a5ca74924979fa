using Xunit;

// The user-area tests share one in-process server and the library's UserAreaFunctions.Instance.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

using Xunit;

// The fits share static metric objects and the image readers a static progress event, so test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

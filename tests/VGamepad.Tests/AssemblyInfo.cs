using Xunit;

[assembly: CollectionBehavior(MaxParallelThreads = 4)]

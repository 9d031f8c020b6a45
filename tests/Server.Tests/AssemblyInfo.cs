using Xunit;

// Manager is static: every test shares it, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

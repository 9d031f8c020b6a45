using Xunit;

// Manager is static: every test shares it, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Server.Tests.Collection_order", "Server.Tests")]

namespace Server.Tests
{
    internal static class Thread_pool
    {
        /// <summary>
        /// Tests block pool threads while they wait; the serial port's receive events need free ones.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Start() => System.Threading.ThreadPool.SetMinThreads(32, 32);
    }
}

namespace Server.Tests
{
    /// <summary>
    /// The RS robot's tests run first, before the RC robot stand-in takes the station over; the
    /// test fixtures' last, as their devices take the station's serial port over.
    /// </summary>
    public class Collection_order : Xunit.ITestCollectionOrderer
    {
        public System.Collections.Generic.IEnumerable<Xunit.Abstractions.ITestCollection> OrderTestCollections(System.Collections.Generic.IEnumerable<Xunit.Abstractions.ITestCollection> testCollections)
        {
            return System.Linq.Enumerable.OrderBy(testCollections, collection => collection.DisplayName.Contains("RS robot") ? 0 : collection.DisplayName.Contains("Test fixtures") ? 2 : 1);
        }
    }
}

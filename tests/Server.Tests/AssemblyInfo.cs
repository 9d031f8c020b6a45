using Xunit;

// Manager is static: every test shares it, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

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

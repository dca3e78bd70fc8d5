/*
 * Polls a condition every 100 ms until it holds, failing the test through an xUnit assertion once
 * the deadline passes; test parallelization is disabled assembly-wide.
 */
using System;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Norrelix.Log.Producer.Tests
{
    internal static class Poll
    {
        /// <summary>Waits until the condition holds, for at most the given seconds.</summary>
        public static void Until(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                // Reached only after a false check, so a condition already true passes even with
                // zero seconds.
                Assert.True(DateTime.UtcNow < end, "timed out waiting");
                Thread.Sleep(100);
            }
        }
    }
}

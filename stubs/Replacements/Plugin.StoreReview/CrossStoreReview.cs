// Stand-in for Plugin.StoreReview (replacement written for this project): prints the store page or review request instead of opening it.
using System;
using System.Threading.Tasks;
using Plugin.StoreReview.Abstractions;

namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        public static IStoreReview Current { get; } = new StoreReviewImplementation();
    }

    class StoreReviewImplementation : IStoreReview
    {
        public void OpenStoreReviewPage(string appId)
        {
            Console.Out.WriteLine("[store] market://details?id=" + appId);
        }

        public Task<bool> RequestReview(bool testMode)
        {
            Console.Out.WriteLine("[store] review requested");
            return Task.FromResult(true);
        }
    }
}

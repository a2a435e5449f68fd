// Stand-in for Plugin.StoreReview: the store's in-app review prompt, counted as it is asked for.
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.StoreReview
{
    public static class CrossStoreReview
    {
        public static bool IsSupported => true;
        public static StoreReviewImplementation Current { get; } = new StoreReviewImplementation();
    }

    public class StoreReviewImplementation
    {
        int _requests;

        /// <summary>How many times the review prompt was asked for.</summary>
        public int Requests => _requests;

        public Task RequestReview(bool testMode)
        {
            Interlocked.Increment(ref _requests);
            return Task.CompletedTask;
        }
    }
}

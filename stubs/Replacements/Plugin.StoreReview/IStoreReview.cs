// Stand-in for Plugin.StoreReview.Abstractions (replacement written for this project): the store review interface the app calls.
using System.Threading.Tasks;

namespace Plugin.StoreReview.Abstractions
{
    public interface IStoreReview
    {
        void OpenStoreReviewPage(string appId);

        Task<bool> RequestReview(bool testMode);
    }
}

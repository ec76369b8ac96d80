// Stand-in for the Plugin.StoreReview package (not served here): the review prompt is reported
// as a device action.
using System.Diagnostics;

namespace Plugin.StoreReview
{
    public interface IStoreReview
    {
        void RequestReview();
    }

    public static class CrossStoreReview
    {
        public static IStoreReview Current { get; } = new StoreReview();

        sealed class StoreReview : IStoreReview
        {
            public void RequestReview() => Trace.WriteLine("request review", "Device");
        }
    }
}

// Stand-in for the EasyMobile store review prompt: always allowed, and asking only logs.
using UnityEngine;

namespace EasyMobile
{
    public static class StoreReview
    {
        public static bool CanRequestRating()
        {
            return true;
        }

        public static void RequestRating()
        {
            Debug.Log("STORE REVIEW: rating requested");
        }
    }
}

using System;
using System.Linq;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;

namespace BrabeBex.Models.Store
{
    /// <summary>
    /// Basket hold of club/trip lines whose countdown is shown (HideClubTimer 0): when the earliest
    /// hold ends, and dropping lapsed lines (their server reservation is released too).
    /// </summary>
    public class ClubReservationClass
    {
        /// <summary>DateTime.MinValue when no held line is in the basket.</summary>
        public DateTime ShortestExpiryTime { get; set; } = DateTime.MinValue;

        public void GetNextExpiry()
        {
            var held = Global.cartListing.Where(p => p.IsItemOfTypeClubsAndTrips && p.HideClubTimer == 0).ToList();
            ShortestExpiryTime = held.Count > 0 ? held.Min(p => p.ExpiryDateTime) : DateTime.MinValue;
        }

        public void RemoveAllExpiredItemsFromBasket()
        {
            var expired = Global.cartListing.Where(p => p.IsItemOfTypeClubsAndTrips && p.HideClubTimer == 0 && p.ExpiryDateTime < DateTime.Now).ToList();
            foreach (var item in expired)
            {
                LogHelper.LogCartListWillRemoveItem(item, "ClubReservationClass - RemoveAllExpiredItemsFromBasket");
                Global.cartListing.Remove(item);
                if (item.BasketReservationID > 0)
                {
                    _ = new ClubsAndTripsDataAccess().RemoveClubReservation(item.BasketReservationID);
                }
            }
        }
    }
}

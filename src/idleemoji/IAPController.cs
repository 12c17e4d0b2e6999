/*
 * Handles purchase results: adds five free spins to the ball held in ballToWhichAddSpins and opens
 * its slots, turns ads off, or adds gems.
 */
using UnityEngine;

namespace idleemoji {
	public class IAPController : SingletonMono<IAPController> {

		[HideInInspector]
		public BallUpgradeable ballToWhichAddSpins;

		public void AddSpins() {
			ballToWhichAddSpins.AddFreeSpin(5);
			SlotsController.instance.OpenSlots(ballToWhichAddSpins, false);
		}

		public void RemoveAds() {
			AdNetworksManager.instance.DisableAds();
		}

		public void BuyCurrency(int count) {
			CurrencyController.instance.gems.Add(count);
		}
    }
}

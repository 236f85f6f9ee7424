/*
 * Plays a click sound and opens the boost shop popup when clicked.
 */
using UnityEngine;

public class BoostShopButton : MonoBehaviour {	
	public void onClick() {
		SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
		BoostShop.open();
	}
}

// Stand-in for the Android immersive-mode plugin (a device call): prints that the bar is hidden.
using UnityEngine;

public static class DisableSystemUI {
	public static void DisableNavUI() {
		Debug.Log("navigation bar hidden");
	}
}

// Stand-in for the ad network (not rebuilt): holds a rewarded video once asked to load one, plays it
// (watched to the end) and shows interstitials by printing them.
using System;
using UnityEngine;

public class Ads {
	bool loaded;
	Action<bool> videoFinished;

	static Ads network {
		get { return World.current.get<Ads>(); }
	}

	public static void init(Action<bool> onVideoFinished) {
		network.videoFinished = onVideoFinished;
	}

	public static void loadVideo() {
		network.loaded = true;
	}

	public static bool hasVideo() {
		return network.loaded;
	}

	public static bool showVideo() {
		Ads ads = network;
		if (!ads.loaded)
			return false;
		ads.loaded = false;
		World.print("video played to the end");
		World.current.post(() => ads.videoFinished(true));
		return true;
	}

	public static void showInterstitial() {
		World.print("interstitial ad shown");
	}
}

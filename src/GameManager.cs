/*
 * Stores the player's progress as PlayerPrefs keys: stars, best times and results, money, owned
 * choppers and settings. It picks level and chopper prefabs from the arrays the scene sets.
 * Purchases, restores, ads and game services go through Billing, Ads and GameServices with
 * callbacks, so their results arrive later through the delegates passed in. getGameManager finds
 * the object named GameManager, so the scene must give it that name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//Keeps the player's progress in PlayerPrefs, and talks to the store, the ad network and the game services
public class GameManager : MonoBehaviour {
	public GameObject[] levels; //chapter level prefabs
	public GameObject endlessLevel, multiplayerLevel;
	public GameObject[] choppers; //chopper 0 is owned from the start
	public int[] chopperPrices;
	public GameObject[] multiplayerChoppers; //for each chopper: the local player's prefab, then the opponent's
	public List<ProductToBuy> products; //product 0 removes the ads
	public string endlessLeaderboard = "endless";
	public string[] achievements; //game services ids, in AchievementId order
	public string shareUrl = "https://example.com/share?text=";
	public bool everyplayActive = true;
	public int currentLevelIndex;
	public int interstitialFactor = 2; //an interstitial on every second request
	/// <summary>
	/// Holds the enum's default until setGameMode or setEndless runs.
	/// </summary>
	protected GameType gameType;
	protected bool inApps;
	protected int interstitialRequests;

	public static GameManager getGameManager() {
		return GameObject.Find ("GameManager").GetComponent<GameManager> ();
	}

	void Awake() {
		// Restores the last level index, or 0 on a first run.
		currentLevelIndex = PlayerPrefs.GetInt ("currentLevel", 0);
	}

	public void setCurrentLevel(int index, LevelType type) {
		currentLevelIndex = index;
		PlayerPrefs.SetInt ("currentLevel", index);
	}

	public int getCurrentLevelIndex() {
		return currentLevelIndex;
	}

	public LevelType getCurrentLevelType() {
		return LevelType.NORMAL;
	}

	public void setGameMode(GameType type) {
		gameType = type;
	}

	public void setEndless() {
		gameType = GameType.ENDLESS;
	}

	public bool isChapter() {
		return gameType == GameType.CHAPTER;
	}

	public GameObject getCurrentLevelPrefab() {
		if (gameType == GameType.ENDLESS) {
			return endlessLevel;
		} else if (gameType == GameType.MULTIPLAYER) {
			return multiplayerLevel;
		}
		// Chapter play, and any type other than endless or multiplayer, uses the chapter array at
		// currentLevelIndex.
		return levels [currentLevelIndex];
	}

	//-1: never finished, 0: skipped
	public int getStarsForLevel(int index) {
		return PlayerPrefs.GetInt ("stars" + index, -1);
	}

	//the first level is open, and each one after a level finished or skipped
	public bool isLevelUnlocked(int index, LevelType type, out int stars) {
		stars = getStarsForLevel (index);
		// Level 2 opens once level 1 has any stored count, 0 for a skip included; the level's own
		// stars are passed out whatever the answer.
		return index == 0 || getStarsForLevel (index - 1) != -1;
	}

	//keeps a higher star count, and tells if it changed
	public bool setCurrentLevelCompleted(int stars) {
		// Only a higher count is stored: 3 over 2 returns true, 2 over 3 returns false, and 0 over
		// an unplayed level's -1 stores the skip.
		if (stars <= getStarsForLevel (currentLevelIndex)) {
			return false;
		}
		PlayerPrefs.SetInt ("stars" + currentLevelIndex, stars);
		return true;
	}

	public bool setNextChapter() {
		// On the last chapter the index stays and false is returned.
		if (currentLevelIndex >= levels.Length - 1) {
			return false;
		}
		setCurrentLevel (currentLevelIndex + 1, LevelType.NORMAL);
		return true;
	}

	public bool allFinishedWith3Stars() {
		// With no levels this returns true.
		for (int i = 0; i < levels.Length; i++) {
			if (getStarsForLevel (i) != 3) {
				return false;
			}
		}
		return true;
	}

	//-1: no time yet
	public float getBestTimeForKey(string key) {
		return PlayerPrefs.GetFloat ("time" + key, -1);
	}

	public void setBestTimeForKey(string key, float time) {
		PlayerPrefs.SetFloat ("time" + key, time);
	}

	public int getBestResult() {
		return PlayerPrefs.GetInt ("best", 0);
	}

	public void setBestResult(int points) {
		PlayerPrefs.SetInt ("best", points);
		GameServices.reportScore (endlessLeaderboard, points);
	}

	public int increaseMultiplayerWins() {
		int wins = PlayerPrefs.GetInt ("wins", 0) + 1;
		PlayerPrefs.SetInt ("wins", wins);
		return wins;
	}

	public int getCurrentMoney() {
		return PlayerPrefs.GetInt ("money", 0);
	}

	public void increaseMoney(int money) {
		// A negative amount spends money, e.g. 60 and -50 leave 10.
		PlayerPrefs.SetInt ("money", getCurrentMoney () + money);
	}

	public bool isChopperUnlocked(int index) {
		return index == 0 || PlayerPrefs.GetInt ("chopper" + index, 0) == 1;
	}

	public bool canBuyChopper(int index) {
		// The chopper must not be owned and the money must cover its price: 60 covers a price of
		// 50, 40 doesn't.
		return !isChopperUnlocked (index) && getCurrentMoney () >= chopperPrices [index];
	}

	public void handleBuyChopper(int index) {
		increaseMoney (-chopperPrices [index]);
		PlayerPrefs.SetInt ("chopper" + index, 1);
	}

	public bool ownsAllChoppers() {
		for (int i = 0; i < choppers.Length; i++) {
			if (!isChopperUnlocked (i)) {
				return false;
			}
		}
		return true;
	}

	public void setCurrentChopperIndex(int index) {
		PlayerPrefs.SetInt ("currentChopper", index);
	}

	public GameObject getCurrentChopperPrefab() {
		return choppers [PlayerPrefs.GetInt ("currentChopper", 0)];
	}

	public GameObject getMultiplayerChopperPrefab(int slot, int index) {
		// Entries go in pairs per chopper: index 1 with slot 0 reads entry 2, and with slot 1
		// entry 3.
		return multiplayerChoppers [index * 2 + slot];
	}

	public bool isPlayingMusic() {
		return PlayerPrefs.GetInt ("music", 1) == 1;
	}

	public bool isPlayingSound() {
		return PlayerPrefs.GetInt ("sound", 1) == 1;
	}

	public void setMusicAndSound(bool music, bool sound) {
		PlayerPrefs.SetInt ("music", music ? 1 : 0);
		PlayerPrefs.SetInt ("sound", sound ? 1 : 0);
	}

	public bool wasBoostTutorialShown() {
		return PlayerPrefs.GetInt ("boostTutorial", 0) == 1;
	}

	public void setBoostTutorialShown() {
		PlayerPrefs.SetInt ("boostTutorial", 1);
	}

	public bool notRated() {
		return PlayerPrefs.GetInt ("rated", 0) == 0;
	}

	public void setRated() {
		PlayerPrefs.SetInt ("rated", 1);
	}

	public bool adsActive {
		get { return PlayerPrefs.GetInt ("adsActive", 1) == 1; }
	}

	public void removeAds() {
		PlayerPrefs.SetInt ("adsActive", 0);
	}

	public void initInApps(OnActionDone ready) {
		// inApps follows every answer from Billing, but ready runs only on a connection.
		Billing.connect (delegate(bool connected) {
			inApps = connected;
			if (connected) {
				ready ();
			}
		});
	}

	public bool inAppsAvailable() {
		return inApps;
	}

	public List<ProductToBuy> getProducts() {
		return products;
	}

	//success gets the money the product buys
	public void purchaseProduct(int index, OnMoneyPurchased success, OnActionDone failure) {
		// The product is read before the purchase starts, so the callback reports that product's
		// value.
		ProductToBuy product = products [index];
		Billing.purchase (product.id, delegate(bool paid) {
			if (paid) {
				success (product.value);
			} else {
				failure ();
			}
		});
	}

	//only remove-ads is restored; bought money was spent
	public void restoreTransactions(OnActionDone done, OnMoneyPurchased restored, OnActionDone nothing, OnActionDone failure) {
		if (!inApps) {
			failure ();
			return;
		}
		Billing.restore (delegate(List<string> bought) {
			// Only value-0 products that Billing lists as bought count; with none found only
			// nothing runs, otherwise restored runs once per product and then done runs.
			List<ProductToBuy> found = products.FindAll (p => p.value == 0 && bought.Contains (p.id));
			if (found.Count == 0) {
				nothing ();
				return;
			}
			foreach (ProductToBuy product in found) {
				restored (product.value);
			}
			done ();
		});
	}

	//a watched video reports 1, one closed early 0; the next video is loaded at once
	public void initAds(OnMoneyPurchased onVideoCompleted) {
		Ads.init (delegate(bool watched) {
			// The result goes out as 1 or 0 through the money delegate, and then the next video is
			// loaded.
			onVideoCompleted (watched ? 1 : 0);
			cacheVideo ();
		});
		cacheVideo ();
	}

	public bool hasVideo() {
		return Ads.hasVideo ();
	}

	public void cacheVideo() {
		Ads.loadVideo ();
	}

	public int showVideo() {
		return Ads.showVideo () ? 1 : 0;
	}

	public void showInterstitialIfNeeded() {
		// Requests are counted only while ads are active; with the factor 2, the 2nd, 4th and
		// every later even request shows one.
		if (adsActive && ++interstitialRequests % interstitialFactor == 0) {
			Ads.showInterstitial ();
		}
	}

	public void authenticateLeaderboards() {
		GameServices.signIn (delegate(bool signedIn) {
			Debug.Log ("Leaderboards signed in: " + signedIn);
		});
	}

	public void unlockAchievement(AchievementId achievement) {
		// The enum value indexes achievements, so the array must follow the enum's order.
		GameServices.unlockAchievement (achievements [(int)achievement]);
	}

	public void showAchievements() {
		GameServices.showAchievements ();
	}

	public void showEndlessLeaderboard() {
		GameServices.showLeaderboard (endlessLeaderboard);
	}

	//each level has its own board, named by its key
	protected string currentLeaderboard() {
		// The board is the levelKey of whichever prefab the game type picks, so endless play uses
		// the endless prefab's key.
		return getCurrentLevelPrefab ().GetComponent<ChopperLevel> ().levelKey;
	}

	public void showCurrentLeaderboard() {
		GameServices.showLeaderboard (currentLeaderboard ());
	}

	public void sendCurrentTimeResult(float time) {
		GameServices.reportScore (currentLeaderboard (), time);
	}

	public void shareChaptersResult(int levelNumber) {
		share ("I reached level " + levelNumber + " of the chopper rescue!");
	}

	public void shareEndlessResult(int points) {
		share ("I rescued " + points + " people in the endless chopper rescue!");
	}

	protected void share(string text) {
		// The text is percent-encoded before it is appended, so spaces become %20.
		Application.OpenURL (shareUrl + Uri.EscapeDataString (text));
	}
}

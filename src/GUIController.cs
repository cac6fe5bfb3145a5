/*
 * Drives the game's screens from calls made by the engine. The main panels go through showPanel,
 * so one of them is current at a time, while the message, settings, shop and in-app panels are
 * brought in and dismissed on their own, over it. Timed effects (hiding the title, animating
 * stars, the black screen, delayed progress) run as coroutines, and counters decide whether a late
 * one still applies. The shop reads prices from GameManager and asks the engine about owning and
 * buying.
 */
using UnityEngine;
using System;
using System.Collections;

//Shows the game's screens: its panels, labels, buttons and signs are all set by the scene
//Its audio plays the music
public class GUIController : MonoBehaviour {
	public GameEngine engine;
	public UIPanel mainMenuPanel, levelsPanel, messagePanel, countingPanel, finishPanel, lostPanel, endlessResultPanel,
		multiplayerEndPanel, settingsPanel, shopPanel, inAppsPanel, multiplayerPanel, confirmPanel, selectModePanel;
	public TextMesh moneyLabel, bestResultLabel, timeLabel, pointsLabel, opponentPointsLabel, titleLabel, levelStarsLabel,
		hintLabel, countLabel, finishTimeLabel, finishBestLabel, finishStarsLabel, finishMoneyLabel, lostBestLabel,
		lostTitleLabel, endlessPointsLabel, endlessBestLabel, endlessMoneyLabel, multiplayerResultLabel, multiplayerTimeLabel,
		musicLabel, soundLabel, recordingLabel, inAppsProgressLabel, removeAdsLabel, connectionLabel, confirmLabel;
	public TextMesh[] productMoneyLabels = new TextMesh[3], productPriceLabels = new TextMesh[3], shopLabels = new TextMesh[3];
	public GameObject bottomButtons, getMoreCashButton, rateButton, invitationSign, everyplayButton, tutorial, boostTutorial,
		arrows, highlight, black, nextButton, skipVideoButton, inAppsButtons, removeAdsButton, inAppsProgress,
		multiplayerOptions, backFromMultiplayerButton;
	public float bottomMargin = 40; //bottom buttons stand this far above the screen's bottom
	/// <summary>
	/// savedPanel holds one panel for backupPrevPanel; saving again replaces it.
	/// </summary>
	protected UIPanel currentPanel, savedPanel;
	protected int starsToShow; //stars of the finish panel still being animated
	protected int messagesShown;

	/// <summary>
	/// Showing the current panel again does nothing; otherwise the old one is dismissed before the
	/// new one comes in.
	/// </summary>
	protected void showPanel(UIPanel panel) {
		if (currentPanel != panel) {
			hideCurrentPanel ();
			panel.BringIn ();
			currentPanel = panel;
		}
	}

	public void hideCurrentPanel() {
		if (currentPanel != null) {
			currentPanel.Dismiss ();
			currentPanel = null;
		}
	}

	public bool hasCurrentPanel() {
		return currentPanel != null;
	}

	public void saveCurrentPanel() {
		savedPanel = currentPanel;
	}

	//brings back the panel saved before
	public void backupPrevPanel() {
		if (savedPanel != null) {
			showPanel (savedPanel);
			// The saved panel is used once and then forgotten, so a second call does nothing.
			savedPanel = null;
		}
	}

	IEnumerator setActiveLater(GameObject target, bool active, float time) {
		yield return new WaitForSeconds (time);
		target.SetActive (active);
	}

	public void showMainMenu() {
		showPanel (mainMenuPanel);
	}

	public void showBottomButtons() {
		bottomButtons.SetActive (true);
	}

	public void showMainGetMoreCash(bool show) {
		getMoreCashButton.SetActive (show);
	}

	public void showRateMain(bool show) {
		rateButton.SetActive (show);
	}

	public void showNotificationSigns(bool show) {
		invitationSign.SetActive (show);
	}

	public void showEveryplayCommunity() {
		everyplayButton.SetActive (true);
	}

	public void showTotalMoney(int money, bool animate) {
		moneyLabel.text = "$" + money;
	}

	public void showLevelsSelectPanel(int best) {
		showPanel (levelsPanel);
		bestResultLabel.text = "BEST " + best;
	}

	public void showSelectMode() {
		showPanel (selectModePanel);
	}

	//which of the game's labels show: points, time, the opponent's points
	public void showResults(bool points, bool time, bool multiplayer) {
		pointsLabel.gameObject.SetActive (points);
		timeLabel.gameObject.SetActive (time);
		opponentPointsLabel.gameObject.SetActive (multiplayer);
	}

	public void hideResults() {
		showResults (false, false, false);
	}

	/// <summary>
	/// Joins the two parts with a colon, e.g. "12" and "05" show 12:05.
	/// </summary>
	public void setTimeLabel(string seconds, string hundredths) {
		timeLabel.text = seconds + ":" + hundredths;
	}

	public void setPointsLabel(string points) {
		pointsLabel.text = points;
	}

	public void setOpponentPoints(string points) {
		opponentPointsLabel.text = points;
	}

	//the title message hides itself after the given seconds
	public void showLevelTitle(string title, float seconds, int stars, string hint, bool showHint) {
		messagePanel.BringIn ();
		titleLabel.text = title;
		// One asterisk per star; a negative count, such as -1 for a level never finished, shows
		// none.
		levelStarsLabel.text = new string ('*', Math.Max (stars, 0));
		hintLabel.text = showHint ? hint : String.Empty;
		// Each title gets a new number, and only the timer holding the latest one hides the
		// message: with a 3 s title at 0 s and another at 1 s, the first timer at 3 s finds 2, not
		// 1, and leaves it; the second hides it at 4 s.
		StartCoroutine (hideMessageLater (++messagesShown, seconds));
	}

	IEnumerator hideMessageLater(int message, float time) {
		yield return new WaitForSeconds (time);
		if (message == messagesShown) {
			hideMessage ();
		}
	}

	public void hideMessage() {
		messagePanel.Dismiss ();
	}

	public void showCountingPanel(string count) {
		showPanel (countingPanel);
		countLabel.text = count;
	}

	public void showCount(string count) {
		countLabel.text = count;
	}

	public void showTutorial() {
		tutorial.SetActive (true);
		arrows.SetActive (true);
	}

	public void hideTutorial() {
		tutorial.SetActive (false);
	}

	public bool isTutorialShown() {
		// activeInHierarchy is checked, so the tutorial also counts as hidden while a parent is
		// inactive.
		return tutorial.activeInHierarchy;
	}

	public void showBoostTutorial() {
		boostTutorial.SetActive (true);
	}

	public void hideBoostTutorial() {
		boostTutorial.SetActive (false);
	}

	public bool isBoostTutorialShown() {
		return boostTutorial.activeInHierarchy;
	}

	public void hideArrows() {
		arrows.SetActive (false);
	}

	public void showHiglight(Vector3 position, Transform parent, bool show) {
		highlight.transform.position = position;
		// The highlight is placed before it is reparented, and Unity keeps its world position
		// under the new parent.
		highlight.transform.parent = parent;
		highlight.SetActive (show);
	}

	public void showLevelFinished(string time, string bestTime, int stars, int money, int moneyEarned) {
		showPanel (finishPanel);
		finishTimeLabel.text = "TIME " + time;
		finishBestLabel.text = "BEST " + bestTime;
		finishMoneyLabel.text = "$" + money + " +" + moneyEarned;
		finishStarsLabel.text = String.Empty;
		// starsToShow marks the running animation; clearing it, or showing a different count,
		// stops the old one at its next step.
		starsToShow = stars;
		StartCoroutine (animateStars (stars));
	}

	//one more star every 0.4 s, until showStarsImmediatelly
	IEnumerator animateStars(int stars) {
		// Three stars show one, two and three asterisks at 0.4, 0.8 and 1.2 seconds.
		for (int i = 1; i <= stars; i++) {
			yield return new WaitForSeconds (0.4f);
			if (starsToShow != stars) {
				yield break;
			}
			finishStarsLabel.text = new string ('*', i);
		}
		starsToShow = 0;
	}

	public void showStarsImmediatelly() {
		// Once the animation has ended, starsToShow is 0 and the label is left as it is.
		if (starsToShow > 0) {
			finishStarsLabel.text = new string ('*', starsToShow);
		}
		starsToShow = 0;
	}

	public void showLostPanel(string bestTime, bool nextAvailable, bool proposeVideo, string levelTitle) {
		showPanel (lostPanel);
		lostTitleLabel.text = levelTitle;
		lostBestLabel.text = "BEST " + bestTime;
		nextButton.SetActive (nextAvailable);
		skipVideoButton.SetActive (proposeVideo);
	}

	public void showEndlessResult(int points, int best, int money, int moneyEarned) {
		showPanel (endlessResultPanel);
		endlessPointsLabel.text = "POINTS " + points;
		endlessBestLabel.text = "BEST " + best;
		endlessMoneyLabel.text = "$" + money + " +" + moneyEarned;
	}

	public void showEndMultiplayer(bool opponentFinished, string time, string bestTime) {
		showPanel (multiplayerEndPanel);
		// The flag is read from the opponent's side: true shows OPPONENT WON.
		multiplayerResultLabel.text = opponentFinished ? "OPPONENT WON" : "YOU WON!";
		multiplayerTimeLabel.text = "TIME " + time + " BEST " + bestTime;
	}

	public void showAndHideBlack(float time) {
		black.SetActive (true);
		StartCoroutine (setActiveLater (black, false, time));
	}

	public void showSettings(bool music, bool sound, bool recording) {
		// The settings panel is brought in directly, so currentPanel stays as it was.
		settingsPanel.BringIn ();
		updateSettings (music, sound);
		updateRecordingSettings (recording);
	}

	public void updateSettings(bool music, bool sound) {
		musicLabel.text = "MUSIC " + (music ? "ON" : "OFF");
		soundLabel.text = "SOUND " + (sound ? "ON" : "OFF");
	}

	public void updateRecordingSettings(bool recording) {
		recordingLabel.text = "RECORDING " + (recording ? "ON" : "OFF");
	}

	public void hideSettings() {
		settingsPanel.Dismiss ();
	}

	public void showShop() {
		shopPanel.BringIn ();
		updateShop ();
	}

	protected void updateShop() {
		int[] prices = GameManager.getGameManager ().chopperPrices;
		for (int i = 0; i < shopLabels.Length; i++) {
			// Labels and prices pair by index, chopper i with shopLabels[i] and chopperPrices[i],
			// so chopperPrices needs at least three entries; an unowned chopper priced 50 shows
			// $50.
			shopLabels [i].text = engine.isChopperUnlocked (i) ? "OWNED" : "$" + prices [i];
		}
	}

	//the buy button of a chopper in the shop
	public void buyChopper(int index) {
		// When the check fails, only engine.playLocked runs; nothing is bought or redrawn.
		if (engine.canBuyChopper (index)) {
			engine.performBuyChopper (index);
			engine.playBought (shopLabels [index].transform.position);
			updateShop ();
		} else {
			engine.playLocked ();
		}
	}

	public void hideShop() {
		shopPanel.Dismiss ();
	}

	public void showInApps() {
		inAppsPanel.BringIn ();
	}

	public void hideInApps() {
		inAppsPanel.Dismiss ();
	}

	public void showInAppsButtons(bool show, bool removeAds) {
		inAppsButtons.SetActive (show);
		// The remove-ads button shows only when the buttons are shown and removeAds is true.
		removeAdsButton.SetActive (show && removeAds);
	}

	public void showProductPrices(string[] prices, string[] labels) {
		// Stops at the shorter of prices and the three money labels; prices go to
		// productMoneyLabels and labels to productPriceLabels, so labels needs as many entries as
		// are used.
		for (int i = 0; i < prices.Length && i < productMoneyLabels.Length; i++) {
			productMoneyLabels [i].text = prices [i];
			productPriceLabels [i].text = labels [i];
		}
	}

	public void showInAppsProgress(bool show, string text) {
		inAppsProgress.SetActive (show);
		inAppsProgressLabel.text = text;
	}

	public void scheduledShowProgress(bool show, string text, float delay) {
		// The progress change is applied after delay seconds, whatever was shown in between.
		StartCoroutine (showProgressLater (show, text, delay));
	}

	IEnumerator showProgressLater(bool show, string text, float delay) {
		yield return new WaitForSeconds (delay);
		showInAppsProgress (show, text);
	}

	public void hideRemoveAds(string message, bool showButton) {
		removeAdsButton.SetActive (showButton);
		removeAdsLabel.text = message;
	}

	public void showConnectingMultiplayerPanel(bool connecting) {
		showPanel (multiplayerPanel);
		// While connecting, the options are hidden; once connected, they show.
		multiplayerOptions.SetActive (!connecting);
		connectionLabel.text = connecting ? "CONNECTING..." : "CONNECTED";
	}

	public void showMultiplayerConnected() {
		multiplayerOptions.SetActive (true);
		connectionLabel.text = "CONNECTED";
	}

	public void showMultiplayerConnectionProblem() {
		showPanel (multiplayerPanel);
		multiplayerOptions.SetActive (false);
		connectionLabel.text = "CONNECTION PROBLEM";
	}

	public void showWaitingForConnection() {
		multiplayerOptions.SetActive (false);
		connectionLabel.text = "LOOKING FOR OPPONENT...";
	}

	public void setConnectionMessage(string message) {
		connectionLabel.text = message;
	}

	public void showBackFromMultiplayer() {
		backFromMultiplayerButton.SetActive (true);
	}

	public void hideBackFromMultiplayer() {
		backFromMultiplayerButton.SetActive (false);
	}

	public void showMultiplayerInteruptionPanel(string opponentName) {
		showPanel (confirmPanel);
		confirmLabel.text = "PLAY WITH " + opponentName + "?";
	}

	public void showWaitingForOpponentConfirmation() {
		confirmLabel.text = "WAITING FOR OPPONENT...";
	}

	public void showOpponentRefused() {
		showPanel (confirmPanel);
		confirmLabel.text = "OPPONENT REFUSED";
	}

	//the bottom buttons keep to the screen's bottom
	public void updateScreenPlacements() {
		// Centres the buttons across the screen's pixel width, e.g. 720 wide with the default
		// margin gives 360, 40.
		bottomButtons.transform.position = new Vector3 (Screen.width / 2f, bottomMargin, 0);
		Debug.Log ("Bottom buttons placed at " + Screen.width / 2f + ", " + bottomMargin);
	}
}

/*
 * Runs the game flow of a Unity scene: main menu, level map, chapter, endless and two-player
 * levels, results, purchases, rewarded videos, gameplay recording and multiplayer matchmaking. One
 * state field, currentState, decides what Update does each frame, and buttons and callbacks change
 * it, often through coroutines that wait for the 0.5 s fade before swapping panels or levels.
 * Stored data such as money, stars, best times and settings goes through GameManager, and screens
 * are driven through GUIController. The running level and its choppers are built by
 * initCurrentLevel and removed by destroyLevel. Multiplayer combines two confirmation flags,
 * throttled position messages and incoming opponent updates that become points and movement.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Detectors;

//Main class for running the logic of the game
//It gets the input from some input handler and handles it with the Chopper
//It also handles the multiplayer matchmaking and deals with inbox invitations
public class GameEngine : MonoBehaviour, MPUpdateListener {
	public static int OBSTACLE_LAYER = 8;
	public static int UI_LAYER = 5;
	public static int WATER_LAYER = 12;
	/// <summary>
	/// Minimum seconds between the periodic position messages in handleSendingUpdates. At 0.08 s no
	/// more than about 12 go out per second, apart from the immediate ones sent on state changes,
	/// victim collection and finish.
	/// </summary>
	public static float multiplayerPositionTimeout = 0.08f;
	public static string rateUrl = "https://play.google.com/store/apps/details?id=com.example.chopper";

	/// <summary>
	/// handleInput ORs the results of these sources per playerId, 0 for currentChopper and 1 for
	/// opponentChopper, and shouldStartGame starts a waiting level when any one of them reports a
	/// press.
	/// </summary>
	public InputHandler[] inputHandlers;
	protected ChopperLevel currentLevel;
	private GameManager gameManager;
	protected GameState currentState;
	/// <summary>
	/// Holds the state to return to after the multiplayer question or the shop.
	/// showMultiplayerInterruptQuestion and showShop set it, and refuseMultiplayer,
	/// backFromConfirmToGame and backFromShopToMain restore it.
	/// </summary>
	protected GameState prevState;
	public GUIController guiController;
	public Chopper currentChopper;
	protected Chopper opponentChopper;
	/// <summary>
	/// Set from the matchmaking result or an incoming invitation, and passed to setPlayerOnLeft
	/// when a two-player level is built.
	/// </summary>
	protected bool hostingGame = true;
	/// <summary>
	/// Direction pressed first, per chopper: index 0 for currentChopper, 1 for opponentChopper.
	/// When both directions are held, this decides which way the chopper flies.
	/// </summary>
	protected Direction[] firstPressed = new Direction[]{Direction.NONE, Direction.NONE};
	protected bool playingMultiplayer;
	/// <summary>
	/// playingMultiplayer is true for any two-player level; online is set only for
	/// OnlineTwoPlayerMultiplayer levels, and only then are position messages sent.
	/// </summary>
	protected bool online;

	/// <summary>
	/// Kept in the anti-cheat library's obscured float. It grows by Time.deltaTime only in the
	/// PLAYING branch of Update and is reset by initCurrentLevel.
	/// </summary>
	protected ObscuredFloat timePlay; //measures how long the current level is played
	public AudioClip pointClip, collectedAllClip;

	public CameraFollow cameraFollow;
	public CameraMoving cameraMoving;

	public AudioClip victoryClip, lostClip;

	protected int opponentPoints;
	protected int counter; //used for counting before start
	protected float lastCountTime; //used for counting before start
	protected float confirmationTimeout = 30; //time for opponent to agree to start a game
	protected bool opponentFinished;
	protected bool meConfirmed, opponentConfirmed;//used to check if the start confirmation dialog is confirmed already
	protected bool tokenSent; //for syncing with google if too many operations are queued
	/// <summary>
	/// Added on top of the finish reward whenever a finish beats the stored best time.
	/// </summary>
	protected int newRecordMoneyPremium = 6;
	/// <summary>
	/// -1 means no opponent collection has been seen yet. UpdateReceived counts a point each time
	/// the index it receives differs from this value.
	/// </summary>
	protected int lastCollectedByOpponentMountainIndex = -1;
	protected string opponentName = String.Empty;
	public AudioClip[] countingClips; //3-2-1-Go clips
	public GeneralMultiplayerController multiplayerController;
	protected float lastSentMessageTime;
	protected float nextLevelFinishMoneyFactor = 0.2f; //money for stars finish = factor * money for stars rated (this is factor)
	protected bool waitingForConfirmation;
	protected float waitingForConfirmationStart;
	/// <summary>
	/// When true, the next LeftRoomConfirmed destroys the level but does not switch to the main
	/// menu, and then resets it to false.
	/// </summary>
	protected bool dontGoToMainMenu;
	protected bool waiting;
	public Transform mainMenuChopper;
	protected GameObject menuChopper;
	public GameObject tapToPlay;
	protected float lastSwitchTime = 0; //for blinking tap to play

	protected static GameEngine instance;
	public LevelsToSelect levelsSelectHandler;
	protected bool music, sound; //current options
	public AudioClip mainMusic;
	protected int currentLosts; //current how many losts for the current level
	/// <summary>
	/// Once currentLosts exceeds this value, the lost panel offers a skip video. watchToSkip raises
	/// it by one each time a skip video is shown, so every later offer needs one more loss.
	/// </summary>
	protected int lostsToVideo = 5; //how many losts before proposing a video
	protected VideoState videoState;
	protected bool animateChopper;
	public AudioClip lockedClip, selectedClip, boughtClip;

	public GameObject coinsPrefab;
	protected bool everyplayActive;
	protected int mainMenuShown;

	protected float adDelayVal = 0.6f; //time before showing the ad after chopper is dead

	protected Vector3 moveVector = new Vector3(1, 1, 0);

	protected float moveSpeed = 3;
	/// <summary>
	/// Despite its float type it works as a counter. scheduledInitAgain shows the tutorial on
	/// replays of chapter level 0 while it is above zero and lowers it each time, so two replays
	/// get the tutorial.
	/// </summary>
	protected float tutorialShownTime = 2f; //the max number of times to show the tutorial
	public EveryplayAnimatedThumbnail[] everyplayThumbnails;
	private int boostCounter;
	public EveryplayThumbnailPool thumbnailPool;
	protected bool shouldStopRecording;
	protected int needShow; //number of times to show the ad before next time
	public UIPanel adPanel; //ad to show
	/// <summary>
	/// showMainMenu offers the free-cash video on every third display of the menu, when a video is
	/// ready.
	/// </summary>
	protected int freeCashOfferFactor = 3; //show free cash offer on every ., main menu
	protected string adKey = "showAdfduidfiut"; //the key to store what to show
	protected string adUrl = "https://play.google.com/store/apps/details?id=com.example.soccerhit";
	public ObscuredString iosMultiplayerLeaderboard = String.Empty, androidMultiplayerLeaderboard = String.Empty;
	protected int thumbnailWidth = 200;
	/// <summary>
	/// Set by ThumbnailReadyAtFilePathDelegate and cleared each time startRecording begins a new
	/// recording.
	/// </summary>
	private string thumbnailPath = String.Empty;

	private void Awake() {
		// Registers the component returned by getInstance before any Start runs.
		instance = this;
		// Example: a new install reads the default 3, so the panel comes in. Each skipAd stores
		// one less (2, then 1, then 0), and once Awake reads 0 the bottom buttons show instead.
		// Pressing install in showSoccer stores 0 at once.
		needShow = PlayerPrefs.GetInt (adKey, 3);
		if (needShow > 0) {
			Debug.Log ("SHOWING AD " + Time.time);
			adPanel.BringIn ();
		} else {
			guiController.showBottomButtons ();
		}
	}

	//handler for the install button on main menu ad
	public void showSoccer() {
		// Opens the advertised store page, closes the panel and stores 0, so later Awake calls
		// show the bottom buttons instead of the panel.
		Application.OpenURL (adUrl);
		adPanel.Dismiss ();
		guiController.showBottomButtons ();
		needShow = 0;
		PlayerPrefs.SetInt(adKey, needShow);
	}

	//handles the skip event for the ad
	public void skipAd() {
		needShow--;
		// Clamped at 0 so that further skips cannot push the stored counter below zero.
		if (needShow < 0)
			needShow = 0;
		PlayerPrefs.SetInt(adKey, needShow);
		adPanel.Dismiss ();
		guiController.showBottomButtons ();
	}
		
	//creates buttons for each level
	protected void initLevelsToSelect() {
		// Adds one NORMAL button per entry of gameManager.levels. isLevelUnlocked also returns,
		// through its out parameter, the stars shown on the button.
		for (int i = 0; i < gameManager.levels.Length; i++) {
			int stars;
			bool unlocked = gameManager.isLevelUnlocked(i, LevelType.NORMAL, out stars);
			levelsSelectHandler.addButton(this, i, LevelType.NORMAL, unlocked, stars);
		}
		// Both completion calls come after the loop: the normal set first, then the end of
		// initiation.
		levelsSelectHandler.handleNormalInited ();
		levelsSelectHandler.handleInitiationEnd ();
	}

	protected void playMusic(AudioClip clp) {
		// The clip is swapped on every call, but playback starts only if music is enabled and the
		// source is idle. With music off, the new clip waits until switchMusicOn or hideSettings
		// plays it.
		guiController.audio.clip = clp;
		if (gameManager.isPlayingMusic () && !guiController.audio.isPlaying)
			guiController.audio.Play ();
	}

	//called when the user ends some level 
	protected void updateLevelButtonStars(int index, LevelType type, bool unlocked, int stars) {
		levelsSelectHandler.updateStarsForButton(index, type, unlocked, stars);
	}

	protected void showLevelsPanel(int levelToShow, int destLevel) {
		// The state switches to SELECT_CHAPTER at once, so Update starts moving the menu chopper
		// and reading Space and Escape. The chopper itself reaches setChopper only 0.5 s later,
		// with both level indices passed through.
		StartCoroutine (scheduledShowChopper (0.5f, levelToShow, destLevel));
		guiController.showLevelsSelectPanel (gameManager.getBestResult());
		currentState = GameState.SELECT_CHAPTER;
	}

	IEnumerator scheduledShowChopper(float time, int levelToShow, int destLevel) {
		yield return new WaitForSeconds (time);
		// Stops animatingChopper from moving it, detaches it from the menu parent and resets its
		// scale before the map handler takes it over.
		animateChopper = false;
		menuChopper.transform.parent = null;
		menuChopper.transform.localScale = new Vector3 (1, 1, 1);
		levelsSelectHandler.setChopper (menuChopper, levelToShow, destLevel);
		// When the two indices differ, collectedAllClip plays 1.5 s later, which is 2 s after
		// showLevelsPanel.
		if (levelToShow != destLevel)
			StartCoroutine (scheduledPlayClip (1.5f, collectedAllClip));
	}

	/// <summary>
	/// There are two scheduledPlayClip overloads, told apart by argument order: (float, AudioClip)
	/// here and (AudioClip, float), which playDie uses.
	/// </summary>
	IEnumerator scheduledPlayClip(float time, AudioClip clip) {
		yield return new WaitForSeconds (time);
		playClip (clip);
	}

	//shows the selected chopper on the select levels panel
	protected void revealMenuChopper() {
		showSelectedChopper ();
	}

	//start the every play recording
	protected void startRecording() {
		// Any running recording is stopped first, so each level gets its own. Clearing
		// thumbnailPath and shouldStopRecording drops state left from the previous recording.
		if (everyplayEnabled ()) {
			Debug.Log ("Starting everyplay record!");
			if (Everyplay.IsRecording()) {
				Everyplay.StopRecording();
			}
			this.thumbnailPath = string.Empty;
			Everyplay.StartRecording();
			shouldStopRecording = false;
		}
	}

	protected void setThumbnailsActive(bool flag) {
		foreach (EveryplayAnimatedThumbnail everyplayThumbnail in everyplayThumbnails) {
			// Writes enabled only on thumbnails whose value differs from flag.
			if (everyplayThumbnail.enabled != flag)
				everyplayThumbnail.enabled = flag;
		}
	}

	protected void showThumbnails() {
		if (everyplayEnabled ()) {
			setThumbnailsActive (true);
		}
	}

	protected void stopRecording() {
		if (everyplayEnabled ()) {
			Debug.Log ("Stoping everyplay record!");
			if (Everyplay.IsRecording ()) {
				Everyplay.StopRecording ();
			}
		}
	}
		
	//called from native code, to handle stopping of recording
	public void RecordingStoppedDelegate (){
		Debug.Log ("Recording ended");
	}

	//when the recorded video thumbnail is prepared, should show it on screen 
	//for the first time - set the image up
	public void ThumbnailReadyAtFilePathDelegate(string filePath) {
		Debug.Log ("Thumbnail loaded at path: " + filePath);
		thumbnailPath = filePath;
	}

	public void ThumbnailSuccess(Texture2D texture) {
		Debug.Log ("Thumbnail loaded!");
	}

	public void ThumbnailError(string error) {
		Debug.Log ("Thumbnail loading failed: " + error);
	}

	//share the video 
	public void shareLastRecording() {
		Debug.Log ("sharing last recording");
		if (everyplayEnabled ()) {
			// A stop still pending from handleEveryplayEnded is done now, before the sharing
			// dialog opens. The later scheduledStopRecording then finds the flag cleared and does
			// nothing.
			if (shouldStopRecording) {
				shouldStopRecording = false;
				stopRecording ();
			}
			Everyplay.ShowSharingModal ();
		} else if (currentLevel.isEndless ()) {
			shareEndlessResult ();
		} else {
			shareChaptersResult ();
		}
	}

	public void backFromLevelSelect() {
		hideMap ();
		backToMainMenu ();
	}

	protected void hideMap() {
		// The menu chopper was handed to the map in scheduledShowChopper, so showSelectedChopper
		// builds a new one 0.5 s after the map is hidden.
		levelsSelectHandler.setVisible (false);
		StartCoroutine (scheduledRecreateChopper (0.5f));
	}

	IEnumerator scheduledRecreateChopper(float time) {
		yield return new WaitForSeconds (time);
		showSelectedChopper ();
	}

	IEnumerator scheduledBackToMain(float time) {
		yield return new WaitForSeconds (time);
		backToMainMenu ();
	}

	protected void unlockAchievement(AchievementId achievement) {
		gameManager.unlockAchievement (achievement);
	}

	public static GameEngine getInstance() {
		// Returns the component registered in Awake; it is null until an Awake has run.
		return instance;
	}

	public bool shouldAnimate() {
		// True only while a level waits for its first press or is being played. COUNTING, PAUSED
		// and the result states give false.
		return currentState == GameState.WAITING_FOR_START || currentState == GameState.PLAYING;
	}

	//play countdown sounds
	protected void playCountClip(int index) {
		// Uses this object's own AudioSource rather than the music source and, unlike playClip,
		// ignores the sound setting. Index 0 is the GO clip and 1 to 3 are the numbers, as
		// handleCounting uses them.
		audio.clip = countingClips[index];
		audio.Play();
	}

	public void playLocked() {
		playClip (lockedClip);
	}

	public void playBought(Vector3 pos) {
		playClip (boughtClip);
	}

	public void playSelected() {
		playClip (selectedClip);
	}

	//gets executed when the user presses some level
	public void onLevelPressed(int buttonId, LevelType type) {
		playSelected ();
		hideAndroidBottomBar ();
		levelsSelectHandler.animateTo (buttonId);
		// The level is stored in GameManager right away, but startChapter runs only after the same
		// 0.5 s given to showAndHideBlack.
		gameManager.setCurrentLevel(buttonId, type);
		guiController.showAndHideBlack(0.5f);
		StartCoroutine (scheduledStartChapter (0.5f));
	}

	IEnumerator scheduledStartChapter(float t) {
		yield return new WaitForSeconds (t);
		startChapter ();
	}

	public void playAgain() {
		// Replays the current level. After the 0.5 s fade, scheduledInitAgain rebuilds it through
		// initCurrentLevel.
		guiController.showStarsImmediatelly ();
		stopClip();
		guiController.showAndHideBlack(0.5f);
		StartCoroutine (scheduledInitAgain (0.5f));
	}

	IEnumerator scheduledInitAgain(float time) {
		yield return new WaitForSeconds (time);
		guiController.hideCurrentPanel();
		initCurrentLevel();
		// The results display is shown again after the rebuild. The tutorial appears on replays of
		// chapter level 0 only while tutorialShownTime is above zero.
		guiController.showResults (currentLevel.hasPointResult(), currentLevel.hasTimeResult(), playingMultiplayer);
		if (gameManager.getCurrentLevelIndex () == 0 && gameManager.isChapter () && tutorialShownTime > 0) {
			tutorialShownTime--;
			guiController.showTutorial ();
		}
	}

	protected void startChapter() {
		Debug.Log ("Starting chapter!");
		// Enters chapter mode and builds the current level. Level 0 always gets the movement
		// tutorial. A later level gets the boost tutorial once, if the chopper can boost and
		// GameManager has not recorded it as shown, with boostCounter reset so that handleInput
		// hides it after three presses.
		gameManager.setGameMode(GameType.CHAPTER);
		guiController.hideCurrentPanel();
		initCurrentLevel();
		if (gameManager.getCurrentLevelIndex() == 0) {
			Debug.Log ("Showing tutorial");
			guiController.showTutorial ();
		} else if (!gameManager.wasBoostTutorialShown () && currentChopper.canHaveBoost) {
			boostCounter = 0;
			guiController.showBoostTutorial ();
			gameManager.setBoostTutorialShown ();
		}
	}

	public void continueGame() {
		startChapter ();
	}

	public void playNewGame() {
		startChapter ();
	}
		
	public float getTimePlay() {
		return timePlay;
	}

	//uses count for the countdown display
	protected void showCounting(int val) {
		// Example with val 3: "3" shows now with clip 3, the state becomes COUNTING and counter
		// drops to 2. handleCounting then shows "2" and "1" a second apart, and with counter at 0
		// shows "GO!" and plays clip 0. countingClips therefore needs entries 0 to 3.
		counter = val;
		guiController.showCountingPanel(counter.ToString());
		lastCountTime = Time.time;
		playCountClip (counter);
		currentState = GameState.COUNTING;
		counter--;
	}

	//few functions in this class call this function to handle the countdown
	protected void handleCounting() {
		// Called every frame from Update, but acts only once per second of game time while
		// COUNTING. Setting PLAYING here hands control to the in-game branch of Update from the
		// next frame.
		if (currentState == GameState.COUNTING && Time.time - lastCountTime >= 1) {
			lastCountTime = Time.time;
			if (counter > 0) {
				guiController.showCount (counter.ToString ());
				playCountClip (counter);
				counter--;
			} else {
				guiController.showCount ("GO!");
				currentState = GameState.PLAYING;
				guiController.hideCurrentPanel ();
				playCountClip (0);
			}
		}
	}

	public void notifyInvitationReceived(bool shouldaccept) {
		// Shows the notification marks whatever shouldaccept holds; notifyInboxOpened clears them.
		guiController.showNotificationSigns(true);
	}
		
	public void notifyInboxOpened() {
		guiController.showNotificationSigns(false);
	}

	void Start () {
		// Finds GameManager by its scene object name, then builds the main menu, hooks up the
		// matchmaking callbacks and fills the level buttons. Slower services are staggered: in-app
		// products after 0.5 s, hiding the navigation bar again after 1 s, and leaderboard sign-in
		// after 2 s.
		GameObject gameManagerObject = GameObject.Find("GameManager");
		if (gameManagerObject != null) {
			gameManager = gameManagerObject.GetComponent<GameManager>();
		}
		showMainMenu ();
		currentState = GameState.MAIN_MENU;
		// The three delegates are the matchmaking outcomes: onMakeMatchSuccess with whether this
		// side hosts, onMakeMatchFailure, and onProgress while waiting.
		multiplayerController.initMultiplayerEngine(this, new ActionWithBool(onMakeMatchSuccess), new Action(onMakeMatchFailure), new ActionWithFloat(onProgress));

		initLevelsToSelect ();
		guiController.showTotalMoney (gameManager.getCurrentMoney (), false);
		music = gameManager.isPlayingMusic ();
		sound = gameManager.isPlayingSound ();
		guiController.showInAppsButtons (false, true);
		StartCoroutine (scheduledInApps (0.5f));
		initAds ();
		if (!gameManager.adsActive) {
			guiController.hideRemoveAds (String.Empty, false);
		}
		Debug.Log ("Authenticating leaderboards");
		StartCoroutine (scheduledGameCenter (2f));

		hideAndroidBottomBar ();
		StartCoroutine (scheduledHideBottomBar (1f));
		initEveryplay ();
	}

	IEnumerator scheduledInApps(float time) {
		yield return new WaitForSeconds (time);
		gameManager.initInApps (new OnActionDone (inAppsReady));
	}

	IEnumerator scheduledGameCenter(float time) {
		yield return new WaitForSeconds (time);
		gameManager.authenticateLeaderboards();
	}

	public void restoreTransactions() {
		// Closing settings also sets MAIN_MENU. Four outcomes are passed: restore finished, a
		// restored purchase handled like a new remove-ads purchase, nothing to restore, or
		// failure.
		hideSettings ();
		guiController.hideRemoveAds ("OPERATION IN PROGRESS...", false);
		gameManager.restoreTransactions (new OnActionDone (onRestoreDone), new OnMoneyPurchased (onRemoveAdsSuccess), new OnActionDone (onNotToRestore), new OnActionDone (onRemoveAdsFailed));
	}

	public void onRestoreDone() {
		guiController.hideRemoveAds ("RESTORE DONE", false);
	}

	public void onNotToRestore() {
		guiController.hideRemoveAds ("NO PRODUCTS FOUND", true);
	}

	public void removeAds () {
		// Product index 0 is the remove-ads purchase; indices 1 to 3 are the money packs bought by
		// product1 to product3. Nothing happens when in-app purchases are unavailable.
		if (gameManager.inAppsAvailable ()) {
			guiController.hideRemoveAds ("OPERATION IN PROGRESS...", false);
			gameManager.purchaseProduct (0, new OnMoneyPurchased (onRemoveAdsSuccess), new OnActionDone(onRemoveAdsFailed));
		}
	}

	protected void onRemoveAdsSuccess(int val) {
		// The int argument comes from the OnMoneyPurchased signature shared with the money packs.
		// Here success only turns ads off.
		guiController.hideRemoveAds ("ADS REMOVED!", false);
		gameManager.removeAds ();
	}

	protected void onRemoveAdsFailed() {
		guiController.hideRemoveAds ("TRY AGAIN LATER...", true);
	}

	//get the ads
	protected void initAds() {
		// Every completed video arrives in onVideoCompleted, which uses videoState to tell why the
		// video was watched.
		gameManager.initAds (new OnMoneyPurchased(onVideoCompleted));
	}

	//called when the user watched the video - check the reason why he watched, and handle it
	protected void onVideoCompleted(int index) {
		Debug.Log ("Video watched!");
		// videoState is set by watchToSkip, cashVideo or watchVideo just before a video is shown.
		// For a skip, index 0 does nothing and any other index skips 0.3 s later. For the money
		// reward, 100 is added and the total refreshed with true passed.
		if (videoState == VideoState.WATCH_TO_SKIP) {
			Debug.Log ("Running scheduled skip");
			if (index != 0) {
				StartCoroutine (scheduledSkipLevel (0.3f));
			}
		} else if (videoState == VideoState.WATCH_TO_EARN_100) {
			Debug.Log ("Purchased money 100");
			gameManager.increaseMoney (100);
			guiController.showTotalMoney (gameManager.getCurrentMoney (), true);
		}
	}

	IEnumerator scheduledSkipLevel(float time) {
		yield return new WaitForSeconds (time);
		Debug.Log ("Skipping!");
		handleSkipped ();
	}

	//open the everyplay panel
	public void openEveryplay() {
		Everyplay.Show ();
	}

	protected void initEveryplay() {
		// Subscribes five handlers to the recording service's events. OnDestroy removes the same
		// five, so any change must be made in both lists.
		Everyplay.ReadyForRecording += OnReadyForRecording;
		Everyplay.UploadDidStart += UploadStarted;
		Everyplay.UploadDidProgress += UploadProgress;
		Everyplay.RecordingStopped += RecordingStoppedDelegate;
		Everyplay.UploadDidComplete += UploadCompleted;
	}

	void UploadStarted(int videoId) {
		Debug.Log ("Everyplay upload started " + videoId);
	}

	void UploadCompleted(int videoId) {
		Debug.Log ("Everyplay upload  complered " + videoId);
	}

	void UploadProgress(int videoId, float prog) {
		Debug.Log ("Everyplay upload progress: " + videoId + " " + prog);
	}

	void OnDestroy() {
		Everyplay.ReadyForRecording -= OnReadyForRecording;
		Everyplay.UploadDidStart -= UploadStarted;
		Everyplay.UploadDidProgress -= UploadProgress;
		Everyplay.RecordingStopped -= RecordingStoppedDelegate;
		Everyplay.UploadDidComplete -= UploadCompleted;
	}

	public void OnReadyForRecording(bool enabled) {
		// This flag records what the service reported; everyplayEnabled also requires device
		// support and the user setting in gameManager.everyplayActive. The community button
		// appears 2 s after this callback whether or not recording is possible.
		everyplayActive = enabled;
		if (enabled) {
			Debug.Log ("Recording supported!");
		} else {
			Debug.Log ("Recoriding not supported");
		}
		StartCoroutine (scheduledShowEveryplayCom (2f));
	}

	IEnumerator scheduledShowEveryplayCom(float time) {
		yield return new WaitForSeconds (time);
		guiController.showEveryplayCommunity ();
	}

	//watch video to get money
	public void cashVideo() {
		// The reward of 100 is paid in onVideoCompleted, not here. After the video is started, the
		// free-cash button is hidden and, when the game is not yet rated, the rate button shows in
		// its place.
		videoState = VideoState.WATCH_TO_EARN_100;
		if (gameManager.hasVideo ()) {
			gameManager.showVideo ();
			guiController.showMainGetMoreCash (false);
			if (gameManager.notRated ()) {
				guiController.showRateMain (true);
			}
		}
	}

	public void watchVideo() {
		// Same reward path as cashVideo, started from the in-app panel, which it closes.
		videoState = VideoState.WATCH_TO_EARN_100;
		if (gameManager.hasVideo ()) {
			gameManager.showVideo ();
			backFromInApps ();
		}
	}

	//when possible to make money purchases - show the purchase buttons
	protected void inAppsReady() {
		Debug.Log ("In apps ready!");
		List<ProductToBuy> products = gameManager.getProducts ();
		// An empty or null list shows nothing. Otherwise the price and label arrays are one
		// shorter than the list and are filled in list order from products whose value is not 0.
		// For example, values 0, 1.99, 4.99 and 9.99 give "$1.99", "$4.99" and "$9.99".
		if (products != null && products.Count > 0) {
			string[] prices = new string[products.Count - 1];
			string[] labels = new string[products.Count - 1];
			int currentIndex = 0;
			for (int i = 0; i < products.Count; i++) {
				if (products [i].value != 0) {
					prices [currentIndex] = "$" + products [i].value;
					labels [currentIndex] = products [i].getLabel ();
					currentIndex++;
				}
			}
			guiController.showInAppsButtons (true, gameManager.adsActive);
			guiController.showProductPrices (prices, labels);
		}
	}

	public void product1() {
		// Each pack button buys the product at its index. onProductSuccess adds the purchased
		// amount to the balance and shows a message that clears 1.5 s later, as the failure
		// message does.
		showInAppsInProgress ();
		gameManager.purchaseProduct (1, new OnMoneyPurchased (onProductSuccess), new OnActionDone(onProductFailed));
	}

	public void product2() {
		showInAppsInProgress ();
		gameManager.purchaseProduct (2, new OnMoneyPurchased (onProductSuccess), new OnActionDone(onProductFailed));
	}

	public void product3() {
		showInAppsInProgress ();
		gameManager.purchaseProduct (3, new OnMoneyPurchased (onProductSuccess), new OnActionDone(onProductFailed));
	}

	private void onProductSuccess(int money) {
		Debug.Log ("Purchased money: " + money);
		gameManager.increaseMoney (money);
		guiController.showTotalMoney (gameManager.getCurrentMoney (), true);
		guiController.showInAppsProgress(true, "MONEY PUCHASED!\nYOU HAVE\n$" + money + " MORE");
		guiController.scheduledShowProgress(false, String.Empty, 1.5f);
	}

	private void onProductFailed() {
		Debug.Log ("Purchase failuere");
		guiController.showInAppsProgress(true, "OPERATION FAILED, PLEASE, TRY LATER");
		guiController.scheduledShowProgress(false, String.Empty, 1.5f);
	}

	protected void showInAppsInProgress() {
		guiController.showInAppsProgress(true, "OPERATION IN PROGRESS...");
	}

	//when user wants to escape from inapp prchase page
	public void backFromInApps() {
		guiController.hideInApps();
	}
		
	//go back to main menu, either from level select, or from level results
	public void backToMainMenu() {
		// The remove-ads button is offered again only when ads are active and purchases are
		// available.
		guiController.hideRemoveAds (String.Empty, gameManager.adsActive && gameManager.inAppsAvailable ());
		guiController.showStarsImmediatelly();
		// The loss streak, camera follow and thumbnails are reset at once. After the same 0.5 s as
		// the fade, scheduledHideWhenBacking shows the main menu and then destroys the level.
		currentLosts = 0;
		cameraFollow.enabled = false;
		guiController.showAndHideBlack(0.5f);
		StartCoroutine (scheduledHideWhenBacking (0.5f));
		setThumbnailsActive (false);
		hideAndroidBottomBar();
	}

	IEnumerator scheduledHideWhenBacking(float time) {
		yield return new WaitForSeconds (time);
		guiController.hideResults();
		guiController.hideCurrentPanel();
		showMainMenu ();
		destroyLevel();
	}
		
	//if cheating, just mark time as max 
	protected void setAntiCheat() {
		ObscuredCheatingDetector.StartDetection (onCheatingDetected);
	}

	//cheaters will not get results...
	protected void onCheatingDetected() {
		Debug.Log ("Cheating detected");
		// Reached through the detector started in setAntiCheat. It sets timePlay to 1000 s, zeroes
		// the score of a level if one exists and passes 1 to setBestResult.
		timePlay = 1000;
		if (currentLevel != null) {
			currentLevel.setScore (0);
		}
		gameManager.setBestResult (1);
	}

	//may be playing on some survival mode, have to be following the chopper on some level
	protected void handleFollow() {
		// Follows only on levels that ask for it, capped at the level's maxFollowHeight. Update
		// calls this both while waiting and while playing.
		if (currentLevel.cameraFollow && currentChopper != null) {
			cameraFollow.follow (currentChopper.transform.position, currentLevel.maxFollowHeight);
		}
	}

	//called when the user taps the chopper on main menu
	public void handleMainMenuTap() {
		Debug.Log ("HANDLING TAP");
		// Ignored outside MAIN_MENU, so taps while settings or the shop are open do nothing here.
		if (currentState == GameState.MAIN_MENU) {
			hideAndroidBottomBar();
			playChapters ();
		}
	}

	protected void checkSwitchMainMenu() {
		if (Input.GetMouseButtonDown (0)) { //for touch 
			if (Input.mousePosition.y > Screen.height / 6) {
			}
		} else if (Input.GetKeyDown (KeyCode.Escape)) {
			Application.Quit ();
		}
	}

	protected void showSelectMode() {
		guiController.showSelectMode ();
		currentState = GameState.SELECT_MODE;
	}

	//blinking tap to play
	protected void animateTapToPlay() {
		// Toggles the object every 0.5 s, so it is half a second on and half a second off.
		if (Time.time - lastSwitchTime > 0.5f) {
			lastSwitchTime = Time.time;
			if (tapToPlay.activeInHierarchy) {
				tapToPlay.SetActive (false);
			} else {
				tapToPlay.SetActive (true);
			}
		}
	}

	void Update () {
		// The confirmation timeout and the countdown run in every state: the side waiting for a
		// confirmation is PAUSED, and the countdown is COUNTING, both outside the in-game branch.
		handleWaitForConfirmation ();
		handleCounting ();
		if (isInMainMenu ()) {
			animateTapToPlay ();
			checkSwitchMainMenu ();
		} else if (currentState == GameState.SELECT_CHAPTER || currentState == GameState.WIN || currentState == GameState.LOST) {
			animatingChopper ();
			if (Input.GetKeyDown (KeyCode.Space)) {
				if (currentState == GameState.SELECT_CHAPTER) {
					onLevelPressed (0, LevelType.NORMAL);
				} else if (currentState == GameState.WIN) {
					playNext ();
				} else if (currentState == GameState.LOST) {
					playAgain();
				}
			} else if (Input.GetKeyDown (KeyCode.Escape)) {
				if (currentState == GameState.SELECT_CHAPTER) {
					backFromLevelSelect ();
				} else if (currentState == GameState.WIN || currentState == GameState.LOST) {
					backToMainMenu ();
				}
			}
		} else if (isInGame ()) {
			// Per-frame order in game: environment, the wait for the first press, then input, level
			// logic, timer and camera while playing.
			waiting = waitingForStart ();
			handleEnvironment (waiting);
			if (waiting) {
				handleFollow ();
				if (shouldStartGame ()) {
					startPlaying ();
				}
			}
			// startPlaying sets PLAYING before this check, so the press that starts the level is
			// also handled as input in the same frame.
			if (shouldHandleGameInput ()) {
				handleSendingUpdates ();
				handleInput ();
				handleLevel ();
				updateTime (true);
				handleFollow ();
			}
		}
	}

	protected bool isInMainMenu() {
		return currentState == GameState.MAIN_MENU;
	}

	protected bool isInGame() {
		// COUNTING is left out, so neither environment nor input runs during a multiplayer
		// countdown.
		return currentState == GameState.PLAYING || currentState == GameState.WAITING_FOR_START;
	}

	protected void handleEnvironment(bool waiting) {
		if (currentLevel != null) {
			currentLevel.handleEnvironment (waiting);
		}
	}

	//should create gameobjects to poll input?
	protected bool shouldHandleGameInput() {
		return currentState == GameState.PLAYING;
	}

	protected void startPlaying() {
		// Called only from Update on the first press in WAITING_FOR_START. Two-player levels reach
		// PLAYING through handleCounting instead, so handleLevelStarted is not called for them
		// here.
		currentState = GameState.PLAYING;
		guiController.hideMessage();
		currentLevel.handleLevelStarted ();
	}

	IEnumerator scheduledStartRecording(float time) {
		yield return new WaitForSeconds (time);
		startRecording ();
	}

	//should start the level, after it was initialized or after some player action?
	protected bool shouldStartGame() {
		bool started = false;
		for (int i = 0; i < inputHandlers.Length; i++) {
			// The |= operator calls anythingPressed on every handler, even after one has returned
			// true. With an empty array the result stays false.
			started |= inputHandlers[i].anythingPressed();
		}
		return started;
	}

	protected bool waitingForStart() {
		return currentState == GameState.WAITING_FOR_START;
	}

	protected void handleLevel() {
		currentLevel.handleLevel ();
	}

	protected bool isHost() {
		return hostingGame;
	}
		
	//when replaying level, destroy the current one
	protected void destroyLevel() {
		// Each part is checked for null, so this also runs on the first build, when nothing exists
		// yet. It is called before every build in initCurrentLevel and after leaving through
		// scheduledHideWhenBacking or LeftRoomConfirmed.
		hideHglight ();
		if (currentChopper != null) {
			Destroy(currentChopper.gameObject);
		}
		if (opponentChopper != null) {
			Destroy(opponentChopper.gameObject);
			opponentChopper = null;
		}
		if(currentLevel != null) {
			currentLevel.clear();
			Destroy(currentLevel.gameObject);
			currentLevel = null;
		}
		cameraMoving.resetCamera ();
	}

	protected void initCurrentLevel() {
		// Order matters. The old level goes first. The mode is decided next: initMultiplayer sets
		// playingMultiplayer and COUNTING, other levels get WAITING_FOR_START. That happens before
		// createChopper reads playingMultiplayer, and level.init receives the new chopper before
		// music, timer, points and camera are reset. Recording starts 0.5 s later.
		destroyLevel();
		GameObject levelPrefab = gameManager.getCurrentLevelPrefab();
		GameObject level = (GameObject)Instantiate(levelPrefab);
		currentLevel = level.GetComponent<ChopperLevel>();
		int stars = gameManager.getStarsForLevel (gameManager.getCurrentLevelIndex ());
		if (currentLevel.isEndless()) {
			// Endless levels show 0 stars in the title.
			stars = 0;
		}
		// The hint flag is false only for chapter level 0, that is index 0 on a level that is not
		// endless.
		bool hint = (gameManager.getCurrentLevelIndex () != 0 || currentLevel.isEndless ());
		guiController.showLevelTitle (currentLevel.getLevelTitle(), 3, stars, currentLevel.hint, hint);
		online = false;
		if (currentLevel is TwoPlayerEndlessLevel) {
			initMultiplayer ();
		} else {
			playingMultiplayer = false;
			currentState = GameState.WAITING_FOR_START;
		}
		currentChopper = createChopper(playingMultiplayer, true);
		currentLevel.init (this, currentChopper);
		playMusic (currentLevel.music);
		resetTime();
		opponentPoints = 0;
		updateTime (false);
		updatePoints ();
		guiController.showResults (currentLevel.hasPointResult(), currentLevel.hasTimeResult(), playingMultiplayer);
		if (currentLevel.cameraFollow) {
			this.cameraFollow.enabled = true;
			this.cameraFollow.setFollowDefaultPosition ();
		} else {
			this.cameraFollow.enabled = false;
		}
		StartCoroutine (scheduledStartRecording (0.5f));
	}

	public void showSettings() {
		// Shows the working music and sound values. The switches change only these fields and the
		// display; nothing is stored until confirmSettings calls setMusicAndSound.
		guiController.showSettings (music, sound, gameManager.everyplayActive);
		currentState = GameState.SETTINGS;
	}

	//when user taps music on
	public void switchMusicOn() {
		Debug.Log ("SWITCH MUSIC ON!");
		music = true;
		if (!guiController.audio.isPlaying) {
			guiController.audio.Play ();
		}
		guiController.updateSettings (music, sound);
	}

	public void showAchievements() {
		gameManager.showAchievements();
	}

	public void switchMusicOff() {
		music = false;
		guiController.audio.Stop();
		guiController.updateSettings (music, sound);
	}


	public void switchSoundOn() {
		sound = true;
		guiController.updateSettings (music, sound);
	}

	public void switchRecordingOff() {
		// Unlike music and sound, the recording switch writes straight to
		// gameManager.everyplayActive, which everyplayEnabled reads.
		gameManager.everyplayActive = false;
		guiController.updateRecordingSettings (gameManager.everyplayActive);
	}

	public void switchRecordingOn() {
		gameManager.everyplayActive = true;
		guiController.updateRecordingSettings (gameManager.everyplayActive);
	}

	public void switchSoundOff() {
		sound = false;
		guiController.updateSettings (music, sound);
	}

	//when user confirms changes in settings - save them and use
	public void confirmSettings() {
		gameManager.setMusicAndSound (music, sound);
		hideSettings ();
	}

	public void hideSettings() {
		// Also reached without confirming, from restoreTransactions, so the music source follows
		// the working music value even when that value was not saved.
		guiController.hideSettings();
		currentState = GameState.MAIN_MENU;
		if (music) {
			if (!guiController.audio.isPlaying) {
				guiController.audio.Play ();
			}
		} else if (guiController.audio.isPlaying) {
			guiController.audio.Stop ();
		}
	}

	protected void initMultiplayer() {
		// Resets the opponent's collected index and finish flag, creates the opponent from the
		// second multiplayer prefab and lets the level place both sides by host role. The 3-2-1
		// countdown replaces WAITING_FOR_START, and online is set only for
		// OnlineTwoPlayerMultiplayer levels.
		lastCollectedByOpponentMountainIndex = -1;
		opponentFinished = false;
		playingMultiplayer = true;
		opponentChopper = createChopper(true, false);
		((TwoPlayerEndlessLevel)currentLevel).setPlayerOnLeft (isHost (), opponentChopper, this);
		currentState = GameState.COUNTING;
		if (currentLevel is OnlineTwoPlayerMultiplayer) {
			online = true;
			this.opponentChopper.setAIMoved (true);
		}
		showCounting (3);
	}

	public void playChapters() {
		animateChopper = true;
		// Both indices are the current level, so no collectedAllClip plays. The menu chopper
		// drifts until it is handed to the map 0.5 s later.
		showLevelsPanel (gameManager.getCurrentLevelIndex (), gameManager.getCurrentLevelIndex ());
	}

	//animates the chopper on the select levl panel
	protected void animatingChopper() {
		if (animateChopper) {
			// moveVector (1, 1, 0) times moveSpeed 3 moves the chopper up and right at 3 units per
			// second on each axis.
			menuChopper.transform.position += moveVector * Time.deltaTime * moveSpeed;
		}
	}

	//for the sake of keeping all the states in this object
	protected void setMultiplayerMode() {
		// No branch of Update handles MULTIPLAYER_CONNECTION, so only the confirmation timeout and
		// the countdown run in this state.
		currentState = GameState.MULTIPLAYER_CONNECTION;
		gameManager.setGameMode(GameType.MULTIPLAYER);
	}

	//when we press multiplayer button on the main menu panel (from MAIN_MENU state)
	public void playMultiplayer() {
		setMultiplayerMode ();
		guiController.hideCurrentPanel ();
		guiController.showConnectingMultiplayerPanel (true);
		multiplayerController.signInToMultiplayer (new Action (onSignedIn), new Action (onSigningError));
	}

	public void findOpponent() {
		// Matchmaking that is not quick: the current panel is hidden and the connecting panel
		// comes back 1 s later.
		multiplayerController.startMatchMaking (false);
		guiController.hideCurrentPanel ();
		StartCoroutine (scheduledShowMultiplayerPanel (1f));
	}

	public void quickRace() {
		multiplayerController.startMatchMaking (true);
		// The quick variant shows the waiting screen at once through onProgress.
		onProgress (0f);
	}

	public void getMoreMoney() {
		guiController.showInApps ();
	}

	protected void onProgress(float val) {
		guiController.showWaitingForConnection ();
	}

	protected void onMakeMatchSuccess(bool host) {
		// Reached from matchmaking, or after an invitation once both sides confirm.
		// UnityEngine.Random is seeded from the hash of the host id before the level is built, and
		// setMultiplayerMode runs before initCurrentLevel.
		hostingGame = host;
		Debug.Log ("Matchmake success " + hostingGame);
		guiController.setConnectionMessage ("OPPONENT READY");
		guiController.hideCurrentPanel ();
		String hostId = multiplayerController.getHostId ();
		int seed = hostId.GetHashCode ();
		UnityEngine.Random.seed = seed;
		guiController.showBackFromMultiplayer();
		setMultiplayerMode ();
		initCurrentLevel ();
	}

	protected void onMakeMatchFailure() {
		Debug.Log ("Matchmake failure!");
		guiController.showMultiplayerConnectionProblem();
	}

	protected void onSignedIn() {
		Debug.Log ("Signed in to multiplayer!");
		guiController.showMultiplayerConnected ();
	}

	protected void onSigningError() {
		Debug.Log ("Signing problems!");
		guiController.showMultiplayerConnectionProblem();
	}

	//for the case of single, just start the level
	public void playEndless() {
		gameManager.setEndless ();
		guiController.hideCurrentPanel ();
		initCurrentLevel ();
	}
		
	public void showHiglight(Vector3 position, Transform parent) {
		guiController.showHiglight (position, parent, true);
	}

	public void showHiglightForTime(Vector3 position, Transform parent, float time) {
		// Shows the highlight now and hides it after time seconds. The coroutine is started with
		// show false, so only its hide branch runs.
		showHiglight (position, parent);
		StartCoroutine (scheduledHiglightForTime (position, parent, time, false));
	}

	public IEnumerator scheduledHiglightForTime(Vector3 position, Transform parent, float time, bool show) {
		yield return new WaitForSeconds(time);
		if (show) {
			showHiglight (position, parent);
		} else {
			hideHglight ();
		}
	}

	public void hideHglight() {
		guiController.showHiglight (Vector3.zero, null, false);
	}

	//after finishing level, go to the map
	protected void showMap(int curr, int next) {
		showLevelsPanel (curr, next);
	}

	//called when the user pushes next button, after finishing the level... 
	//move to the level and start it
	public void playNext() {
		internalPlayNext ();
		gameManager.showInterstitialIfNeeded ();
	}

	//do the real thing, after the ad is shown
	protected void internalPlayNext()
	{
		guiController.showStarsImmediatelly ();
		stopClip ();
		guiController.showAndHideBlack (0.5f);
		currentLosts = 0;
		int currLevel = gameManager.getCurrentLevelIndex ();
		int destLevel = currLevel;
		// When setNextChapter returns true, the map travels from the old index to the new one.
		// Otherwise both indices are equal and the map opens on the current level with no clip.
		if (gameManager.setNextChapter ()) {
			destLevel = gameManager.getCurrentLevelIndex ();
		}
		guiController.hideCurrentPanel ();
		Debug.Log ("Showing map!");
		showMap (currLevel, destLevel);
	}

	//all victims are collected, play the clip
	public void allVictimsCollected() {
		playClip (collectedAllClip);
	}

	//shows a chopper on main menu
	protected void showSelectedChopper() {
		// Builds a display-only copy of the selected chopper. Any previous copy is destroyed
		// first. The engines are started, every Collider2D and AudioSource is removed, and the
		// copy is placed at mainMenuChopper's position under its parent. Finally the Chopper
		// script is destroyed, leaving the visuals and the remaining components.
		if (menuChopper != null) {
			Destroy (menuChopper);
		}
		Chopper ch = createChopper(false, true);
		menuChopper = ch.gameObject;
		ch.startEngines (true, true);
		Collider2D[] coliders = menuChopper.transform.GetComponentsInChildren<Collider2D>();
		foreach (Collider2D coll in coliders) {
			Destroy (coll);
		}
		AudioSource[] audios = menuChopper.transform.GetComponentsInChildren<AudioSource>();
		foreach (AudioSource sur in audios) {
			Destroy (sur);
		}
		menuChopper.transform.position = mainMenuChopper.position;
		menuChopper.transform.parent = mainMenuChopper.parent;
		Destroy (ch);
	}

	//check if we can buy the chopper...
	public bool canBuyChopper(int index) {
		return gameManager.canBuyChopper (index);
	}

	public void performBuyChopper(int index) {
		// The money display refreshes after handleBuyChopper, and the all-choppers achievement is
		// checked after each purchase.
		gameManager.handleBuyChopper (index);
		guiController.showTotalMoney (gameManager.getCurrentMoney (), true);
		if (gameManager.ownsAllChoppers ()) {
			unlockAchievement (AchievementId.ALL_CHOPPERS);
		}
	}

	public bool isChopperUnlocked(int index) {
		// Covers calls that arrive before Start has looked up the manager.
		if (gameManager == null) {
			gameManager = GameManager.getGameManager ();
		}
		return gameManager.isChopperUnlocked(index);
	}

	//handler for a chopper selection on the shop... set it as current 
	//prob won't use in this game
	public void selectChopper(int chopInd) {
		gameManager.setCurrentChopperIndex(chopInd);
		showSelectedChopper ();
		backFromShopToMain ();
	}

	//for the case of single and multiplayer level
	protected Chopper createChopper(bool multiplayer, bool player) {
		GameObject chopperObject = null;
		// Single player uses the selected chopper prefab. Multiplayer calls
		// getMultiplayerChopperPrefab with 0 for the local player and 1 for the opponent, and 0 as
		// the second argument.
		if (!multiplayer) {
			chopperObject = (GameObject)Instantiate(gameManager.getCurrentChopperPrefab());
			return chopperObject.GetComponent<Chopper>();
		} else {
			chopperObject = (GameObject)Instantiate(gameManager.getMultiplayerChopperPrefab(player ? 0 : 1, 0));
			return chopperObject.GetComponent<Chopper>();
		}
	}

	//handle the level when the player dies
	public void handlePlayerDied(Chopper chopper) {
		cameraMoving.stop();
		hideHglight ();
		guiController.audio.Stop ();
		// LOST is set at once, then the rest is staggered: final panel at 0.5 s, interstitial at
		// 0.6 s, recording stop at 1.6 s. The recording metadata names the score in endless mode
		// and the level title otherwise.
		currentState = GameState.LOST;
		showDelayedAd (adDelayVal);
		StartCoroutine(scheduledShowFinalPanel(0.5f));
		int currP = currentLevel.isEndless () ? currentLevel.getCurrentPoints () : 0;
		string content = String.Empty;
		if (currentLevel.isEndless ()) {
			content = "Scored " + currP + " in endless mode!";
		} else {
			content = "Stunning crash on " + currentLevel.getLevelTitle () + "!";
		}
		handleEveryplayEnded (content, 1.6f);
	}

	//show panel with results after chopper is dead
	protected IEnumerator scheduledShowFinalPanel(float time) {
		yield return new WaitForSeconds (time);
		guiController.hideResults();
		playDie();

		StartCoroutine (scheduledHideBottomBar (1f));
		// Single-player endless stores a new best when the points beat it, then shows the money
		// earned for those points and adds it. Multiplayer shows nothing here. Chapters count the
		// loss and build the lost panel.
		if (currentLevel.isEndless() && !playingMultiplayer) {
			int currP = currentLevel.getCurrentPoints();
			if (currP > gameManager.getBestResult()) {
				gameManager.setBestResult(currP);
			}
			int moneyEarned = currentLevel.getMoneyForStars(currP);
			guiController.showEndlessResult(currP, gameManager.getBestResult(), gameManager.getCurrentMoney(), moneyEarned);
			gameManager.increaseMoney(moneyEarned);
			guiController.showTotalMoney(gameManager.getCurrentMoney(), false);
		} else if (playingMultiplayer) {
		} else {
			// A stored value of -1 for this level's stars is read as no completion yet.
			bool nextAvailable = gameManager.getStarsForLevel (gameManager.getCurrentLevelIndex ()) != -1;
			currentLosts++;
			Debug.Log ("Current losts: " + currentLosts);
			// Example with lostsToVideo 5: the sixth loss in a row, with a video ready, offers a
			// skip and resets the count. On the last level the count still resets but no offer is
			// made. Without a ready video, one is cached for later.
			bool propose = currentLosts > lostsToVideo && gameManager.hasVideo ();
			if (propose) {
				currentLosts = 0;
				propose = propose && gameManager.currentLevelIndex < gameManager.levels.Length - 1;
			} else if (!gameManager.hasVideo ()) {
				gameManager.cacheVideo ();
			}
			float bestTime = gameManager.getBestTimeForKey (currentLevel.levelKey);
			// -1 means no best time is stored, and it is shown as "?".
			string timeS = bestTime != -1 ? formatTime (bestTime) : "?";
			guiController.showLostPanel (timeS, nextAvailable, propose, currentLevel.levelTitle);
		}
	}

	public void showEndlessLeaderboard() {
		gameManager.showEndlessLeaderboard ();
	}

	public void showCurrentLeaderboard() {
		gameManager.showCurrentLeaderboard ();
	}

	//show video to skip the level
	public void watchToSkip() {
		videoState = VideoState.WATCH_TO_SKIP;
		Debug.Log ("Checking video");
		if (gameManager.hasVideo ()) {
			Debug.Log ("Showing video");
			// Each skip video shown raises the loss threshold. If showVideo returns 0 the skip
			// happens at once; otherwise it waits for onVideoCompleted, which skips on a non-zero
			// index.
			lostsToVideo++;
			if(gameManager.showVideo() == 0)
				handleSkipped ();
		}
	}

	//called when the user has finished the level by watching the video
	protected void handleSkipped() {
		Debug.Log ("HAndling skipped level");
		// Marks the level completed with 0 stars, unlocks the next button, then moves on exactly
		// as after a win.
		gameManager.setCurrentLevelCompleted (0);
		levelsSelectHandler.enableNextLevel (gameManager.getCurrentLevelIndex (), gameManager.getCurrentLevelType ());
		internalPlayNext ();
	}

	//in multiplayer, this lets the opponent get more points...
	public void handleLostVictim() {
		Debug.Log ("HANDLE LOST VICTIM");
		// Calls handleDied on the local chopper.
		currentChopper.handleDied (false, 0, true);
	}

	//this gets executed when chopper collects some victim
	public void onVictimCollected(Chopper chopper) {
		playPoint();
		// Only the local chopper's collections send an update, and only online, so the opponent
		// gets the new collected index at once instead of after the next 0.08 s interval. The
		// points label refreshes in both cases.
		if (chopper == opponentChopper) {
		} else {
			if (playingMultiplayer && online) {
				multiplayerController.sendMyUpdate (currentChopper.transform.position.x, 
					currentChopper.transform.position.y,
					currentChopper.getCurrentMoveSpeed(),
					currentChopper.getCurrentState(),
					((TwoPlayerEndlessLevel)currentLevel).getPrevMountainCollectedIndex());
			}
		}
		updatePoints ();
	}

	protected void stopOpponentChopper() {
		if (opponentChopper != null) {
			opponentChopper.setStopped ();
		}
	}

	//share the result after chapters
	public void shareChaptersResult() {
		gameManager.shareChaptersResult (gameManager.getCurrentLevelIndex () + 1);
	}

	//share the result after endless
	public void shareEndlessResult() {
		gameManager.shareEndlessResult (currentLevel.getCurrentPoints());
	}

	//this is when players has finished the level, in any mode
	public void handleGameFinished() {

		// Scores a finish: best time and achievements first, then either the multiplayer result or
		// the chapter stars and money. A stored best of -1 means none exists, so the first finish
		// is always a record.
		currentLosts = 0;
		currentState = GameState.WIN;
		guiController.audio.Stop ();
		guiController.hideResults ();
		playClip (victoryClip);
		float bestTime = gameManager.getBestTimeForKey (currentLevel.levelKey);
		bool recorded = false;
		if (bestTime == -1 || timePlay < bestTime) {
			recorded = true;
			gameManager.setBestTimeForKey (currentLevel.levelKey, timePlay);
			bestTime = timePlay;
			gameManager.sendCurrentTimeResult (timePlay);
			if (!playingMultiplayer) {
				// Achievements use zero-based indices: 9, 19, 39 and 51 are the 10th, 20th, 40th
				// and 52nd levels. They are checked only on a new record outside multiplayer.
				if (gameManager.getCurrentLevelIndex () == 9) {
					unlockAchievement (AchievementId.LEVELS10);
				} else if (gameManager.getCurrentLevelIndex () == 19) {
					unlockAchievement (AchievementId.LEVELS20);
				} else if (gameManager.getCurrentLevelIndex () == 39) {
					unlockAchievement (AchievementId.LEVELS40);
				} else if (gameManager.getCurrentLevelIndex () == 51) {
					unlockAchievement (AchievementId.LEVELS52);
				}
			}
		}
		if (playingMultiplayer) {
			multiplayerController.sendMyUpdate (currentChopper.transform.position.x, 
				currentChopper.transform.position.y,
				currentChopper.getCurrentMoveSpeed(),
				currentChopper.getCurrentState(),
				((TwoPlayerEndlessLevel)currentLevel).getPrevMountainCollectedIndex());
			guiController.showEndMultiplayer(opponentFinished, formatTime(timePlay), formatTime(bestTime));
			guiController.hideBackFromMultiplayer ();
			// A win is counted only when the opponent had not finished first, and the new total
			// goes to the wins leaderboard.
			if (!opponentFinished) {
				int wins = gameManager.increaseMultiplayerWins ();
				sendCurrentPointResult (getMultiplayerWinsTableId (), wins);
			}

		} else {
			int stars = gameManager.getStarsForLevel (gameManager.getCurrentLevelIndex ());
			int currentStars = getStarsNumber (timePlay);
			int money = 0;
			// Example, if getMoneyForStars gives 10 for one star and 30 for three. A first finish
			// with 3 stars pays 30 (any stored value of 0 or below pays the full amount). Going
			// from 1 to 3 stars pays 30 − 10 = 20. Repeating 1 star pays 1 + round(10 × 0.2) = 3.
			// A record adds 6 and the level index is added, so a repeat with a record on index 4
			// pays 3 + 6 + 4 = 13.
			if (stars <= 0) {
				money = currentLevel.getMoneyForStars (currentStars);
			} else {
				//if got more stars now, add money, else no. But even if no luck, someting is given.
				//also, if finished in new record, add misc to money due, and perform show record animation
				//check for achievements
				if (currentStars > stars) {
					money = currentLevel.getMoneyForStars (currentStars) - currentLevel.getMoneyForStars (stars);
				} else {
					money = 1 + Mathf.RoundToInt(currentLevel.getMoneyForStars (currentStars) * nextLevelFinishMoneyFactor);
				}
			}
			if (recorded) {
				money += newRecordMoneyPremium;
			} 
			money += gameManager.getCurrentLevelIndex ();
			// Stars are stored before the all-three-stars check, so this level counts in that
			// check.
			if (gameManager.setCurrentLevelCompleted (currentStars)) {
				updateLevelButtonStars (gameManager.getCurrentLevelIndex (), gameManager.getCurrentLevelType (), true, currentStars);
				// All levels with 3 stars is checked once this level's stars are stored.
				if (gameManager.allFinishedWith3Stars ()) {
					unlockAchievement (AchievementId.ALL_3_STARS);
				}
			}
			levelsSelectHandler.enableNextLevel (gameManager.getCurrentLevelIndex (), gameManager.getCurrentLevelType ());
			// The panel gets the balance before this reward plus the reward itself; the balance is
			// raised right after.
			guiController.showLevelFinished (formatTime (timePlay), formatTime (bestTime), 
				currentStars, gameManager.getCurrentMoney (), money);
			gameManager.increaseMoney (money);
			guiController.showTotalMoney (gameManager.getCurrentMoney (), false);
			string content = "Finished " + currentLevel.getLevelTitle() + " in " + formatTime(timePlay) + "!";
			handleEveryplayEnded (content, 3f);
			hideAndroidBottomBar ();

		}
	}

	protected bool everyplayEnabled() {
		// Recording needs all three: the service's ready callback, device support and the user's
		// setting.
		return everyplayActive && Everyplay.IsRecordingSupported() && gameManager.everyplayActive;
	}

	//stop the recording...
	protected void handleEveryplayEnded(string content, float timeout) {
		Debug.Log ("Stop recording!");
		// The flag is set even when recording is off. When recording is on, the content text
		// becomes metadata, thumbnails show and the stop waits timeout seconds, unless
		// shareLastRecording stops it first.
		this.shouldStopRecording = true;
		if (everyplayEnabled ()) {
			Everyplay.SetMetadata ("content", content);
			setThumbnailsActive (true);
			StartCoroutine (scheduledStopRecording (timeout));
		}
	}

	IEnumerator scheduledStopRecording(float time) {
		yield return new WaitForSeconds (time);
		if (shouldStopRecording) {
			shouldStopRecording = false;
			stopRecording ();
		}
	}

	//shows the advertisement after the given delay
	protected void showDelayedAd(float time) {
		StartCoroutine (showScheduledAd (time));
	}

	IEnumerator showScheduledAd(float time) {
		yield return new WaitForSeconds (time);
		gameManager.showInterstitialIfNeeded ();
	}

	IEnumerator scheduledWin(float time) {
		yield return new WaitForSeconds (time);
		currentState = GameState.WIN;
		currentChopper.setFinished ();
	}

	//used for leaderboard, cached now, will be changed when realy uploaded...
	public string getMultiplayerWinsTableId() {
		return androidMultiplayerLeaderboard;
	}
		
	protected void sendCurrentTimeResult(string tableId, float res) {
	}

	//leaderboard
	protected void sendCurrentPointResult(string tableId, int res) {
		GameServices.reportScore (tableId, res);
	}

	protected int getStarsNumber(float time) {
		return currentLevel.getStarsForTime(time);
	}

	//handle the inputs for all players - keybord and screens + buttons
	protected void handleInput() {
		// P toggles Time.timeScale between 0 and 1. At 0, Time.deltaTime is 0, so timePlay stops
		// growing.
		if(Input.GetKeyDown(KeyCode.P)) {
			if (Time.timeScale > 0) {
				Time.timeScale = 0;
			} else {
				Time.timeScale = 1;
			}
		}


		if (inputHandlers != null) {
			// Pressed, held and released flags for left and right are ORed over all handlers of
			// player 0. Player 1 gets the same treatment below for the second chopper.
			bool lp=false,rp=false,lh=false,rh=false,lu=false,ru=false;
			for (int i = 0; i < inputHandlers.Length; i++) {
				if (inputHandlers [i].playerId == 0) {
					lh = lh || inputHandlers [i].directionHold (Direction.LEFT);
					rh = rh || inputHandlers [i].directionHold (Direction.RIGHT);
					lp = lp || inputHandlers [i].directionPressed (Direction.LEFT);
					rp = rp || inputHandlers [i].directionPressed (Direction.RIGHT);
					lu = lu || inputHandlers [i].directionReleased (Direction.LEFT);
					ru = ru || inputHandlers [i].directionReleased (Direction.RIGHT);
				}
			}
			if (guiController.isTutorialShown ()) {
				if (lp || rp) {
					guiController.hideTutorial ();
				}
			}
			// The boost tutorial needs three presses of either side. boostCounter is reset when
			// startChapter shows it.
			if (guiController.isBoostTutorialShown ()) {
				if (lp || rp) {
					boostCounter++;
					if (boostCounter == 3) {
						guiController.hideBoostTutorial ();
					}
				}
			}
			handleActionsFromInput(lp, rp, lh, rh, lu, ru, currentChopper, 0);
			// opponentChopper is driven by player 1 handlers whenever it exists, in local and
			// online two-player levels alike.
			if (opponentChopper != null) {
				lp=rp=lh=rh=lu=ru=false;
				for (int i = 0; i < inputHandlers.Length; i++) {
					if (inputHandlers [i].playerId == 1) {
						lh = lh || inputHandlers [i].directionHold (Direction.LEFT);
						rh = rh || inputHandlers [i].directionHold (Direction.RIGHT);
						lp = lp || inputHandlers [i].directionPressed (Direction.LEFT);
						rp = rp || inputHandlers [i].directionPressed (Direction.RIGHT);
						lu = lu || inputHandlers [i].directionReleased (Direction.LEFT);
						ru = ru || inputHandlers [i].directionReleased (Direction.RIGHT);
					}
				}
				handleActionsFromInput(lp, rp, lh, rh, lu, ru, opponentChopper, 1);
			}
		}
	}

	public void startCameraMove() {
		cameraMoving.startMove (currentChopper.transform);
	}

	//push the actions onto chopper
	protected void handleActionsFromInput(bool leftPressed, bool rightPressed, 
		bool leftHold, bool rightHold,
		bool leftUp, bool rightUp, Chopper chopper, int ind) {
		// engines is true only while both sides are held.
		bool engines = leftHold && rightHold;
		// Example: left goes down alone, so the chopper watches LEFT and LEFT is remembered.
		// Frames with left held fly LEFT, engines false. Once right is held too, the leftHold
		// branch still flies LEFT, now with engines true. Had right come down first, holding both
		// would fly RIGHT. With nothing held the memory clears and handleFall runs.
		if (leftPressed && !rightHold) {
			guiController.hideArrows ();
			chopper.watch (Direction.LEFT);
			if (!rightHold) {
				firstPressed [ind] = Direction.LEFT;
			}
		} else if (rightPressed && !leftHold) {
			guiController.hideArrows ();
			chopper.watch (Direction.RIGHT);
			if (!leftHold) {
				firstPressed [ind] = Direction.RIGHT;
			}
		} else if (leftHold) {
			if (rightHold && firstPressed [ind] == Direction.RIGHT) {
				chopper.fly (Direction.RIGHT, engines);
			} else {
				firstPressed [ind] = Direction.LEFT;
				chopper.fly (Direction.LEFT, engines);
			}
		} else if (rightHold) {
			if (leftHold && firstPressed [ind] == Direction.LEFT) {
				chopper.fly (Direction.LEFT, engines);
			} else {
				firstPressed [ind] = Direction.RIGHT;
				chopper.fly (Direction.RIGHT, engines);
			}
		} else {
			firstPressed [ind] = Direction.NONE;
			chopper.handleFall();
		}
	}

	protected void updateTime(bool count) {
		// count is false when only the label needs refreshing, as in resetTime and
		// initCurrentLevel.
		if (count) {
			timePlay += Time.deltaTime;
		}

		// Example: timePlay 65.37 gives totalHundredths 6537, sec 65 and hundredths 6537-6500=37, so
		// the label shows "65" and "37". Hundredths below 10 get a leading zero.
		ObscuredFloat totalHundredths = timePlay * 100;
		int sec = (int)(totalHundredths / 100);
		int hundredths = (int)(totalHundredths - sec * 100);
		string hundredthsString = hundredths < 10 ? "0" + hundredths : "" + hundredths;
		guiController.setTimeLabel(sec.ToString(), hundredthsString);
	}

	protected void playClip(AudioClip clp) {
		// Skipped when the AudioSource or clip is missing or sound is off. A new clip cuts off
		// whatever this source was playing, countdown clips included.
		if (audio != null && clp != null && gameManager.isPlayingSound()) {
			audio.clip = clp;
			audio.Play ();
		}
	}

	protected void stopClip() {
		if (audio.isPlaying) {
			audio.Stop ();
		}
	}

	protected void playPoint() {
		playClip (pointClip);
	}

	protected void playDie() {
		// Uses the (AudioClip, float) overload with no delay.
		StartCoroutine (scheduledPlayClip (lostClip, 0));
	}

	IEnumerator scheduledPlayClip(AudioClip clp, float time) {
		yield return new WaitForSeconds (time);
		playClip (clp);
	}

	//show points... chopperLevel knows it
	protected void updatePoints() {
		// Chapters show collected/target. Two-player endless shows both sides against the same
		// target, and single endless shows only the count.
		if (!currentLevel.isEndless ()) {
			guiController.setPointsLabel (string.Empty + currentLevel.getCurrentPoints () + "/" + currentLevel.getDestPoints ());
		} else {
			if (playingMultiplayer) {
				guiController.setPointsLabel (string.Empty + currentLevel.getCurrentPoints () + "/" + currentLevel.getDestPoints ());
				guiController.setOpponentPoints (string.Empty + opponentPoints + "/" + currentLevel.getDestPoints ());
			} else {
				guiController.setPointsLabel (string.Empty + currentLevel.getCurrentPoints ());
			}
		}
	}

	protected string formatTime(float val) {
		// Example: 7.5 gives 750 hundredths, 7 seconds and 50, so "7:50"; 2.0625 gives 206.25, 2
		// and 6, so "2:06". Fractions below a hundredth are cut off, not rounded.
		ObscuredFloat totalHundredths = val * 100;
		int sec = (int)(totalHundredths / 100);
		int hundredths = (int)(totalHundredths - sec * 100);
		string separator = hundredths < 10 ? ":0" : ":";
		return "" + sec + separator + hundredths;
	}

	protected void resetTime() {
		timePlay = 0;
		updateTime(false);
	}

	//message with all the info about chopper
	protected void handleSendingUpdates() {
		// Throttled by lastSentMessageTime. The immediate sends in notifyChopperStateChanged also
		// reset it, pushing the next periodic send back.
		if (playingMultiplayer && online && currentChopper != null && Time.time - lastSentMessageTime >= multiplayerPositionTimeout) {
			lastSentMessageTime = Time.time;
			multiplayerController.sendMyUpdate (currentChopper.transform.position.x, currentChopper.transform.position.y, 
				currentChopper.getCurrentMoveSpeed(), currentChopper.getCurrentState(), 
				((TwoPlayerEndlessLevel)currentLevel).getPrevMountainCollectedIndex());
		}
	}

	//these messages do not have to be frequent (only fps, that is)
	public void notifyChopperStateChanged(Chopper chopper, ChopperState st, float speed) {
		// Sends at once for the local chopper and restarts the 0.08 s throttle. This message
		// carries getCurrentFlySpeed, where the periodic one carries getCurrentMoveSpeed.
		if (online && chopper == currentChopper) {
			lastSentMessageTime = Time.time;
			multiplayerController.sendMyUpdate (currentChopper.transform.position.x, 
				currentChopper.transform.position.y,
				currentChopper.getCurrentFlySpeed(),
				currentChopper.getCurrentState(),
				((TwoPlayerEndlessLevel)currentLevel).getPrevMountainCollectedIndex());
		}
	}

	//update received from opponent
	public void UpdateReceived(string participantId, float posX, float posY, float speed, ChopperState state, int lastOpponentCollected) {
		if (opponentChopper != null) {
			// Each change of the opponent's last collected index counts one point and marks that
			// victim on the level, even when the index jumps by several. Repeating the same index
			// adds nothing. At the target, the opponent stops and opponentFinished keeps
			// handleGameFinished from counting a win.
			if (lastOpponentCollected != lastCollectedByOpponentMountainIndex) {
				lastCollectedByOpponentMountainIndex = lastOpponentCollected;
				showVictimCollected (opponentChopper, lastCollectedByOpponentMountainIndex);
				opponentPoints++;
				if (opponentPoints == currentLevel.getDestPoints ()) {
					stopOpponentChopper ();
					guiController.showLevelTitle ("UPS...", 3f, 0, "OPPONENT FINISHED", true);
					opponentFinished = true;
				}
				updatePoints ();
			}
			// The received position is applied only while the opponent can move.
			if (opponentChopper.canMove ()) {
				opponentChopper.setMoveTo (posX, posY, speed, state);
			}
		}
	}

	//show info on opponent ch. added one victim in screen
	protected void showVictimCollected(Chopper chop, int index) {
		currentLevel.setVictimCollected (chop, index);
	}

	//show the question on finishing level in multiplayer mode
	public void showMultiplayerInterruptQuestion(string opponentName) {
		// Remembers the state and pauses. An open panel is saved so that refuseMultiplayer and
		// backFromConfirmToGame can call backupPrevPanel after hiding the question.
		prevState = currentState;
		currentState = GameState.PAUSED;
		if (guiController.hasCurrentPanel ()) {
			guiController.saveCurrentPanel ();
			guiController.hideCurrentPanel ();
		}
		guiController.showMultiplayerInteruptionPanel (opponentName);
	}

	public void refuseMultiplayer() {
		currentState = prevState;
		guiController.hideCurrentPanel ();
		guiController.backupPrevPanel ();
		// Restores the state and panel and tells the opponent; the room is left 0.1 s later.
		multiplayerController.sendRefuseMessage ();
		// dontGoToMainMenu makes the coming LeftRoomConfirmed destroy the level without switching
		// to the main menu. It is cleared there after one use.
		dontGoToMainMenu = true;
		StartCoroutine(scheduledLeaveRoom(0.1f));
	}

	IEnumerator scheduledLeaveRoom(float time) {
		yield return new WaitForSeconds (time);
		multiplayerController.leaveRoom ();
	}

	public void onConfirmationReceived() {
		// The two confirmations can arrive in either order. Whichever of this callback and
		// confirmMultiplayer sees both flags set starts the match through onMakeMatchSuccess, with
		// the host role stored by onWantPlayMultiplayer.
		waitingForConfirmation = false;
		opponentConfirmed = true;
		if (meConfirmed) {
			guiController.hideCurrentPanel ();
			setMultiplayerMode();
			onMakeMatchSuccess (hostingGame);
		}

	}

	public void onConfirmationRefused() {
		meConfirmed = false;
		waitingForConfirmation = false;
		guiController.showOpponentRefused ();
		// The room-left callback will destroy the level without switching to the main menu.
		dontGoToMainMenu = true;
		multiplayerController.leaveRoom ();
	}

	public void backFromConfirmToGame() {
		meConfirmed = false;
		waitingForConfirmation = false;
		currentState = prevState;
		guiController.hideCurrentPanel ();
		guiController.backupPrevPanel ();
	}

	public void confirmMultiplayer() {
		meConfirmed = true;
		multiplayerController.sendConfirmMessage ();
		if (opponentConfirmed) {
			// Time.timeScale is set back to 1 on the immediate start path.
			Time.timeScale = 1;
			guiController.hideCurrentPanel ();
			setMultiplayerMode();
			onMakeMatchSuccess (hostingGame);
		} else {
			guiController.showWaitingForOpponentConfirmation ();
			waitingForConfirmationStart = Time.time;
			// From here handleWaitForConfirmation gives up after confirmationTimeout (30 s) of
			// game time with no answer, leaves the room and shows the refusal.
			waitingForConfirmation = true;
		}
	}

	protected void handleWaitForConfirmation() {
		if (waitingForConfirmation && Time.time - waitingForConfirmationStart > confirmationTimeout) {
			waitingForConfirmation = false;
			multiplayerController.leaveRoom ();
			guiController.showOpponentRefused ();
		}
	}

	public void backFromMultiplayer() {
		Debug.Log ("LEaving multiplayer");
		// Clears both multiplayer flags and returns through backToMainMenu.
		multiplayerController.leaveRoom ();
		guiController.hideBackFromMultiplayer ();
		playingMultiplayer = false;
		online = false;
		backToMainMenu ();
	}
		
	public void openInbox() {
		multiplayerController.startMatchFromInbox ();
		guiController.hideCurrentPanel ();
		StartCoroutine (scheduledShowMultiplayerPanel (1f));
	}

	IEnumerator scheduledShowMultiplayerPanel(float time) {
		yield return new WaitForSeconds (time);
		guiController.showConnectingMultiplayerPanel (false);
	}
		
	public void PlayerFinished(string senderId, float finalTime) {
	}

	public void onWantPlayMultiplayer(bool host) {
		// Entry point for invitations. It stores the host role, clears both confirmations and asks
		// the question with the opponent's name padded on the left to 10 characters; longer names
		// stay as they are.
		hostingGame = host;
		meConfirmed = false;
		opponentConfirmed = false;
		MultiplayerPlayer opponent = multiplayerController.getOpponentData ();
		opponentName = opponent.playerName.PadLeft(10);
		showMultiplayerInterruptQuestion (opponentName);
	}

	public void LeftRoomConfirmed() {
		Debug.Log ("Left room confirmed");
		// The level is always destroyed here; the main menu follows unless a refusal set
		// dontGoToMainMenu.
		destroyLevel ();
		if (!dontGoToMainMenu) {
			showMainMenu ();
		}
		dontGoToMainMenu = false;
	}

	protected void showMainMenu() {
		playMusic (mainMusic);
		currentState = GameState.MAIN_MENU;
		showSelectedChopper ();
		guiController.showMainMenu ();
		// Example with freeCashOfferFactor 3: displays 3, 6 and 9 show the cash offer when a video
		// is ready. Displays 2, 4, 8 and 10 show the rate button when the game is not rated.
		// Display 6 without a video falls through to that rate check. Displays 1, 5 and 7 change
		// neither button.
		mainMenuShown++;
		if (mainMenuShown % freeCashOfferFactor == 0 && gameManager.hasVideo ()) {
			guiController.showMainGetMoreCash (true);
			guiController.showRateMain (false);
		} else if (mainMenuShown % 2 == 0) {
			guiController.showMainGetMoreCash (false);
			if (gameManager.notRated ()) {
				guiController.showRateMain (true);
			}
		}
	}

	public void rateGame() {
		Application.OpenURL(rateUrl);
		gameManager.setRated ();
		guiController.showRateMain (false);
	}

	public void PlayerLeftRoom(string participantId) {
		// Only the opponent's departure destroys its chopper; this side's own id is ignored.
		if (participantId != multiplayerController.getMyParticipantId () && opponentChopper != null) {
			Destroy (opponentChopper.gameObject);
			opponentChopper = null;
		}
	}
		
	public void backFromShopToMain() {
		guiController.hideShop ();
		// selectChopper also returns through here, restoring the state saved by showShop.
		currentState = prevState;
	}

	public void showShop() {
		guiController.showShop ();
		prevState = currentState;
		currentState = GameState.SHOP;
	}

	IEnumerator scheduledHideBottomBar(float time) {
		yield return new WaitForSeconds (time);
		hideAndroidBottomBar ();
	}

	IEnumerator scheduledReposition(float time) {
		yield return new WaitForSeconds (time);
		guiController.updateScreenPlacements ();
	}

	protected void hideAndroidBottomBar() {
		// Hides the navigation bar, then lets GUIController recompute screen placements 1 s later.
		DisableSystemUI.DisableNavUI();
		StartCoroutine (scheduledReposition (1f));
	}

	private void OnApplicationPause(bool pauseStatus) {
		// On resume the bar is hidden again, followed by the same delayed repositioning.
		if (!pauseStatus) {
			DisableSystemUI.DisableNavUI();
			StartCoroutine (scheduledReposition (1f));
		}
		Debug.Log ("Pausing app! " + pauseStatus);
	}

	private void OnApplicationFocus(bool focusStatus) {
		Debug.Log ("Application focus state changed: " + focusStatus);
		// Regaining focus hides the bar now and again 1 s later. Every focus change, gained or
		// lost, forces a garbage collection.
		if (focusStatus) {
			hideAndroidBottomBar ();
			StartCoroutine (scheduledHideBottomBar (1f));
		}
		System.GC.Collect ();
	}
}

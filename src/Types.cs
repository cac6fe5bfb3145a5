public enum GameState { MAIN_MENU, SELECT_CHAPTER, SELECT_MODE, SETTINGS, SHOP, MULTIPLAYER_CONNECTION, WAITING_FOR_START, COUNTING, PLAYING, PAUSED, WIN, LOST }

public enum Direction { NONE, LEFT, RIGHT }

public enum LevelType { NORMAL }

public enum GameType { CHAPTER, ENDLESS, MULTIPLAYER }

public enum VideoState { WATCH_TO_SKIP, WATCH_TO_EARN_100 }

public enum AchievementId { LEVELS10, LEVELS20, LEVELS40, LEVELS52, ALL_3_STARS, ALL_CHOPPERS }

public enum ChopperState { STANDING, FLYING, FALLING, DEAD, FINISHED, STOPPED }

public delegate void ActionWithBool(bool value);

public delegate void ActionWithFloat(float value);

public delegate void OnActionDone();

public delegate void OnMoneyPurchased(int money);

//an in-app product: value is the in-game money it buys, 0 for remove-ads
public class ProductToBuy {
	public string id;
	public int value;
	public string price; //the store's price

	public string getLabel() {
		return price;
	}
}

public class MultiplayerPlayer {
	public string playerName;
}

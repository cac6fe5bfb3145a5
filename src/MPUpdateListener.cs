//What the multiplayer controller tells the game
public interface MPUpdateListener {
	void UpdateReceived(string participantId, float posX, float posY, float speed, ChopperState state, int lastOpponentCollected);
	void onConfirmationReceived();
	void onConfirmationRefused();
	void onWantPlayMultiplayer(bool host);
	void LeftRoomConfirmed();
	void PlayerLeftRoom(string participantId);
	void notifyInvitationReceived(bool shouldaccept);
	void notifyInboxOpened();
}

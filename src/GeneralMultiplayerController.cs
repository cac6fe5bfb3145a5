using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Linq;

//Matches two players through the game services' rooms and carries the race's messages,
//encoded to bytes here and decoded on arrival
public class GeneralMultiplayerController : MonoBehaviour, RoomListener {
	public const byte UPDATE_MESSAGE = 1, CONFIRM_MESSAGE = 2, REFUSE_MESSAGE = 3;
	protected MPUpdateListener listener;
	protected ActionWithBool onMatch;
	protected Action onFailure;
	protected bool signedIn;
	protected bool quickMatch;

	public void initMultiplayerEngine(MPUpdateListener listener, ActionWithBool onMatch, Action onFailure, ActionWithFloat onProgress) {
		this.listener = listener;
		this.onMatch = onMatch;
		this.onFailure = onFailure;
		GameServices.listen (this);
	}

	public void signInToMultiplayer(Action ok, Action error) {
		GameServices.signIn (delegate(bool success) {
			signedIn = success;
			if (success) {
				ok ();
			} else {
				error ();
			}
		});
	}

	//quick: the first other player waiting; else an invitation the other accepts from the inbox
	public void startMatchMaking(bool quick) {
		if (!signedIn) {
			StartCoroutine (reportFailure ());
			return;
		}
		quickMatch = quick;
		if (quick) {
			GameServices.quickMatch ();
		} else {
			GameServices.invite ();
		}
	}

	//a failure is reported on the next frame, as the services' answers are
	IEnumerator reportFailure() {
		yield return null;
		onFailure ();
	}

	public void startMatchFromInbox() {
		listener.notifyInboxOpened ();
		quickMatch = false;
		GameServices.acceptInvitation ();
	}

	protected bool isHost() {
		return GameServices.me.room [0] == GameServices.me;
	}

	public string getHostId() {
		return GameServices.me.room [0].id;
	}

	public string getMyParticipantId() {
		return GameServices.me.id;
	}

	public MultiplayerPlayer getOpponentData() {
		MultiplayerPlayer opponent = new MultiplayerPlayer ();
		opponent.playerName = GameServices.me.room.First (p => p != GameServices.me).playerName;
		return opponent;
	}

	public void sendMyUpdate(float x, float y, float speed, ChopperState state, int mountainIndex) {
		MemoryStream stream = new MemoryStream ();
		BinaryWriter writer = new BinaryWriter (stream);
		writer.Write (UPDATE_MESSAGE);
		writer.Write (x);
		writer.Write (y);
		writer.Write (speed);
		writer.Write ((int)state);
		writer.Write (mountainIndex);
		GameServices.sendMessage (stream.ToArray ());
	}

	public void sendConfirmMessage() {
		GameServices.sendMessage (new byte[] { CONFIRM_MESSAGE });
	}

	public void sendRefuseMessage() {
		GameServices.sendMessage (new byte[] { REFUSE_MESSAGE });
	}

	public void leaveRoom() {
		GameServices.leaveRoom ();
	}

	public void onRoomConnected(bool success) {
		if (!success) {
			onFailure ();
		} else if (quickMatch) {
			onMatch (isHost ());
		} else {
			listener.onWantPlayMultiplayer (isHost ());
		}
	}

	public void onInvitationReceived() {
		listener.notifyInvitationReceived (true);
	}

	public void onMessageReceived(string senderId, byte[] data) {
		BinaryReader reader = new BinaryReader (new MemoryStream (data));
		byte type = reader.ReadByte ();
		if (type == UPDATE_MESSAGE) {
			listener.UpdateReceived (senderId, reader.ReadSingle (), reader.ReadSingle (), reader.ReadSingle (), (ChopperState)reader.ReadInt32 (), reader.ReadInt32 ());
		} else if (type == CONFIRM_MESSAGE) {
			listener.onConfirmationReceived ();
		} else if (type == REFUSE_MESSAGE) {
			listener.onConfirmationRefused ();
		}
	}

	public void onPeerLeft(string participantId) {
		listener.PlayerLeftRoom (participantId);
	}

	public void onLeftRoom() {
		listener.LeftRoomConfirmed ();
	}
}

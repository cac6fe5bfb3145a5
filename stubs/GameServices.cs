// Stand-in for the game services (sign-in, leaderboards, achievements, real-time rooms), a sign-in and
// game server that is not rebuilt: sign-in succeeds; each device's scores and achievements are kept
// in memory and printed when their screen is shown; rooms pair two players of this process (the
// first waiting is host), carry invitations and relay byte messages between the two participants.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public interface RoomListener {
	void onRoomConnected(bool success);
	void onInvitationReceived();
	void onMessageReceived(string senderId, byte[] data);
	void onPeerLeft(string participantId);
	void onLeftRoom();
}

//one player, on one device
public class GameServices {
	static List<GameServices> players = new List<GameServices>(), waiting = new List<GameServices>();
	static List<List<GameServices>> invitations = new List<List<GameServices>>();

	public const float CONNECT_TIME = 2; //seconds for a room's players to connect
	public string id, playerName;
	public List<GameServices> room;
	World world;
	RoomListener listener;
	bool signedIn;
	Dictionary<string, float> scores = new Dictionary<string, float>();
	List<string> achievements = new List<string>();

	public static GameServices me {
		get { return World.current.get<GameServices>(); }
	}

	//a new process: no one is signed in or waiting
	public static void reset() {
		players.Clear();
		waiting.Clear();
		invitations.Clear();
	}

	void post(Action<RoomListener> message, float delay = 0) {
		world.post(() => message(listener), delay);
	}

	public static void listen(RoomListener listener) {
		me.listener = listener;
		me.world = World.current;
	}

	public static void signIn(Action<bool> done) {
		GameServices p = me;
		p.world = World.current;
		p.id = "player-" + p.world.name;
		p.playerName = "PILOT " + p.world.name;
		p.signedIn = true;
		if (!players.Contains(p))
			players.Add(p);
		World.print("signed in as " + p.playerName);
		p.world.post(() => done(true));
	}

	public static void reportScore(string board, float value) {
		me.scores[board] = value;
		World.print("score " + value + " sent to " + board);
	}

	public static void unlockAchievement(string achievement) {
		if (!me.achievements.Contains(achievement))
			me.achievements.Add(achievement);
		World.print("achievement unlocked: " + achievement);
	}

	public static void showLeaderboard(string board) {
		float value;
		World.print("leaderboard " + board + ": " + (me.scores.TryGetValue(board, out value) ? me.playerName + " " + value : "empty"));
	}

	public static void showAchievements() {
		World.print("achievements: " + (me.achievements.Count > 0 ? String.Join(", ", me.achievements) : "none"));
	}

	public static void quickMatch() {
		GameServices p = me;
		GameServices other = waiting.FirstOrDefault(w => w != p);
		if (!p.signedIn) {
			p.post(l => l.onRoomConnected(false));
		} else if (other == null) {
			if (!waiting.Contains(p))
				waiting.Add(p);
		} else {
			waiting.Remove(other);
			connect(new List<GameServices> { other, p });
		}
	}

	public static void invite() {
		GameServices p = me;
		if (!p.signedIn) {
			p.post(l => l.onRoomConnected(false));
			return;
		}
		invitations.Add(new List<GameServices> { p });
		foreach (GameServices other in players.Where(o => o != p))
			other.post(l => l.onInvitationReceived());
	}

	//the inbox: accepts the first invitation from another player
	public static void acceptInvitation() {
		GameServices p = me;
		List<GameServices> found = invitations.FirstOrDefault(r => r[0] != p);
		if (!p.signedIn || found == null) {
			p.post(l => l.onRoomConnected(false));
			return;
		}
		invitations.Remove(found);
		found.Add(p);
		connect(found);
	}

	static void connect(List<GameServices> room) {
		foreach (GameServices p in room) {
			p.room = room;
			p.post(l => l.onRoomConnected(true), CONNECT_TIME);
		}
	}

	public static void sendMessage(byte[] data) {
		GameServices p = me;
		if (p.room != null)
			foreach (GameServices other in p.room.Where(o => o != p))
				other.post(l => l.onMessageReceived(p.id, (byte[])data.Clone()));
	}

	public static void leaveRoom() {
		GameServices p = me;
		waiting.Remove(p);
		invitations.RemoveAll(r => r[0] == p);
		if (p.room == null)
			return;
		p.room.Remove(p);
		foreach (GameServices other in p.room)
			other.post(l => l.onPeerLeft(p.id));
		p.room = null;
		p.post(l => l.onLeftRoom());
	}
}

/*
 * Runs two devices, A and B, on one Host; script lines that start with B go to device B. Covers
 * sign-in, the quick race, race syncing, invitations with confirm, refuse and timeout, and leaving
 * a race. QUICK_RACE starts a matched race on both devices. INVITATION has A invite B, who accepts
 * from the inbox. PICK flies to one victim, so three PICKs reach the 3/3 target.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Play;

public class MultiplayerTests {
	public static readonly string[] QUICK_RACE = { "tap playMultiplayer", "B tap playMultiplayer", "wait 0.5", "tap quickRace", "B tap quickRace", "wait 6" };
	public static readonly string[] INVITATION = { "B wait 0.1", "tap playMultiplayer", "wait 0.5", "tap findOpponent", "wait 0.5", "B tap openInbox", "wait 3" };
	public static readonly string[] PICK = { "hold RightArrow 1", "wait 0.8" };

	/// <summary>
	/// Points World.current at the device's world before GameObject.Find, so the lookup searches
	/// that device's objects. Returns null when no object has that name, which the leaving test
	/// relies on.
	/// </summary>
	static T find<T>(Device device, string name) where T : class {
		World.current = device.world;
		GameObject found = GameObject.Find(name);
		return found == null ? null : found.GetComponent<T>();
	}

	[Fact]
	public void Signing_in_shows_the_options_and_matching_before_shows_the_problem() {
		// Tapping quickRace before signing in logs the connection problem; the later
		// playMultiplayer then connects, as the label order below shows.
		Host host = run("tap quickRace", "wait 0.5", "tap playMultiplayer", "wait 0.5");
		List<string> log = host.A.world.log;
		Assert.Contains("connectionLabel: CONNECTION PROBLEM", log);
		Assert.True(log.IndexOf("connectionLabel: CONNECTION PROBLEM") < log.IndexOf("connectionLabel: CONNECTING..."));
		Assert.True(log.IndexOf("connectionLabel: CONNECTING...") < log.IndexOf("connectionLabel: CONNECTED"));
		Assert.Contains("multiplayerOptions shown", log);
	}

	[Fact]
	public void Quick_race_counts_down_and_the_first_to_the_target_wins() {
		Host host = run(QUICK_RACE);
		foreach (Device device in new[] { host.A, host.B }) {
			Assert.Contains("connectionLabel: OPPONENT READY", device.world.log);
			Assert.Contains("countLabel: GO!", device.world.log);
		}
		// Three picks reach 3/3 on A first. B then sees the opponent's count and the lost title,
		// and the opponent chopper can no longer move.
		List<string> won = host.more(Play.repeat(3, PICK));
		Assert.Contains("pointsLabel: 3/3", won);
		Assert.Contains("multiplayerResultLabel: YOU WON!", won);
		Assert.Contains("score 1 sent to multiplayer-wins", won);
		Assert.Contains("opponentPointsLabel: 3/3", host.B.world.log);
		Assert.Contains("titleLabel: UPS...", host.B.world.log);
		Assert.Contains("hintLabel: OPPONENT FINISHED", host.B.world.log);
		Assert.False(find<Chopper>(host.B, "opponentChopper(Clone)").canMove());
	}

	[Fact]
	public void Race_messages_move_the_opponent_and_count_each_mountain_once() {
		Host host = run(QUICK_RACE);
		TwoPlayerEndlessLevel level = find<TwoPlayerEndlessLevel>(host.A, "race(Clone)");
		// victimPlaces is a private instance field of ChopperLevel, so reflection reads it to
		// check that both devices hold the same mountain list.
		FieldInfo mountains = typeof(ChopperLevel).GetField("victimPlaces", BindingFlags.NonPublic | BindingFlags.Instance);
		Assert.Equal((List<Vector3>)mountains.GetValue(level), (List<Vector3>)mountains.GetValue(find<ChopperLevel>(host.B, "race(Clone)")));
		// -1 means no mountain has been collected yet; after one pick, and a second for the race
		// message to reach B, it is 0.
		Assert.Equal(-1, level.getPrevMountainCollectedIndex());
		host.more(PICK);
		host.more("wait 1");
		Assert.Equal(0, level.getPrevMountainCollectedIndex());
		Assert.Contains("opponentPointsLabel: 1/3", host.B.world.log);
		// B counts the single pick once and never reaches 2/3.
		Assert.DoesNotContain("opponentPointsLabel: 2/3", host.B.world.log);
		Vector3 mine = find<Chopper>(host.A, "raceChopper(Clone)").transform.position;
		Vector3 seen = find<Chopper>(host.B, "opponentChopper(Clone)").transform.position;
		// Only x and y are compared: B draws the opponent chopper where A's chopper is.
		Assert.Equal(mine.x, seen.x);
		Assert.Equal(mine.y, seen.y);
	}

	[Fact]
	public void Invitation_asks_both_and_the_race_starts_when_both_confirm() {
		Host host = run(INVITATION);
		Assert.Contains("invitationSign shown", host.B.world.log);
		Assert.Contains("invitationSign hidden", host.B.world.log);
		Assert.Contains("confirmLabel: PLAY WITH    PILOT B?", host.A.world.log);
		Assert.Contains("confirmLabel: PLAY WITH    PILOT A?", host.B.world.log);
		// A confirming alone only waits; the countdown starts once B confirms too.
		List<string> waiting = host.more("tap confirmMultiplayer", "wait 1");
		Assert.Contains("confirmLabel: WAITING FOR OPPONENT...", waiting);
		Assert.DoesNotContain("countLabel: 3", waiting);
		Assert.Contains("countLabel: 3", host.more("B tap confirmMultiplayer", "wait 1"));
		Assert.Contains("countLabel: 3", host.B.world.log);
	}

	[Fact]
	public void Either_side_may_confirm_first() {
		Host host = run(INVITATION);
		// In reverse order, B confirms first and waits, and A's confirm starts the countdown on
		// both devices.
		host.more("B tap confirmMultiplayer", "wait 1");
		Assert.DoesNotContain("countLabel: 3", host.B.world.log);
		Assert.Contains("countLabel: 3", host.more("tap confirmMultiplayer", "wait 1"));
		Assert.Contains("countLabel: 3", host.B.world.log);
	}

	[Fact]
	public void Refusing_tells_the_other_and_both_leave_without_the_main_menu() {
		Host host = run(INVITATION);
		// B refusing shows the refusal on A, both devices leave the room, and neither returns to
		// the main menu.
		List<string> refused = host.more("tap confirmMultiplayer", "B tap refuseMultiplayer", "wait 1");
		Assert.Contains("confirmLabel: OPPONENT REFUSED", refused);
		Assert.Contains("Left room confirmed", refused);
		Assert.DoesNotContain("mainMenuPanel shown", refused);
		Assert.Contains("Left room confirmed", host.B.world.log);
	}

	[Fact]
	public void Unanswered_confirmation_times_out_after_thirty_seconds_and_back_returns() {
		Host host = run(INVITATION);
		// At 29 seconds the confirmation is still open; by 31 seconds it counts as refused.
		Assert.DoesNotContain("confirmLabel: OPPONENT REFUSED", host.more("tap confirmMultiplayer", "wait 29"));
		List<string> timedOut = host.more("wait 2");
		Assert.Contains("confirmLabel: OPPONENT REFUSED", timedOut);
		Assert.Contains("Left room confirmed", timedOut);
		host.more("B tap backFromConfirmToGame");
		// The log is searched from the last confirm-panel hide, so only the panel shown after
		// backing out counts.
		Assert.Contains("multiplayerPanel shown", host.B.world.log.Skip(host.B.world.log.LastIndexOf("confirmPanel hidden")));
	}

	[Fact]
	public void Leaving_the_race_returns_to_the_menu_and_removes_the_opponent_on_the_other_device() {
		Host host = run(QUICK_RACE);
		Assert.NotNull(find<Chopper>(host.A, "opponentChopper(Clone)"));
		host.more("B tap backFromMultiplayer", "wait 1");
		// After B leaves, its main menu shows after the leaving line, and A removes its opponent
		// chopper, so find returns null.
		Assert.Contains("mainMenuPanel shown", host.B.world.log.Skip(host.B.world.log.LastIndexOf("LEaving multiplayer")));
		Assert.Null(find<Chopper>(host.A, "opponentChopper(Clone)"));
	}
}

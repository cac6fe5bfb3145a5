/*
 * Exercises endless mode, the leaderboard and achievement screens, sharing and gameplay recording,
 * checking device A's log after scripted input. PICK_TWO_AND_SINK is a fixed flight that rescues
 * two people and then crashes into the water. MISS_THE_FIRST loses the first victim and ends with
 * zero points.
 */
using System.Collections.Generic;
using Xunit;
using static Play;

public class EndlessTests {
	public static readonly string[] PICK_TWO_AND_SINK = { "hold RightArrow 1", "wait 0.8", "hold RightArrow 1", "wait 3" };
	public static readonly string[] MISS_THE_FIRST = { "hold LeftArrow 1", "hold RightArrow 3", "wait 1" };

	[Fact]
	public void Endless_runs_count_points_pay_money_and_keep_the_best() {
		Host host = runAll(new[] { "tap skipAd", "tap playEndless", "wait 1" }, PICK_TWO_AND_SINK);
		foreach (string line in new[] { "titleLabel: ENDLESS", "Camera moving", "pointsLabel: 2", "Chopper crashed into the water",
			"endlessPointsLabel: POINTS 2", "endlessBestLabel: BEST 2", "endlessMoneyLabel: $0 +4", "moneyLabel: $4", "score 2 sent to endless" })
			Assert.Contains(line, host.A.world.log);
		// Space restarts endless from its result screen. A zero-point run pays nothing and sends
		// no score, since 2 stays the best.
		List<string> worse = host.more(new[] { "key Space", "wait 1" }, MISS_THE_FIRST);
		Assert.Contains("HANDLE LOST VICTIM", worse);
		Assert.Contains("endlessPointsLabel: POINTS 0", worse);
		Assert.Contains("endlessMoneyLabel: $4 +0", worse);
		Assert.DoesNotContain(worse, l => l.StartsWith("score") || l.StartsWith("endlessBestLabel"));
	}

	[Fact]
	public void Boards_and_achievements_show_what_was_reported() {
		// On a fresh Host nothing has been reported, so every board is empty; the current board
		// names level1 before any level is played.
		Host host = run("tap showAchievements", "tap showEndlessLeaderboard", "tap showCurrentLeaderboard");
		Assert.Contains("achievements: none", host.A.world.log);
		Assert.Contains("leaderboard endless: empty", host.A.world.log);
		Assert.Contains("leaderboard level1: empty", host.A.world.log);
		// An endless run on the same Host reports 2, which the board lists under the signed-in
		// pilot name.
		List<string> shown = host.more(new[] { "tap playEndless", "wait 1" }, PICK_TWO_AND_SINK, new[] { "tap showEndlessLeaderboard" });
		Assert.Contains("leaderboard endless: PILOT A 2", shown);
	}

	[Fact]
	public void Sharing_with_recording_off_hands_on_the_level_or_the_points() {
		// With recording switched off, sharing opens a share link whose text names the finished
		// level; after endless, the text names the points.
		Host host = runAll(new[] { "tap switchRecordingOff" }, OPEN_LEVEL1, FLY_LEVEL1, new[] { "tap shareLastRecording" });
		Assert.Contains(host.A.world.log, l => l.StartsWith("open https://example.com/share?text=I%20reached%20level%201%20"));
		List<string> endless = host.more(new[] { "tap playEndless", "wait 1" }, PICK_TWO_AND_SINK, new[] { "tap shareLastRecording" });
		Assert.Contains(endless, l => l.StartsWith("open https://example.com/share?text=I%20rescued%202%20people"));
		Assert.DoesNotContain("recording started", host.A.world.log);
	}

	[Fact]
	public void Recording_runs_from_the_level_to_after_its_end_and_stops_once() {
		// Recording stops only some time after the finish: the stop line is missing from the
		// finish log until three more seconds pass.
		Host host = runAll(OPEN_LEVEL1, FLY_LEVEL1);
		Assert.Contains("recording started", host.A.world.log);
		Assert.Contains(host.A.world.log, l => l.StartsWith("recording content: Finished FIRST FLIGHT in 3:"));
		Assert.Contains("recordingThumbnail shown", host.A.world.log);
		Assert.DoesNotContain("recording stopped", host.A.world.log);
		Assert.Contains("recording stopped", host.more("wait 3"));
		// The crash run shares before that delay ends, and the single stop line shows the
		// recording is stopped exactly once across sharing and the later wait.
		List<string> crash = host.more("tap playAgain", "wait 1.5", "hold RightArrow 1", "wait 2.1", "tap shareLastRecording", "wait 2");
		Assert.Contains("recording content: Stunning crash on FIRST FLIGHT!", crash);
		Assert.Contains("recording sharing screen shown", crash);
		Assert.Single(crash, l => l == "recording stopped");
		// Switching recording off before the restart keeps that run unrecorded, while the
		// community button still opens its screen.
		List<string> off = host.more("tap switchRecordingOff", "tap playAgain", "wait 1.5", "tap openEveryplay");
		Assert.Contains("recordingLabel: RECORDING OFF", off);
		Assert.DoesNotContain("recording started", off);
		Assert.Contains("recording community shown", off);
	}
}

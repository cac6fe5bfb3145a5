/*
 * Drives chapter mode through scripted taps, keys and waits on one Host and checks what device A
 * logged. It covers map navigation, locked levels, winning, stars and money, losing, ads and
 * skipping a level by video. Each test builds its script from the shared sequences in Play.
 * host.more runs more lines on the same Host and returns only the lines they added. So money,
 * stars and best times carry over between runs, while later assertions see only the latest step.
 */
using System.Collections.Generic;
using Xunit;
using static Play;

public class ChapterTests {
	[Fact]
	public void Menu_chopper_tap_shows_the_map_and_escape_returns_to_the_menu() {
		// The ad panel appears at launch (see StartTests), so scripts tap skipAd before anything
		// else.
		Host host = run("tap skipAd", "tap handleMainMenuTap", "wait 1");
		Assert.Contains("levelsPanel shown", host.A.world.log);
		Assert.Contains("Map chopper on level 1", host.A.world.log);
		// Only lines logged after the escape are checked, so the mainMenuPanel shown at launch
		// cannot satisfy these assertions.
		List<string> back = host.more("key Escape", "wait 1");
		Assert.Contains("levelsMap hidden", back);
		Assert.Contains("mainMenuPanel shown", back);
		Assert.Contains("play chopperEngine", back);
	}

	[Fact]
	public void Locked_level_plays_the_locked_sound_and_an_unlocked_one_starts() {
		// levelPressed 2 is the third level, still locked on a fresh start; index 0 is level1,
		// FIRST FLIGHT.
		Host host = run("tap skipAd", "tap playChapters", "wait 1", "tap levelPressed 2", "wait 1");
		Assert.Contains("play lockedClip", host.A.world.log);
		Assert.DoesNotContain("Starting chapter!", host.A.world.log);
		// The locked tap leaves the map open, so the first level can be tapped right after it.
		List<string> started = host.more("tap levelPressed 0", "wait 1");
		Assert.Contains("titleLabel: FIRST FLIGHT", started);
		Assert.Contains("tutorial shown", started);
	}

	[Fact]
	public void Picking_up_the_victim_and_landing_on_the_base_wins() {
		// Winning level1 also unlocks level2, whose line drops its LOCKED marker to read "level2:
		// 2".
		List<string> log = runAll(OPEN_LEVEL1, FLY_LEVEL1).A.world.log;
		foreach (string line in new[] { "play pointClip", "pointsLabel: 1/1", "play collectedAllClip", "highlight shown", "play victoryClip",
			"finishPanel shown", "finishStarsLabel: ***", "finishMoneyLabel: $0 +16", "moneyLabel: $16", "level1: 1 ***", "level2: 2" })
			Assert.Contains(line, log);
		Assert.Contains(log, l => l.StartsWith("score 3.") && l.EndsWith(" sent to level1"));
	}

	[Fact]
	public void Finish_money_follows_stars_and_best_time() {
		// slow and slower add idle waits of 5 and 10 before the flight, so the finish time grows
		// and fewer stars are earned; again restarts the same level.
		string[] slow = { "key RightArrow", "wait 5" }, slower = { "key RightArrow", "wait 10" }, again = { "tap playAgain", "wait 1" };
		Host host = runAll(OPEN_LEVEL1, slow, FLY_LEVEL1);
		Assert.Contains("finishStarsLabel: **", host.A.world.log);
		Assert.Contains("finishMoneyLabel: $0 +13", host.A.world.log); //7 for 2 stars, 6 for the first time
		// The same Host keeps the money, so the second finish starts from the $13 earned by the
		// first.
		List<string> faster = host.more(again, FLY_LEVEL1);
		Assert.Contains("finishStarsLabel: ***", faster);
		Assert.Contains("finishMoneyLabel: $13 +9", faster); //10 - 7 for one star more, 6 for the new best time
		// $22 is 13 + 9 from the two earlier finishes; this run misses the best time, so it sends
		// no score.
		List<string> slowest = host.more(again, slower, FLY_LEVEL1);
		Assert.Contains("finishStarsLabel: *", slowest);
		Assert.Contains("finishMoneyLabel: $22 +2", slowest); //1 + 20% of 4, no best time
		Assert.DoesNotContain(slowest, l => l.StartsWith("finishBestLabel") || l.StartsWith("score"));
	}

	[Fact]
	public void All_levels_with_three_stars_unlock_the_achievement() {
		// After level1, Space moves on to the next level, and each later level is flown with its
		// own hold sequence to earn three stars.
		Host host = runAll(OPEN_LEVEL1, FLY_LEVEL1, new[] { "key Space", "wait 3", "tap levelPressed 1", "wait 1",
			"hold RightArrow 2", "hold LeftArrow 2", "wait 3.5", "key Space", "wait 3", "tap levelPressed 2", "wait 1",
			"hold LeftArrow 1", "hold RightArrow 1", "wait 2", "tap showAchievements" });
		Assert.Contains("level3: 3 ***", host.A.world.log);
		Assert.Contains("achievement unlocked: all_3_stars", host.A.world.log);
		Assert.Contains("achievements: all_3_stars", host.A.world.log);
	}

	[Fact]
	public void Sinking_loses_and_after_more_than_five_losses_a_video_is_offered() {
		Host host = runAll(OPEN_LEVEL1, CRASH);
		foreach (string line in new[] { "Chopper crashed into the water", "play lostClip", "lostPanel shown", "lostBestLabel: BEST ?" })
			Assert.Contains(line, host.A.world.log);
		// A level never finished offers no next button and shows an unknown best, unlike the
		// lost-panel test below.
		Assert.DoesNotContain("nextButton shown", host.A.world.log);
		// Five more retry-and-crash rounds make six losses in all, past five, which brings up the
		// skip-video button.
		List<string> later = host.more(Play.repeat(5, RETRY_AND_CRASH));
		Assert.Contains("skipVideoButton shown", later);
		Assert.Equal(3, host.A.world.log.FindAll(l => l == "interstitial ad shown").Count); //every second loss
	}

	[Fact]
	public void Lost_panel_offers_next_and_the_best_time_of_a_finished_level() {
		Host host = runAll(OPEN_LEVEL1, FLY_LEVEL1);
		// Crashing after a finished run shows the next button and the earlier finish time as the
		// best.
		List<string> lost = host.more(new[] { "tap playAgain", "wait 1" }, CRASH);
		Assert.Contains("nextButton shown", lost);
		Assert.Contains(lost, l => l.StartsWith("lostBestLabel: BEST 3:"));
	}

	[Fact]
	public void Space_after_a_finish_moves_to_the_next_level_and_escape_after_a_loss_returns() {
		Host host = runAll(OPEN_LEVEL1, FLY_LEVEL1, new[] { "key Space", "wait 3" });
		Assert.Contains("Map chopper on level 2", host.A.world.log);
		// levelPressed 1 opens the second level, as its title shows; Escape from the lost panel
		// goes straight to the main menu.
		List<string> back = host.more(new[] { "tap levelPressed 1", "wait 1" }, CRASH, new[] { "key Escape", "wait 1" });
		Assert.Contains("titleLabel: UP THE HILL", back);
		Assert.Contains("lostPanel hidden", back);
		Assert.Contains("mainMenuPanel shown", back);
	}

	[Fact]
	public void Watching_the_video_skips_the_level() {
		// Six losses are needed before watchToSkip is offered, as in the sinking test above.
		Host host = runAll(OPEN_LEVEL1, CRASH, Play.repeat(5, RETRY_AND_CRASH));
		// Skipping unlocks level2 and moves the map chopper on, just as winning level1 does.
		List<string> skipped = host.more("tap watchToSkip", "wait 3");
		Assert.Contains("video played to the end", skipped);
		Assert.Contains("level2: 2", skipped);
		Assert.Contains("Map chopper on level 2", skipped);
	}
}

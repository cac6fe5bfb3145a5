/*
 * Checks the menus: the launch ad, settings, shop, in-app store, free cash and rate offers, and
 * pause, quit and focus handling. Tests that check state across launches give each new Host the
 * same prefs path from newPrefs, so what one launch saves, the next one loads. The other tests
 * start from Play.run or a bare Host and look only at one session.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using static Play;

public class MenuTests {
	public static readonly string[] VISIT_MAP = { "tap playChapters", "wait 1", "key Escape", "wait 1" };

	/// <summary>
	/// Returns a unique temp path with no file at it. GetTempFileName creates an empty file, and
	/// deleting it means the first Host finds no saved prefs at all, rather than an empty file.
	/// </summary>
	static string newPrefs() {
		string path = Path.GetTempFileName();
		File.Delete(path);
		return path;
	}

	[Fact]
	public void Main_menu_ad_shows_on_three_launches_and_install_stops_it() {
		string prefs = newPrefs();
		// Three launches sharing one prefs file each show the ad; the fourth launch does not.
		for (int launch = 0; launch < 3; launch++) {
			Host host = new Host(prefs);
			Assert.Contains("adPanel shown", host.A.world.log);
			Assert.Contains("adPanel hidden", host.more("tap skipAd"));
		}
		Assert.DoesNotContain("adPanel shown", new Host(prefs).A.world.log);
		// A fresh prefs path starts the count over; tapping showSoccer opens a store page and
		// stops the launch ad from the next start on.
		prefs = newPrefs();
		List<string> installed = new Host(prefs).more("tap showSoccer");
		Assert.Contains("open https://play.google.com/store/apps/details?id=com.example.soccerhit", installed);
		Assert.Contains("bottomButtons shown", installed);
		Assert.DoesNotContain("adPanel shown", new Host(prefs).A.world.log);
	}

	[Fact]
	public void Settings_switch_music_and_sound_and_only_confirm_keeps_them() {
		string prefs = newPrefs();
		Host host = new Host(prefs);
		// Music starts on, so the label first reads MUSIC ON before it switches.
		List<string> settings = host.more("tap showSettings", "tap switchMusicOff", "tap switchSoundOff");
		Assert.Contains("musicLabel: MUSIC ON", settings);
		Assert.Contains("musicLabel: MUSIC OFF", settings);
		Assert.Contains("soundLabel: SOUND OFF", settings);
		// The menu's audio source is checked directly, so the switch is shown to change real
		// playback, not just the label.
		Assert.False(host.A.engine.guiController.audio.isPlaying);
		host.more("tap switchMusicOn");
		Assert.True(host.A.engine.guiController.audio.isPlaying);
		// hideSettings drops the change, so the next launch still plays the main music. Only
		// confirmSettings saves music and sound off, and the launch after that plays neither the
		// music nor the level-select sound.
		host.more("tap switchMusicOff", "tap hideSettings");
		Assert.Contains("play mainMusic", new Host(prefs).A.world.log);
		new Host(prefs).more("tap showSettings", "tap switchMusicOff", "tap switchSoundOff", "tap confirmSettings");
		Host next = new Host(prefs);
		Assert.DoesNotContain("play mainMusic", next.A.world.log);
		Assert.DoesNotContain("play selectedClip", next.more("tap playChapters", "wait 1", "tap levelPressed 0", "wait 1"));
	}

	[Fact]
	public void Shop_buys_with_money_enough_and_selects_the_chopper() {
		// Starting with $0, the $50 chopper cannot be bought and the locked sound plays.
		Host host = run("tap skipAd", "tap showShop", "tap buyChopper 1");
		Assert.Contains("shopLabels1: $50", host.A.world.log);
		Assert.Contains("play lockedClip", host.A.world.log);
		// A cash video pays $100, enough for chopper 1 at $50; selecting it closes the shop and
		// switches the engine sound.
		List<string> bought = host.more("tap cashVideo", "wait 0.5", "tap buyChopper 1", "tap selectChopper 1", "wait 0.5");
		foreach (string line in new[] { "moneyLabel: $100", "play boughtClip", "moneyLabel: $50", "shopLabels1: OWNED", "shopPanel hidden", "play fastChopperEngine" })
			Assert.Contains(line, bought);
		// Another $100 video pays for chopper 2, and owning every chopper unlocks the achievement;
		// the selected chopper keeps its engine sound inside a level.
		List<string> all = host.more("tap cashVideo", "wait 0.5", "tap showShop", "tap buyChopper 2");
		Assert.Contains("achievement unlocked: all_choppers", all);
		Assert.Contains("play fastChopperEngine", host.more("tap playChapters", "wait 1", "tap levelPressed 0", "wait 1", "key RightArrow"));
	}

	[Fact]
	public void Unpaid_store_fails_purchases_and_restores_nothing() {
		// The store is unpaid by default: product1 fails, removing ads fails, restore finds no
		// products, and no money is added.
		Host host = run("tap skipAd", "tap getMoreMoney", "tap product1", "wait 2", "tap removeAds", "wait 0.5",
			"tap restoreTransactions", "wait 0.5", "tap backFromInApps");
		foreach (string line in new[] { "inAppsPanel shown", "purchase cash_1000: unpaid", "inAppsProgressLabel: OPERATION FAILED, PLEASE, TRY LATER",
			"inAppsProgress hidden", "removeAdsLabel: TRY AGAIN LATER...", "removeAdsLabel: NO PRODUCTS FOUND", "inAppsPanel hidden" })
			Assert.Contains(line, host.A.world.log);
		Assert.DoesNotContain("moneyLabel: $1000", host.A.world.log);
	}

	[Fact]
	public void Paid_store_adds_money_and_removing_ads_stops_them() {
		Host host = new Host();
		// World.current is pointed at this Host's world before the store is switched to paid, the
		// same way find in MultiplayerTests sets it before a lookup.
		World.current = host.A.world;
		Billing.store.paid = true;
		List<string> paid = host.more("tap skipAd", "tap product1", "wait 0.5", "tap removeAds", "wait 0.5", "tap restoreTransactions", "wait 0.5");
		Assert.Contains("moneyLabel: $1000", paid);
		Assert.Contains("inAppsProgressLabel: MONEY PUCHASED!\nYOU HAVE\n$1000 MORE", paid);
		Assert.Contains("removeAdsLabel: ADS REMOVED!", paid);
		Assert.Contains("removeAdsLabel: RESTORE DONE", paid);
		// With ads removed, two losses (CRASH, then RETRY_AND_CRASH) show no interstitial, where
		// chapter play shows one every second loss.
		Assert.DoesNotContain("interstitial ad shown", host.more(OPEN_LEVEL1, CRASH, RETRY_AND_CRASH));
	}

	[Fact]
	public void Free_cash_offer_on_the_third_menu_visit_and_videos_pay_100() {
		// skipAd plus two map visits bring the third menu visit, where the free cash button
		// appears.
		Host host = runAll(new[] { "tap skipAd" }, VISIT_MAP, VISIT_MAP);
		Assert.Contains("getMoreCashButton shown", host.A.world.log);
		List<string> paid = host.more("tap cashVideo", "wait 0.5");
		Assert.Contains("video played to the end", paid);
		Assert.Contains("moneyLabel: $100", paid);
		Assert.Contains("getMoreCashButton hidden", paid);
		// The same video offer inside the in-app panel pays another $100 and closes the panel.
		List<string> again = host.more("tap getMoreMoney", "tap watchVideo", "wait 0.5");
		Assert.Contains("moneyLabel: $200", again);
		Assert.Contains("inAppsPanel hidden", again);
	}

	[Fact]
	public void Rate_button_on_even_menu_visits_until_rated() {
		// One map visit makes the second, even, menu visit, so the rate button shows; after
		// rating, two more visits never show it.
		Host host = runAll(new[] { "tap skipAd" }, VISIT_MAP);
		Assert.Contains("rateButton shown", host.A.world.log);
		List<string> rated = host.more("tap rateGame");
		Assert.Contains("open https://play.google.com/store/apps/details?id=com.example.chopper", rated);
		Assert.Contains("rateButton hidden", rated);
		Assert.DoesNotContain("rateButton shown", host.more(Play.repeat(2, VISIT_MAP)));
	}

	[Fact]
	public void P_pauses_the_timer_escape_quits_and_focus_replaces_the_bottom_buttons() {
		// P pauses mid-flight, so no time label updates while paused; a second P resumes the
		// updates.
		Host host = runAll(OPEN_LEVEL1, new[] { "key RightArrow", "wait 1", "key P" });
		Assert.DoesNotContain(host.more("wait 1"), l => l.StartsWith("timeLabel"));
		Assert.Contains(host.more("key P", "wait 1"), l => l.StartsWith("timeLabel"));
		// Escape on the main menu quits.
		Assert.Contains("quit", run("tap skipAd", "key Escape").A.world.log);
		// Screen.width is static and test parallelization is disabled, so it is set to 800 only
		// around the focus lines and then restored to 1280; the buttons land at 400, the middle of
		// an 800-wide screen.
		Screen.width = 800;
		List<string> focused = host.more("focus true", "pause false");
		Screen.width = 1280;
		Assert.Contains("navigation bar hidden", focused);
		Assert.Contains("Bottom buttons placed at 400, 40", focused);
	}
}

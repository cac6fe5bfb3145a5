/*
 * Runs an empty script and checks device A's launch: the menu, music, level locks, store products,
 * sign-in and recording support. The levels are listed before the product prices, sign-in follows
 * the prices, and the community button comes last.
 */
using System.Collections.Generic;
using Xunit;

public class StartTests {
	[Fact]
	public void Empty_script_shows_main_menu_then_products_sign_in_and_community() {
		List<string> log = Play.run().A.world.log;
		foreach (string line in new[] { "adPanel shown", "play mainMusic", "play chopperEngine", "mainMenuPanel shown", "moneyLabel: $0",
			"level1: 1", "level2: 2 LOCKED", "productMoneyLabels0: $1000", "productPriceLabels0: $0.99", "signed in as PILOT A",
			"Recording supported!", "everyplayButton shown" })
			Assert.Contains(line, log);
		Assert.True(log.IndexOf("level3: 3 LOCKED") < log.IndexOf("productPriceLabels2: $4.99"));
		Assert.True(log.IndexOf("productPriceLabels2: $4.99") < log.IndexOf("signed in as PILOT A"));
		Assert.True(log.IndexOf("signed in as PILOT A") < log.IndexOf("everyplayButton shown"));
	}
}

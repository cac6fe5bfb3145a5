using System.Collections.Generic;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

//runs the start (host/) on a script, as `dotnet run --project host` does, and reads what the screens showed
public static class Play {
	public static readonly string[] OPEN_LEVEL1 = { "tap skipAd", "tap playChapters", "wait 1", "tap levelPressed 0", "wait 1" };
	public static readonly string[] FLY_LEVEL1 = { "hold RightArrow 1", "hold LeftArrow 1", "wait 2" };
	public static readonly string[] CRASH = { "hold RightArrow 1", "wait 3" };
	public static readonly string[] RETRY_AND_CRASH = { "key Space", "wait 1", "hold RightArrow 1", "wait 3" };

	public static Host run(params string[] lines) {
		Host host = new Host();
		host.script(lines);
		return host;
	}

	public static Host runAll(params string[][] parts) {
		return run(parts.SelectMany(p => p).ToArray());
	}

	//what device A showed while these lines ran
	public static List<string> more(this Host host, params string[] lines) {
		int seen = host.A.world.log.Count;
		host.script(lines);
		return host.A.world.log.Skip(seen).ToList();
	}

	public static List<string> more(this Host host, params string[][] parts) {
		return host.more(parts.SelectMany(p => p).ToArray());
	}

	public static string[] repeat(int times, params string[][] lines) {
		return Enumerable.Repeat(lines.SelectMany(l => l), times).SelectMany(l => l).ToArray();
	}
}

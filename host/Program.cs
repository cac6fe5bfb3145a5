// The start: does Unity's part for the game. It builds the scene as Unity would load it, runs frames
// (30 a second) and follows a script, one command a line: tap METHOD [ARG...], key KEY,
// hold KEY[+KEY] SECONDS, wait SECONDS, focus true|false, pause true|false; # starts a comment, and a
// line starting "B " goes to a second device in the same process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

//one phone with the game's scene loaded
public class Device {
	/// <summary>
	/// The scene this device runs in; Host.run makes it World.current before each of this device's
	/// commands.
	/// </summary>
	public World world;
	public GameEngine engine;

	/// <summary>
	/// Builds the manager and its prefabs first, then the engine and what it points to, with
	/// wire(engine) last so only fields still null get generated objects.
	/// </summary>
	public Device(string name, string prefsPath, bool echo, KeyCode left, KeyCode right) {
		world = new World(name, prefsPath);
		world.echo = echo;
		GameManager manager = new GameObject("GameManager").AddComponent<GameManager>();
		// Victims are offsets from each level's base: level1 has one 3 units right and 2 up,
		// level3 one to the left.
		manager.levels = new[] {
			level<ChopperLevel>("level1", "FIRST FLIGHT", "HOLD LEFT OR RIGHT TO FLY", new Vector3(3, 2, 0)),
			level<ChopperLevel>("level2", "UP THE HILL", "HOLD ON TO CLIMB", new Vector3(3, 2, 0), new Vector3(6, 4, 0)),
			level<ChopperLevel>("level3", "WEST WIND", "THE LAST ONE IS LEFT", new Vector3(-3, 2, 0))
		};
		// Only level2 gets its own star times; with 10 and 15, finishing in 12 seconds earns 2
		// stars.
		manager.levels[1].GetComponent<ChopperLevel>().starTimes = new float[] { 10, 15 };
		manager.endlessLevel = level<ChopperLevel>("endless", "ENDLESS", "DON'T MISS A MOUNTAIN");
		manager.multiplayerLevel = level<OnlineTwoPlayerMultiplayer>("race", "RACE", "FIRST TO 3 WINS");
		// The chained assignment marks both the endless and the race level as endless.
		manager.endlessLevel.GetComponent<ChopperLevel>().endless = manager.multiplayerLevel.GetComponent<ChopperLevel>().endless = true;
		manager.choppers = new[] { chopper("chopper", false), chopper("fastChopper", true), chopper("superChopper", true) };
		manager.chopperPrices = new[] { 0, 50, 150 };
		// GameManager reads this array as pairs, entry index*2+slot, so chopper 0 uses entries 0
		// and 1.
		manager.multiplayerChoppers = new[] { chopper("raceChopper", true), chopper("opponentChopper", true) };
		// remove_ads has value 0, which is what GameManager's restore looks for; the cash products
		// carry the money they add.
		manager.products = new List<ProductToBuy> {
			new ProductToBuy { id = "remove_ads", value = 0, price = "$1.99" },
			new ProductToBuy { id = "cash_1000", value = 1000, price = "$0.99" },
			new ProductToBuy { id = "cash_3000", value = 3000, price = "$1.99" },
			new ProductToBuy { id = "cash_10000", value = 10000, price = "$4.99" }
		};
		// The ids follow the enum's value order, so GameManager.unlockAchievement's int cast finds
		// the right id only while the values run 0, 1, 2 and so on.
		manager.achievements = Enum.GetNames(typeof(AchievementId)).Select(n => n.ToLower()).ToArray();

		GameObject engineObject = new GameObject("GameEngine");
		engineObject.AddComponent<AudioSource>();
		engine = engineObject.AddComponent<GameEngine>();
		InputHandler input = new GameObject("Input").AddComponent<InputHandler>();
		input.leftKey = left;
		input.rightKey = right;
		engine.inputHandlers = new[] { input };
		GameObject guiObject = new GameObject("GUI");
		guiObject.AddComponent<AudioSource>();
		engine.guiController = guiObject.AddComponent<GUIController>();
		// Set before wire runs, so wire finds the field filled and keeps it.
		engine.guiController.engine = engine;
		// Fills each null panel, label and object of the GUI controller, and the null slots of its
		// three label arrays, e.g. productMoneyLabels0 to productMoneyLabels2.
		wire(engine.guiController);
		GameObject cameraObject = new GameObject("Main Camera");
		cameraObject.transform.position = new Vector3(0, 0, -10);
		engine.cameraFollow = cameraObject.AddComponent<CameraFollow>();
		engine.cameraMoving = cameraObject.AddComponent<CameraMoving>();
		engine.multiplayerController = new GameObject("Multiplayer").AddComponent<GeneralMultiplayerController>();
		engine.mainMenuChopper = new GameObject("menuChopperPlace").transform;
		engine.levelsSelectHandler = ui("levelsMap").AddComponent<LevelsToSelect>();
		engine.thumbnailPool = new GameObject("thumbnailPool").AddComponent<EveryplayThumbnailPool>();
		EveryplayAnimatedThumbnail thumbnail = new GameObject("recordingThumbnail").AddComponent<EveryplayAnimatedThumbnail>();
		thumbnail.enabled = false;
		thumbnail.gameObject.layer = World.UI_LAYER;
		engine.everyplayThumbnails = new[] { thumbnail };
		// Four empty slots that wire(engine) fills with clips named countingClips0 to
		// countingClips3.
		engine.countingClips = new AudioClip[4];
		engine.androidMultiplayerLeaderboard = "multiplayer-wins";
		wire(engine);
	}

	/// <summary>
	/// The constraint makes every level component a ChopperLevel, so
	/// GetComponent&lt;ChopperLevel&gt; also finds the race level's; each gets music named after
	/// its key, e.g. level1Music.
	/// </summary>
	static GameObject level<T>(string key, string title, string hint, params Vector3[] victims) where T : ChopperLevel, new() {
		T level = World.asset(key).AddComponent<T>();
		level.levelKey = key;
		level.levelTitle = title;
		level.hint = hint;
		level.victims = victims;
		level.music = new AudioClip(key + "Music");
		return level.gameObject;
	}

	static GameObject chopper(string name, bool boost) {
		GameObject go = World.asset(name);
		go.AddComponent<AudioSource>().clip = new AudioClip(name + "Engine");
		go.AddComponent<Collider2D>();
		go.AddComponent<Chopper>().canHaveBoost = boost;
		return go;
	}

	/// <summary>
	/// UI objects start inactive on the UI layer, so they show only once something activates them.
	/// </summary>
	static GameObject ui(string name) {
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.layer = World.UI_LAYER;
		return go;
	}

	static object make(Type type, string name) {
		if (type == typeof(AudioClip))
			return new AudioClip(name);
		if (type == typeof(UIPanel))
			return ui(name).AddComponent<UIPanel>();
		if (type == typeof(TextMesh))
			return ui(name).AddComponent<TextMesh>();
		// Any other type gets null, which leaves that field empty.
		return type == typeof(GameObject) ? ui(name) : null;
	}

	//the scene's objects for each public field left empty: clips, panels, labels, buttons
	static void wire(object behaviour) {
		foreach (FieldInfo field in behaviour.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			object value = field.GetValue(behaviour);
			if (value == null)
				field.SetValue(behaviour, make(field.FieldType, field.Name));
			// value was read before the SetValue above, so only arrays that already existed get
			// their null entries filled.
			Array array = value as Array;
			for (int i = 0; array != null && i < array.Length; i++)
				if (array.GetValue(i) == null)
					array.SetValue(make(field.FieldType.GetElementType(), field.Name + i), i);
		}
	}

	//a button: the public method of the scene's behaviour that has it, the engine first
	public void tap(string method, string[] args) {
		// The engine is searched first, then the world's behaviours; only the first with a public
		// method of that name and argument count runs.
		foreach (object target in new object[] { engine }.Concat(world.behaviours())) {
			MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance);
			if (m != null && m.GetParameters().Length == args.Length) {
				ParameterInfo[] ps = m.GetParameters();
				// Enum parameters are parsed by name, others converted with the invariant culture,
				// so "tap buyChopper 1" passes 1 to a method taking one int; text that won't
				// convert throws.
				m.Invoke(target, args.Select((a, i) => ps[i].ParameterType.IsEnum ? Enum.Parse(ps[i].ParameterType, a) : Convert.ChangeType(a, ps[i].ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray());
				return;
			}
		}
		World.print("no button " + method);
	}
}

public class Host {
	public const float FRAME = 1 / 30f, LAUNCH = 3;
	public Device A, B;
	bool echo;

	public Host(string prefsPath = null, bool echo = false) {
		this.echo = echo;
		GameServices.reset();
		A = new Device("A", prefsPath, echo, KeyCode.LeftArrow, KeyCode.RightArrow);
		frames(LAUNCH);
	}

	/// <summary>
	/// Seconds are rounded to whole frames: 0.5 s gives 15 frames, 0.01 s none; each frame steps A,
	/// then B.
	/// </summary>
	public void frames(float seconds) {
		for (int i = (int)Math.Round(seconds / FRAME); i > 0; i--) {
			A.world.frame(FRAME);
			if (B != null)
				B.world.frame(FRAME);
		}
	}

	public void run(string line) {
		line = line.Trim();
		if (line == String.Empty || line.StartsWith("#"))
			return;
		// The first B line builds device B, with no prefs path and the A and D keys, and its 3
		// launch seconds advance A too.
		if (line.StartsWith("B ") && B == null) {
			B = new Device("B", null, echo, KeyCode.A, KeyCode.D);
			frames(LAUNCH);
		}
		Device device = line.StartsWith("B ") ? B : A;
		// The "B " prefix is cut and runs of spaces dropped, so "B  tap play" becomes tap and
		// play.
		string[] words = line.Substring(line.StartsWith("B ") ? 2 : 0).Split(' ', StringSplitOptions.RemoveEmptyEntries);
		World world = World.current = device.world;
		// "hold LeftArrow+RightArrow 2" presses both keys; an unknown key name throws.
		KeyCode[] keys = words.Length > 1 && (words[0] == "key" || words[0] == "hold") ? words[1].Split('+').Select(k => Enum.Parse<KeyCode>(k)).ToArray() : null;
		switch (words[0]) {
		case "tap":
			device.tap(words[1], words.Skip(2).ToArray());
			break;
		case "key":
		case "hold":
			// Keys are pressed, held for one frame (key) or the given seconds (hold 2 gives 60
			// frames), released, then one more frame lets the release be seen.
			foreach (KeyCode k in keys)
				world.press(k);
			frames(words[0] == "key" ? FRAME : float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture));
			foreach (KeyCode k in keys)
				world.release(k);
			frames(FRAME);
			break;
		case "wait":
			frames(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
			break;
		case "focus":
			world.broadcast("OnApplicationFocus", bool.Parse(words[1]));
			break;
		case "pause":
			world.broadcast("OnApplicationPause", bool.Parse(words[1]));
			break;
		default:
			// Unlike a missing button, an unknown command stops the script.
			throw new ArgumentException("unknown command: " + line);
		}
	}

	//runs the script, then one more second for what it started
	public void script(IEnumerable<string> lines) {
		foreach (string line in lines)
			run(line);
		frames(1);
	}

	static void Main(string[] args) {
		// The script comes from the file named first, else redirected input, else is empty, which
		// still launches A and runs one second.
		TextReader reader = args.Length > 0 ? File.OpenText(args[0]) : Console.IsInputRedirected ? Console.In : new StringReader(String.Empty);
		Host host = new Host("chopper-prefs.txt", true);
		List<string> lines = new List<string>();
		// Every line is read before any runs.
		for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
			lines.Add(line);
		host.script(lines);
	}
}

using UnityEngine;
using System;
using System.Collections.Generic;

//A level: the chopper takes off from its base (the level's position), picks up every victim and
//lands back on the base. An endless level builds mountains instead, a victim on each, and runs
//until one is passed without its victim or the chopper sinks.
public class ChopperLevel : MonoBehaviour {
	public string levelKey, levelTitle, hint = String.Empty;
	public AudioClip music;
	public bool cameraFollow = true;
	public float maxFollowHeight = 6;
	public bool endless;
	public Vector3[] victims = new Vector3[0]; //victims' places from the base (chapter levels)
	public float baseWidth = 2;
	public float waterLevel = -3; //below this, from the base, the chopper sinks
	public float pickupDistance = 1.5f;
	public float[] starTimes = { 8, 12 }; //finished within starTimes[0]: 3 stars, within starTimes[1]: 2, else 1
	public int[] moneyForStars = { 0, 4, 7, 10 };
	public int moneyForPoint = 2; //endless
	public int mountains = 40; //endless: how many are built
	public float mountainSpacing = 3, minMountainHeight = 1.5f, maxMountainHeight = 2.5f;
	protected GameEngine engine;
	protected Chopper chopper;
	protected List<Vector3> victimPlaces = new List<Vector3> ();
	protected List<bool> collected = new List<bool> ();
	protected int points;
	protected int lastCollectedIndex = -1;

	//builds the level's content and puts the chopper on the base
	public virtual void init(GameEngine engine, Chopper chopper) {
		this.engine = engine;
		this.chopper = chopper;
		chopper.engine = engine;
		chopper.transform.position = transform.position;
		// Rebuilt on every init, so one level object can be replayed.
		victimPlaces = new List<Vector3> ();
		if (endless) {
			for (int i = 1; i <= mountains; i++) {
				// With the defaults, mountains stand 3 to 120 units right of the base, each
				// between 1.5 and 2.5 high.
				victimPlaces.Add (transform.position + new Vector3 (i * mountainSpacing, UnityEngine.Random.Range (minMountainHeight, maxMountainHeight), 0));
			}
		} else {
			foreach (Vector3 victim in victims) {
				victimPlaces.Add (transform.position + victim);
			}
		}
		// One flag for each victim place, all false.
		collected = new List<bool> (new bool[victimPlaces.Count]);
		points = 0;
		lastCollectedIndex = -1;
	}

	public void handleLevelStarted() {
		chopper.startEngines (true, true);
		if (endless) {
			engine.startCameraMove ();
		}
	}

	protected bool onBase(Vector3 position) {
		// With the default width that means within 1 unit of the base's x, at or below its height.
		return Mathf.Abs (position.x - transform.position.x) <= baseWidth / 2 && position.y <= transform.position.y;
	}

	//the base holds the chopper up
	public void handleEnvironment(bool waiting) {
		if (onBase (chopper.transform.position)) {
			chopper.land (transform.position.y);
		}
	}

	public void handleLevel() {
		Vector3 position = chopper.transform.position;
		for (int i = 0; i < victimPlaces.Count; i++) {
			// Victims are checked in list order; a pickup that stops the chopper ends the check at
			// once.
			if (!collected [i] && Vector3.Distance (position, victimPlaces [i]) <= pickupDistance) {
				collect (i);
				if (!chopper.canMove ()) {
					return;
				}
			} else if (endless && !collected [i] && position.x > victimPlaces [i].x + pickupDistance) {
				engine.handleLostVictim ();
				return;
			}
		}
		// Finishing is checked before sinking, and it needs the chopper's own points to reach the
		// count.
		if (!endless && points == victimPlaces.Count && onBase (position)) {
			chopper.setFinished ();
			engine.handleGameFinished ();
		} else if (position.y < transform.position.y + waterLevel) {
			chopper.handleDied (true, GameEngine.WATER_LAYER, true);
		}
	}

	protected virtual void collect(int index) {
		collected [index] = true;
		points++;
		lastCollectedIndex = index;
		engine.onVictimCollected (chopper);
		if (!endless && points == victimPlaces.Count) {
			engine.allVictimsCollected ();
			// The highlight marks the base as the place to land.
			engine.showHiglight (transform.position, transform);
		}
	}

	//a victim picked up by another chopper
	public void setVictimCollected(Chopper other, int index) {
		// Out-of-range indexes are ignored; points do not change, only the flag.
		if (index >= 0 && index < collected.Count) {
			collected [index] = true;
		}
	}

	public int getCurrentPoints() {
		return points;
	}

	public virtual int getDestPoints() {
		return victimPlaces.Count;
	}

	public void setScore(int score) {
		points = score;
	}

	public string getLevelTitle() {
		return levelTitle;
	}

	public bool isEndless() {
		return endless;
	}

	public bool hasPointResult() {
		return true;
	}

	public bool hasTimeResult() {
		return !endless;
	}

	public int getStarsForTime(float time) {
		int stars = 3;
		foreach (float limit in starTimes) {
			// A time equal to a limit still counts as within it. With 8 and 12: 7 s gives 3 stars,
			// 10 s gives 2 and 13 s gives 1.
			if (time > limit) {
				stars--;
			}
		}
		return stars;
	}

	//chapter levels pay by stars, endless ones by points
	public int getMoneyForStars(int stars) {
		// In endless mode the argument is points, so 5 points pay 10. Otherwise it indexes
		// moneyForStars, and 3 stars pay 10.
		return endless ? stars * moneyForPoint : moneyForStars [stars];
	}

	public void clear() {
		victimPlaces.Clear ();
		collected.Clear ();
	}
}

/*
 * Builds the level map's buttons as text labels, one per level, with a parallel list recording
 * which are unlocked. addButton must be called for indices 0, 1, 2 in order, because it appends
 * and then writes to that same index. setChopper shows the map and places the chopper on a button;
 * animateTo then slides it to another over chopperMoveTime. Taps reach the engine only for
 * unlocked levels; locked ones call engine.playLocked.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

//The level map: a button for each level, and the menu chopper flying between them
public class LevelsToSelect : MonoBehaviour {
	public float buttonSpacing = 2;
	public float chopperMoveTime = 1;
	protected GameEngine engine;
	protected List<TextMesh> buttons = new List<TextMesh> ();
	protected List<bool> unlockedButtons = new List<bool> ();
	protected GameObject chopper;

	public void addButton(GameEngine engine, int index, LevelType type, bool unlocked, int stars) {
		this.engine = engine;
		GameObject button = new GameObject ("level" + (index + 1));
		button.layer = gameObject.layer;
		button.transform.parent = transform;
		buttons.Add (button.AddComponent<TextMesh> ());
		unlockedButtons.Add (unlocked);
		updateStarsForButton (index, type, unlocked, stars);
	}

	//lays the normal levels' buttons along the map
	public void handleNormalInited() {
		for (int i = 0; i < buttons.Count; i++) {
			// Odd indices sit one unit higher, so with spacing 2, index 3 lands at x+6, y+1.
			buttons [i].transform.position = transform.position + new Vector3 (i * buttonSpacing, i % 2, 0);
		}
	}

	//the map stays hidden until it is shown
	public void handleInitiationEnd() {
		setVisible (false);
	}

	public void updateStarsForButton(int index, LevelType type, bool unlocked, int stars) {
		unlockedButtons [index] = unlocked;
		// Index 2, unlocked, 3 stars gives "3 ***"; unlocked with 0 stars gives just "3".
		buttons [index].text = (index + 1) + (!unlocked ? " LOCKED" : stars > 0 ? " " + new string ('*', stars) : String.Empty);
	}

	public void enableNextLevel(int index, LevelType type) {
		// Skips the last level and any level already unlocked, so its shown stars are kept.
		if (index + 1 < buttons.Count && !unlockedButtons [index + 1]) {
			updateStarsForButton (index + 1, type, true, GameManager.getGameManager ().getStarsForLevel (index + 1));
		}
	}

	//shows the map with the chopper on levelToShow's button, and moves it to destLevel's
	public void setChopper(GameObject chopper, int levelToShow, int destLevel) {
		setVisible (true);
		this.chopper = chopper;
		chopper.transform.position = buttons [levelToShow].transform.position;
		Debug.Log ("Map chopper on level " + (levelToShow + 1));
		if (destLevel != levelToShow) {
			animateTo (destLevel);
		}
	}

	public void animateTo(int index) {
		// Before setChopper, there is no chopper, so nothing moves.
		if (chopper != null) {
			StartCoroutine (moveChopper (chopper.transform.position, buttons [index].transform.position, index));
		}
	}

	IEnumerator moveChopper(Vector3 from, Vector3 to, int index) {
		for (float t = 0; t < chopperMoveTime; t += Time.deltaTime) {
			chopper.transform.position = from + (to - from) * (t / chopperMoveTime);
			yield return null;
		}
		// Snaps to the exact end, since the loop stops short of t reaching chopperMoveTime.
		chopper.transform.position = to;
		Debug.Log ("Map chopper on level " + (index + 1));
	}

	public void setVisible(bool visible) {
		gameObject.SetActive (visible);
	}

	//a tap on a level's button
	public void levelPressed(int index) {
		if (unlockedButtons [index]) {
			engine.onLevelPressed (index, LevelType.NORMAL);
		} else {
			engine.playLocked ();
		}
	}
}

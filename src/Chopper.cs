/*
 * Moves one chopper by its transform, each time it is told to. fly moves it up and to one side,
 * handleFall sinks it unless it stands, land holds it at a height, and positions from the network
 * come in through setMoveTo. Each change of state is passed to the engine once, and DEAD, FINISHED
 * and STOPPED end all movement.
 */
using UnityEngine;

//A chopper: turns, flies up and sideways (faster with boost), sinks when nothing is held, and dies once
//It reports its state changes to the engine it got from its level
public class Chopper : MonoBehaviour {
	public bool canHaveBoost;
	public float moveSpeed = 3, flySpeed = 2, fallSpeed = 2.5f, boostFactor = 1.6f;
	public GameEngine engine;
	protected ChopperState state = ChopperState.STANDING;
	protected float currentMoveSpeed, currentFlySpeed;
	protected bool aiMoved; //moved by the network, not by input

	/// <summary>
	/// Only a real change is reported, and only when an engine is set.
	/// </summary>
	protected void setState(ChopperState newState) {
		if (state != newState) {
			state = newState;
			if (engine != null) {
				engine.notifyChopperStateChanged (this, state, currentFlySpeed);
			}
		}
	}

	public void watch(Direction direction) {
		transform.localScale = new Vector3 (direction == Direction.LEFT ? -1 : 1, 1, 1);
	}

	public void fly(Direction direction, bool engines) {
		if (!canMove () || aiMoved) {
			return;
		}
		watch (direction);
		// With moveSpeed 3 and boostFactor 1.6, a boosting chopper flying left moves at -4.8 units
		// a second and rises at 2; without boost, or on a chopper that can't boost, it moves at
		// -3.
		currentMoveSpeed = moveSpeed * (engines && canHaveBoost ? boostFactor : 1) * (direction == Direction.LEFT ? -1 : 1);
		currentFlySpeed = flySpeed;
		transform.position += new Vector3 (currentMoveSpeed, currentFlySpeed, 0) * Time.deltaTime;
		setState (ChopperState.FLYING);
	}

	public void handleFall() {
		// A standing chopper stays put, and any other movable one sinks at fallSpeed.
		if (!canMove () || aiMoved || state == ChopperState.STANDING) {
			return;
		}
		currentMoveSpeed = 0;
		currentFlySpeed = -fallSpeed;
		transform.position += new Vector3 (0, currentFlySpeed, 0) * Time.deltaTime;
		setState (ChopperState.FALLING);
	}

	//the ground at height y holds the chopper up
	public void land(float y) {
		transform.position = new Vector3 (transform.position.x, y, transform.position.z);
		// The height is always taken, but only a falling chopper turns STANDING; a flying one
		// keeps FLYING.
		if (state == ChopperState.FALLING) {
			currentFlySpeed = 0;
			setState (ChopperState.STANDING);
		}
	}

	public void startEngines(bool on, bool sound) {
		if (audio == null) {
			return;
		}
		if (on && sound) {
			audio.Play ();
		} else if (!on) {
			audio.Stop ();
		}
	}

	public void handleDied(bool crashed, int layer, bool report) {
		// A chopper dies only once; with report set it also needs an engine to tell.
		if (state == ChopperState.DEAD) {
			return;
		}
		Debug.Log ("Chopper " + (crashed ? "crashed" : "went down") + (layer == GameEngine.WATER_LAYER ? " into the water" : ""));
		startEngines (false, false);
		currentMoveSpeed = currentFlySpeed = 0;
		setState (ChopperState.DEAD);
		if (report) {
			engine.handlePlayerDied (this);
		}
	}

	public void setFinished() {
		setState (ChopperState.FINISHED);
	}

	public void setStopped() {
		setState (ChopperState.STOPPED);
	}

	public bool canMove() {
		return state != ChopperState.DEAD && state != ChopperState.FINISHED && state != ChopperState.STOPPED;
	}

	public void setAIMoved(bool ai) {
		aiMoved = ai;
	}

	//a position from the network
	public void setMoveTo(float x, float y, float speed, ChopperState newState) {
		transform.position = new Vector3 (x, y, transform.position.z);
		currentMoveSpeed = speed;
		setState (newState);
	}

	public ChopperState getCurrentState() {
		return state;
	}

	public float getCurrentMoveSpeed() {
		return currentMoveSpeed;
	}

	public float getCurrentFlySpeed() {
		return currentFlySpeed;
	}
}

using UnityEngine;

//A race of two choppers over the same mountains: the first to pick up destPoints victims wins
public class TwoPlayerEndlessLevel : ChopperLevel {
	public int destPoints = 3;
	public float startDistance = 0.5f; //each chopper starts this far from the base's middle
	protected Chopper opponent;
	protected bool onLeft;

	public void setPlayerOnLeft(bool isHost, Chopper opponent, GameEngine engine) {
		onLeft = isHost;
		this.opponent = opponent;
		opponent.engine = engine;
	}

	public override void init(GameEngine engine, Chopper chopper) {
		base.init (engine, chopper);
		Vector3 side = new Vector3 (onLeft ? -startDistance : startDistance, 0, 0);
		chopper.transform.position = transform.position + side;
		opponent.transform.position = transform.position - side;
	}

	public int getPrevMountainCollectedIndex() {
		return lastCollectedIndex;
	}

	public override int getDestPoints() {
		return destPoints;
	}

	protected override void collect(int index) {
		base.collect (index);
		if (points == destPoints) {
			chopper.setFinished ();
			engine.handleGameFinished ();
		}
	}
}

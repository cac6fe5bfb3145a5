using UnityEngine;

//A player's two keys: left and right
public class InputHandler : MonoBehaviour {
	public int playerId;
	public KeyCode leftKey = KeyCode.LeftArrow, rightKey = KeyCode.RightArrow;

	protected KeyCode key(Direction direction) {
		return direction == Direction.LEFT ? leftKey : rightKey;
	}

	public bool directionHold(Direction direction) {
		return Input.GetKey (key (direction));
	}

	public bool directionPressed(Direction direction) {
		return Input.GetKeyDown (key (direction));
	}

	public bool directionReleased(Direction direction) {
		return Input.GetKeyUp (key (direction));
	}

	public bool anythingPressed() {
		return directionPressed (Direction.LEFT) || directionPressed (Direction.RIGHT);
	}
}

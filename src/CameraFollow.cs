using UnityEngine;

//Keeps the camera on the chopper, never higher than the level allows
public class CameraFollow : MonoBehaviour {
	public Vector3 defaultPosition = new Vector3 (0, 0, -10);

	public void follow(Vector3 position, float maxHeight) {
		transform.position = new Vector3 (position.x, Mathf.Min (position.y, maxHeight), transform.position.z);
	}

	public void setFollowDefaultPosition() {
		transform.position = defaultPosition;
	}
}

using UnityEngine;

//Glides the camera right at a steady speed, from a little right of its target
public class CameraMoving : MonoBehaviour {
	public float speed = 1.5f;
	public float offset = 4;
	protected Vector3 startPosition;
	protected bool moving;

	void Awake() {
		startPosition = transform.position;
	}

	void Update() {
		if (moving) {
			transform.position += new Vector3 (speed * Time.deltaTime, 0, 0);
		}
	}

	public void startMove(Transform target) {
		transform.position = new Vector3 (target.position.x + offset, transform.position.y, transform.position.z);
		moving = true;
		Debug.Log ("Camera moving");
	}

	public void stop() {
		moving = false;
	}

	public void resetCamera() {
		moving = false;
		transform.position = startPosition;
	}
}

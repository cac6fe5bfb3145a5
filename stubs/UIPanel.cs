// Stand-in for EZ GUI's UIPanel: bringing a panel in shows its object, dismissing it hides it.
using UnityEngine;

public class UIPanel : MonoBehaviour {
	public void BringIn() {
		gameObject.SetActive(true);
	}

	public void Dismiss() {
		gameObject.SetActive(false);
	}
}

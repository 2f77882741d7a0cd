/*
 * Points this GameObject's Canvas at the main camera when it wakes.
 */
using UnityEngine;

public class AutoWorldCanvasSetter : MonoBehaviour {

	void Awake() {
		GetComponent<Canvas>().worldCamera = Camera.main;
	}
}

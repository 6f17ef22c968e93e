/*
 * Destroys its GameObject once more than `time` seconds have passed since Start ran.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
public class AutoRemoveAfter : MonoBehaviour {
	public int time = 5;
	float deleteTime;

	void Start () {
		deleteTime = Time.time + time;
	}
	
	void Update () {
		if (Time.time > deleteTime) {
			Destroy(gameObject);
		}
	}
}

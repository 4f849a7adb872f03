using UnityEngine;

/// <summary>
/// Shakes the camera's holder about its rest position for half a second, then puts it back.
/// </summary>
public class ShakerScript : MonoBehaviour {
	
	private Vector3 restPos;
	private float shakeUntil;
	
	void Start () {
		restPos = transform.position;
	}
	
	public void Shake() {
		shakeUntil = Time.time + 0.5f;
	}
	
	void Update () {
		if( Time.time < shakeUntil ) {
			transform.position = restPos + new Vector3( Random.Range( -0.1f, 0.1f ), 0, Random.Range( -0.1f, 0.1f ) );
		} else {
			transform.position = restPos;
		}
	}
}

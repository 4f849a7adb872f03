using UnityEngine;

/// <summary>
/// Floating points text. It removes itself after a second.
/// </summary>
public class PointsTextScript : MonoBehaviour {
	
	void Start () {
		Invoke( "Remove", 1 );
	}
	
	public void SetText( string text ) {
		GetComponent<TextMesh>().text = text;
	}
	
	private void Remove() {
		Destroy( gameObject );
	}
}

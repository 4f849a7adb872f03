using UnityEngine;

/// <summary>
/// A screen-wide quad. FadeDown takes its alpha from 0 to 1 within a second.
/// </summary>
public class FaderScript : MonoBehaviour {
	
	private bool bFading;
	private float fadeStart;
	
	public void FadeDown() {
		bFading = true;
		fadeStart = Time.time;
	}
	
	void Update () {
		if( bFading ) {
			Color c = renderer.material.color;
			c.a = Time.time - fadeStart;
			if( c.a > 1 ) {
				c.a = 1;
			}
			renderer.material.color = c;
		}
	}
}

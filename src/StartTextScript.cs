/*
 * On click, fades the screen, starts two particle systems, stops the ship's animation and pushes
 * it backward along its forward axis every frame, then loads levelName one second later.
 */
using UnityEngine;

public class StartTextScript : MonoBehaviour {
	public string levelName;
	private bool startShip;
	private GameObject ship;
	
	// Update is called once per frame
	void Update () {
		if(startShip) {
			// Adds one unit of speed per frame, so acceleration depends on frame rate.
			ship.rigidbody.velocity = ship.rigidbody.velocity + ship.transform.forward * -1;
		}
	}
	
	void Start() {
	}
	
	void OnMouseEnter() {
	}
	
	void OnMouseExit() {
	}
	
	void OnMouseUp() {
		GameObject faderHandler = GameObject.Find("Fader");
		FaderScript faderscript = (FaderScript) faderHandler.GetComponent("FaderScript");
		
		faderscript.FadeDown();
		Invoke("Load", 1);
		
		GameObject duese1 = GameObject.Find("Duese1");
		duese1.particleSystem.Play();
		GameObject duese2 = GameObject.Find("Duese2");
		duese2.particleSystem.Play();
		
		ship = GameObject.Find("Raumschiff");
		ship.animation.Stop();
		// Set only after ship is assigned, so Update never reads a null ship.
		startShip = true;
	}
	
	private void Load() {
		Application.LoadLevel(levelName);
	}
}

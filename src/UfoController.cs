using UnityEngine;

public class UfoController : ObjektMove {
	public bool dead;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 newPos = UpdateObjektMove();
		// A zero vector is treated as no move, and a dead saucer stays where it is.
		if(newPos != Vector3.zero && !dead) {
			this.transform.position = newPos;
		}
		// Removed only once it passes left of x -7.9.
		if(this.gameObject.transform.position.x < -7.9) {
			Destroy(this.gameObject);
		}
	}
}

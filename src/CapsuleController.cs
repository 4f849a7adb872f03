/*
 * Drives a collectible extra that spins at a random rate and destroys itself once it passes z =
 * -10. An optional caption made by ShowInfoText is hinged to the capsule, faded by Update and
 * removed in OnDestroy if the capsule goes first. When a collider tagged Player enters the
 * trigger, the ship found by name is given the extra's ID, the capsule is destroyed and a floating
 * label names the reward, with ID 0 also adding 100 points.
 */
using UnityEngine;

public class CapsuleController : MonoBehaviour {
	
	/// <summary>
	/// Set by the enemy that drops the capsule; 0 to 5 pick a label below, and any other value
	/// leaves the label's prefab text.
	/// </summary>
	public int extraID;
	public GameObject resPoints;
	
	private GameObject infoScreen;
	public GameObject resInfoBoxBonus;

	/// <summary>
	/// Set in Start, so the caption fade counts from when the capsule appeared, not from the
	/// ShowInfoText call.
	/// </summary>
	private float startTime;

	// Use this for initialization
	void Start () {
		rigidbody.angularVelocity = new Vector3( Random.Range(0.5f, 1.5f), 
										   		 Random.Range(0.5f, 1.5f), 
										   		 Random.Range(0.5f, 1.5f));
		startTime = Time.time;
	}
	
	void OnDestroy () {
		if( infoScreen != null ) {
			Destroy( infoScreen );
		}
	}
	
	// Update is called once per frame
	void Update () {
		float fShowTime = 3;
		if( infoScreen != null ) {
			float fTime = Time.time - startTime;
			Color c = infoScreen.renderer.material.color;		
			// Example: at 0.4 s alpha is 0.4, at 3.5 s the third branch gives 1 - 0.5 = 0.5, and
			// after 4 s the caption is destroyed.
			if( fTime < 1 ) {
				c.a = fTime;
				infoScreen.renderer.material.color = c;
			} else if ( fTime >= 1 && fTime <= fShowTime ) {
				c.a = 1;	
				infoScreen.renderer.material.color = c;
			} else if ( fTime > fShowTime && fTime < fShowTime+1  ) {
				fTime -= fShowTime;
				c.a = 1 - fTime;	
				infoScreen.renderer.material.color = c;
			} else {
				c.a = 0;			
				infoScreen.renderer.material.color = c;
				Destroy( infoScreen );		
			}
		}
		if( gameObject.transform.position.z < -10 ) {
			Destroy( gameObject );	
		}
	}
	
	public void ShowInfoText()  {
		infoScreen = ( GameObject ) Instantiate( resInfoBoxBonus, transform.position, resInfoBoxBonus.transform.localRotation );		
		TextMesh textMesh = infoScreen.GetComponent<TextMesh>();
		Vector3 vPos = gameObject.transform.localPosition;
		vPos.x += 0.35f;
		vPos.z += 0.2f;
		float fScale = 0.7f;
		infoScreen.transform.localScale = new Vector3( fScale, fScale, fScale );
		infoScreen.transform.localPosition = vPos;
		
		// The hinge joint ties the caption's rigidbody to the capsule so the caption moves along
		// with it.
		gameObject.AddComponent<HingeJoint>();
		gameObject.hingeJoint.connectedBody = infoScreen.rigidbody;

		textMesh.text = "- This is an extra\n  You can collect them!";	
	}
	
	void OnTriggerEnter( Collider col ) {
		if( col.tag == "Player" ) {			
			GameObject raumschiff = GameObject.Find("Raumschiff");
			raumschiff.GetComponent<ShipController>().ActivateExtra( extraID );
			Destroy( gameObject );	
		
			// Destroy only takes effect at the end of the frame, so transform.position still gives
			// the capsule's place here.
			GameObject o = ( GameObject ) Instantiate( resPoints, transform.position, Quaternion.AngleAxis( 90, Vector3.right ) );
			switch( extraID ) {
				case 0:
					((TextMesh)o.GetComponent("TextMesh")).text = "100 Points";
					GameObject.Find("_GameMaster").GetComponent<GameController>().addPoints( 100 );
					break;
				case 1:
					((TextMesh)o.GetComponent("TextMesh")).text = "Double Shot";
					break;
				case 2:
					((TextMesh)o.GetComponent("TextMesh")).text = "Spread Shot";
					break;
				case 3:
					((TextMesh)o.GetComponent("TextMesh")).text = "Rapid Shot";
					break;
				case 4:
					((TextMesh)o.GetComponent("TextMesh")).text = "Shield";
					break;
				case 5:
					((TextMesh)o.GetComponent("TextMesh")).text = "Seeker";
					break;
			}
		}		
	}
}

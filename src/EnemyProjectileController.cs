/*
 * Moves an enemy shot and applies its hit to the ship. A seeking shot aims again at the object
 * named Raumschiff every 0.01 s and resets its velocity until it passes z = -5, then flies
 * straight. Touching a Player-tagged collider costs a life unless the ship is dead or invincible,
 * and the shot is destroyed past z = -18.
 */
using UnityEngine;

public class EnemyProjectileController : MonoBehaviour {
	
	public bool bSeeker;
	private float nextSeakerTimer;
	
	public float speed;
	
	// Use this for initialization
	void Start () {
		
	}
	
	public void Seek() {
		if( transform.position.z > -5 ) {
			GameObject o = GameObject.Find("Raumschiff");
			transform.LookAt( o.transform.position );
		} else {
			bSeeker = false;
		}
	}
	
	public void StartProjectile() {
		rigidbody.velocity = transform.forward * speed;
	}
	
	// Update is called once per frame
	void Update () {		
		if( bSeeker && Time.time > nextSeakerTimer ) {
			Seek();
			StartProjectile();
			nextSeakerTimer = Time.time + 0.01f;
		}
				
		if( transform.position.z < -18 ) {
			Destroy( gameObject );
		}
	}
	
	/// <summary>
	/// Only particle systems named PS_Hit are turned to the shot's direction before they play.
	/// </summary>
	private void SpreadHit( ShipController ship ) {
		Component[] particleSystems;

		particleSystems = ship.GetComponentsInChildren( typeof( ParticleSystem ) );
		foreach( ParticleSystem p in particleSystems ) {
			if( p.name == "PS_Hit" ) {
				p.transform.rotation = gameObject.transform.rotation;
				p.transform.Rotate(0,0,0);
				p.Play();
			}
		}
	}
	
	
	public void HitPlayer() {
		GameObject o = GameObject.Find("Raumschiff");
		ShipController ship = (ShipController)o.GetComponent( typeof(ShipController) );			
		// Against a living ship the shot is always consumed, even when the ship is invincible.
		if( !ship.isDead() ) {			
			Destroy( gameObject );
			if( !ship.isInvincible ) {
				GameController gController = ( GameController ) FindObjectOfType( typeof(GameController));
				gController.RemoveLive();
				ship.SetHit();
				if( !ship.isDead() ) {
					SpreadHit( ship );		
				}
				o = GameObject.Find( "Shaker" );
				ShakerScript shakerScript = (ShakerScript)o.GetComponent("ShakerScript");
				shakerScript.Shake();			
			}			
		}		
	}
	
	void OnTriggerEnter( Collider col ) {
		if( col.tag == "Player" ) {
			HitPlayer();
		}		
	}
}

using UnityEngine;

/// <summary>
/// The player's ship. Extra 4, Shield, makes it invincible for 10 s; any other extra is kept as the
/// current one. The hit that took the last life leaves it dead.
/// </summary>
public class ShipController : MonoBehaviour {
	
	public float nextFire;
	public int extra = -1;
	public bool isInvincible;
	
	private float invincibleUntil;
	private bool dead;
	
	void Update () {
		if( isInvincible && Time.time > invincibleUntil ) {
			isInvincible = false;
		}
	}
	
	public void ActivateExtra( int extraID ) {
		if( extraID == 4 ) {
			isInvincible = true;
			invincibleUntil = Time.time + 10;
		} else {
			extra = extraID;
		}
	}
	
	public void SetHit() {
		GameController gController = ( GameController ) FindObjectOfType( typeof( GameController ) );
		if( gController.lives <= 0 ) {
			dead = true;
		}
	}
	
	public bool isDead() {
		return dead;
	}
}

/*
 * Runs one invader: its fly-in along a shared path, a zigzag march, fading in and out, taking
 * damage and dropping an extra. EnemyMasterController sets startAt, offsetPoint, startMove and
 * canShootAt. Once startAt passes, Update starts the fly-in, and after startMove it steps right,
 * down, left and down, each step waiting for isAtTarget from the ObjektMove base. DestuctObject
 * lowers hitPoints; at zero it scores the kill, unregisters the enemy with the master, hides it,
 * deletes it 0.5 s later and drops its extra. DoShoot fires one of four attack patterns at the
 * ship.
 */
using UnityEngine;

public class EnemyController : ObjektMove {
	
	/// <summary>
	/// When false, Update skips the fly-in, the march and the ObjektMove position updates.
	/// </summary>
	public bool  moveAlone = true;
	public bool	 bActive;
	public int 	 points;
	/// <summary>
	/// After the fly-in starts, this is pushed 3 s ahead so the march block stays idle while the 3
	/// s path runs.
	/// </summary>
	public float startAt;
	public float canShootAt;		
	public float startMove;	
	/// <summary>
	/// Counts down steps; once it reaches timesToMovedDown, the march only alternates right and
	/// left.
	/// </summary>
	public int	 timesMovedDown;
	
	public GameObject capsule;
	
	public float fireSpeed = 5;
	public int	 shootType = 1;
	
	public Vector2 offsetPoint;
	
	public GameObject resProjectile;
	public GameObject resLaserBeam;
	
	public GameObject resExtra;
	
	public bool dead;
	private int direction;
	
	private GameObject laserBeam;
	
	public GameObject resInfoBoxEnemy;
	private GameObject infoScreen;
	public GameObject pointsText;
	
	/// <summary>
	/// -1 means no extra; SetRandomExtra stores a value from 0 to 5.
	/// </summary>
	private int ExtraID = -1;	
	
	private int timesToMovedDown = 5; 	

	private float fadeTime = 0.5f;	
	/// <summary>
	/// Lowered by hitForce on each hit, so 2 points last two hits of force 1 or one hit of force 2.
	/// </summary>
	public float hitPoints = 2;
	
	public bool bCanBecomeInvisible;
	/// <summary>
	/// Starts at FadeStayVisible, the enum's default, with a due time of 0, so the first active
	/// frame begins fading out.
	/// </summary>
	private FadeState invisibleState;
	private float nextInvisibaleStateTime;
	
	private float startTime;
	
	private enum FadeState {
		FadeStayVisible,
		FadeBecomeInvisible,
		FadeStayInvisible,
		FadeBecomeVisible
	};
	
	private bool bShowExrtaInfo;
	
	
	public void EnableExtraInfo() {
		bShowExrtaInfo = true;	
	}
	
	/// <summary>
	/// Returns false when an extra is already set; the master's retry loop relies on this to find
	/// an enemy that has none.
	/// </summary>
	public bool SetRandomExtra() {
		if( ExtraID == -1 ) {
			ExtraID = Random.Range( 0, 6 ); 
			return true;
		}	
		return false;
	}
	
	// Use this for initialization
	void Start () {		
		startTime = Time.time;
	}
	
	void OnDestroy() {
		if( infoScreen != null ) {
			Destroy(infoScreen);	
		}
	}
	
	/// <summary>
	/// The capsule spawns at the enemy's position, turned 90° about z and moving at -2 on z; only
	/// the first capsule while the shared bCapsuleInfoShowed flag is unset gets a caption.
	/// </summary>
	void DropExtra() {
		if( ExtraID != -1 ) {
			GameObject o = ( GameObject ) Instantiate( resExtra, transform.position, transform.rotation );	
			o.GetComponent<CapsuleController>().extraID = ExtraID;
			o.transform.Rotate( new Vector3(0, 0, 90) );
		
			Vector3 vel = o.rigidbody.velocity;
			vel.z = -2;		
			o.rigidbody.velocity = vel;
			
			GameController theController = GameObject.Find("_GameMaster").GetComponent<GameController>();
			
			if( !theController.bCapsuleInfoShowed ) {
				o.GetComponent<CapsuleController>().ShowInfoText();
				theController.bCapsuleInfoShowed = true;
			}
		}		
	}
	
	/// <summary>
	/// The caption is placed 0.5 units lower on z and hinged to the enemy, and it is made only
	/// while no capsule caption has been shown.
	/// </summary>
	public void ShowInfoText()  {
		
		GameController gameController = GameObject.Find("_GameMaster").GetComponent<GameController>();	
		if( !gameController.bCapsuleInfoShowed ) {
		
			infoScreen = ( GameObject )Instantiate(resInfoBoxEnemy, transform.position, resInfoBoxEnemy.transform.localRotation);		
			TextMesh textMesh = infoScreen.GetComponent<TextMesh>();
			Vector3 vPos = gameObject.transform.localPosition;
			vPos.z -= 0.5f;
			vPos.x -= 0.04f;
			float fScale = 0.7f;
			infoScreen.transform.localScale = new Vector3( fScale, fScale, fScale );
			infoScreen.transform.localPosition = vPos;
			
			gameObject.AddComponent<HingeJoint>();
			gameObject.hingeJoint.connectedBody = infoScreen.rigidbody;
			
			textMesh.text = "|\nThese are the enemys\nKill them all";		
		}
	}
	
	/// <summary>
	/// Shifts every path point by the grid slot, 0.7 units along x per column and 1 unit down z per
	/// row, so slot (3, 2) ends 2.1 to the right and 2 lower than the path.
	/// </summary>
	public void MoveToStartPosition() {
		
		Vector3[] path = iTweenPath.GetPath( "EnemyPath" );
		for( int i=0; i < path.Length; i++ ) {
			path[i].x = path[i].x + offsetPoint.x * 0.7f;
			path[i].z = path[i].z - offsetPoint.y * 1;
		}
		
		iTween.MoveTo( gameObject, iTween.Hash("path", path, "time", 3));	
        bActive = true;
	}
	
	// Update is called once per frame
	void Update () {
		
		// Uses the same fade as the capsule caption but holds it to 7 s and removes it after 8 s,
		// timed from Start.
		if( infoScreen != null ) {
			float fShowTime = 7;
			float fTime = Time.time - startTime;
			Color c = infoScreen.renderer.material.color;		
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
			
		// The first pass after startAt only launches the fly-in and returns.
		if( moveAlone && Time.time > startAt ) {
            if( !bActive ) {
				if( animation != null ) animation.Play();
			    MoveToStartPosition();
                startAt = Time.time + 3;   
				return;
            }			
        			
			float distance = 2.2f;			
			// direction 0 steps right, 1 steps down, 2 steps left and 3 steps down. From 0 down
			// steps, five side steps are each followed by a 1 unit drop; after that the sideways
			// steps simply alternate.
			if( Time.time > startMove && isAtTarget() ) {				
                if ( direction == 0 ) {
                    Vector3 pos_right = transform.position;
                    pos_right.x += distance;
                    MoveTo(pos_right, 5);
					
					if( timesMovedDown < timesToMovedDown ) {
						direction = 1;
					} else {
						direction = 2;
					}
					
                } else if ( direction == 1 ) {
                    timesMovedDown++;
					
                    Vector3 pos_down = transform.position;
                    pos_down.z -= 1;
                    MoveTo( pos_down, .6f);
					
					direction = 2;		
				} else if( direction == 2 ) {  
                    Vector3 pos_left = transform.position;
                    pos_left.x -= distance;
                    MoveTo(pos_left, 5);
				
					if( timesMovedDown < timesToMovedDown ) {
						direction = 3;
					} else { 
						direction = 0;
					}
                } else if ( direction == 3 ) {
                    timesMovedDown++;					
                    Vector3 pos_down = transform.position;
                    pos_down.z -= 1;
                    MoveTo( pos_down, .6f);
					
					direction = 0;
                }
			}
				
			// A zero result is not applied, and a dead enemy stays where it is until it is
			// deleted.
			Vector3 pos = UpdateObjektMove();
			if( pos != Vector3.zero && !dead ) {
				gameObject.transform.position = pos;
			}				
		}		
					
		// When the due time passes, the state advances through fading out for fadeTime, staying
		// faint for 3 s, fading in for fadeTime and staying visible for 1 s.
		if( bActive && bCanBecomeInvisible ) {
			if( nextInvisibaleStateTime < Time.time ) {
				if( invisibleState == FadeState.FadeBecomeInvisible ) {
					invisibleState = FadeState.FadeStayInvisible;	
					nextInvisibaleStateTime = Time.time + 3;
				} else if( invisibleState == FadeState.FadeStayInvisible ) {
					invisibleState = FadeState.FadeBecomeVisible;
					nextInvisibaleStateTime = Time.time + fadeTime;
				} else if( invisibleState == FadeState.FadeBecomeVisible ) {
					invisibleState = FadeState.FadeStayVisible;	
					nextInvisibaleStateTime = Time.time + 1;
				} else if( invisibleState == FadeState.FadeStayVisible ) {
					invisibleState = FadeState.FadeBecomeInvisible;	
					nextInvisibaleStateTime = Time.time + fadeTime;
				}
			}
			
			// Alpha falls by 1/fadeTime per second, so from 1 it reaches the 0.08 floor in about
			// 0.46 s; the floor keeps the enemy faintly visible.
			if( invisibleState == FadeState.FadeBecomeInvisible ) {
				Color c = gameObject.renderer.material.color;	
				c.a -= Time.deltaTime / fadeTime;
				if( c.a < 0.08f ) {
					c.a = 0.08f;	
				}
				gameObject.renderer.material.color = c;
			}
			
			if( invisibleState == FadeState.FadeBecomeVisible ) {
				Color c = gameObject.renderer.material.color;	
				c.a += Time.deltaTime / fadeTime;
				gameObject.renderer.material.color = c;
			}
		}
	}
	
	/// <summary>
	/// Hits on a dead enemy are ignored. dead is set before the delayed deletion, so a second hit
	/// in the 0.5 s gap neither scores again nor unregisters the enemy again.
	/// </summary>
	public void DestuctObject( float hitForce ) {
		if( !dead ) {
			Hit();
			hitPoints -= hitForce;
			gameObject.particleSystem.Play();
			if( hitPoints <= 0 ) {
				if( infoScreen != null ) {
					Destroy(infoScreen);		
				}
			
				if( animation != null ) animation.Stop();
			
				dead = true;	
				GameController gController = ( GameController ) FindObjectOfType( typeof( GameController ) );
				gController.addPoints( points );	
				FindObjectOfType<EnemyMasterController>().RemoveEnemy( gameObject );	
				// The renderer is hidden rather than the object destroyed, so the particle effect
				// started above can play until DeleteObject runs.
				gameObject.renderer.enabled = false;			
				Invoke( "DeleteObject", 0.5f);
				
				GameObject o = ( GameObject ) Instantiate( pointsText, transform.position, Quaternion.AngleAxis( 90, Vector3.right ) );
				o.GetComponent<PointsTextScript>().SetText( points.ToString() );				
			
				// A charging beam is removed here; AcivateBeam then finds it null and returns.
				if( laserBeam != null ) {
					Destroy( laserBeam );
					laserBeam = null;
				}
			
				DropExtra();
			}
		}		
	}
	
	public void DeleteObject() {
		if( infoScreen != null ) {
			Destroy(infoScreen);		
		}
		Destroy( gameObject );			
	}
	
	/// <summary>
	/// Returns false before canShootAt and true otherwise, even when type 3 does nothing because a
	/// beam is already charging.
	/// </summary>
	public bool DoShoot() {
		if( Time.time < canShootAt )  return false;
		
		ShipController ship = ( ShipController ) FindObjectOfType( typeof(ShipController));
		Vector3 vTarget = ship.transform.position;
		
		if( shootType == 1 ) {
			GameObject o = ( GameObject ) Instantiate( resProjectile, rigidbody.position, rigidbody.rotation );
			o.transform.LookAt( vTarget );
			o.GetComponent<EnemyProjectileController>().speed = fireSpeed;
			o.GetComponent<EnemyProjectileController>().StartProjectile( );
		}
		// Fires three shots: one at the ship and one aimed 0.4 to either side on x, since +0.4 and
		// then -0.8 leave the target at -0.4.
		if( shootType == 2 ) {
			GameObject o = ( GameObject ) Instantiate( resProjectile, rigidbody.position, rigidbody.rotation );
			o.transform.LookAt( vTarget );
			o.GetComponent<EnemyProjectileController>().speed = fireSpeed;
			o.GetComponent<EnemyProjectileController>().StartProjectile( );
			vTarget.x += 0.4f;
				o = ( GameObject ) Instantiate( resProjectile, rigidbody.position, rigidbody.rotation );
				o.transform.LookAt( vTarget );
				o.GetComponent<EnemyProjectileController>().speed = fireSpeed;
				o.GetComponent<EnemyProjectileController>().StartProjectile( );
			vTarget.x -= 0.8f;
				o = ( GameObject ) Instantiate( resProjectile, rigidbody.position, rigidbody.rotation );
				o.transform.LookAt( vTarget );
				o.GetComponent<EnemyProjectileController>().speed = fireSpeed;
				o.GetComponent<EnemyProjectileController>().StartProjectile( );
		}
		if( shootType == 3 ) {
			// The beam is parented to the enemy with its collider off. AcivateBeam makes it opaque
			// and solid one second later, and DeacivateBeam destroys it 0.1 s after that.
			if( laserBeam == null ) {
				GameObject o = ( GameObject ) Instantiate( resLaserBeam, rigidbody.position, rigidbody.rotation );
					o.collider.enabled = false;
				o.transform.LookAt( vTarget );
				o.transform.Rotate(new Vector3(0,180,0));
				o.transform.parent = transform;
				o.transform.Translate( transform.forward * 10 );
				laserBeam = o;	
				Invoke("AcivateBeam", 1);
			}
		}
		
		if( shootType == 4 ) {
			// Not aimed here; the bSeeker flag makes the projectile steer itself toward the ship.
			GameObject o = ( GameObject ) Instantiate( resProjectile, rigidbody.position, rigidbody.rotation );
			o.GetComponent<EnemyProjectileController>().speed = fireSpeed;
			o.GetComponent<EnemyProjectileController>().bSeeker = true;
			o.GetComponent<EnemyProjectileController>().StartProjectile( );			
		}
		return true;
	}
	
	void AcivateBeam() {	
		// A kill before this removes the beam, and there is nothing left to activate.
		if( laserBeam == null ) return;
		Color c = laserBeam.renderer.material.color;
		c.a = 1;
		laserBeam.renderer.material.color = c;
		laserBeam.collider.enabled = true;
		
		Invoke( "DeacivateBeam", 0.1f);
	}
	
	void DeacivateBeam() {		
		DestroyImmediate( laserBeam );
		laserBeam = null;
	}
	
	/// <summary>
	/// A due time of 0 makes the next Update move to FadeStayInvisible, so the current alpha is
	/// held for 3 s before fading back in.
	/// </summary>
	public void Hit() {
		if( bCanBecomeInvisible ) {
			Color c = gameObject.renderer.material.color;	
			c.a += Time.deltaTime / fadeTime;
			gameObject.renderer.material.color = c;	
			
			invisibleState = FadeState.FadeBecomeInvisible;
			nextInvisibaleStateTime = 0;			
		}
	}
}

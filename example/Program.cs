/*
 * Runs the game headless on the stub engine. It registers the two level builders, loads the start
 * screen and simulates the click on the start text. It then waits, frame by frame, until the Game
 * level has been swapped in, and runs 3601 more frames of 1/60 s. In those frames it presses N for
 * one frame at 45 s, hits the enemy nearest the ship whenever the ship may fire, and logs the
 * state once per simulated second. The builders put every object straight into the scene;
 * Engine.Prefab pulls the templates back out, so only their Instantiate copies take part in play.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: does the host's part that the engine and its scenes would do. It builds the two levels
/// in code (art is a blank placeholder), launches from the start screen and runs a minute of the game
/// as fast as it can, printing a line a second. It also stands in for the player's own shots, which
/// are not among these scripts.
/// </summary>
public static class Program {
	
	/// <summary>
	/// A fixed step, so that 60 frames advance Time.time by one second; both loops count time
	/// through it.
	/// </summary>
	const float Step = 1 / 60f;
	
	public static void Main() {
		Engine.levels["Start"] = BuildStart;
		Engine.levels["Game"] = BuildGame;
		// LoadLevel only records the name; the Frame call below runs BuildStart and then the first
		// Start and Update calls of its scripts.
		Application.LoadLevel( "Start" );
		Engine.Frame( Step );
		Console.WriteLine( "Start screen: launch" );
		// SendMessage calls OnMouseUp on every component of StartText that has it. The loop below
		// then runs until some frame has replaced the scene with the Game level.
		GameObject.Find( "StartText" ).SendMessage( "OnMouseUp", null );
		while( Application.loadedLevelName != "Game" ) {
			Engine.Frame( Step );
		}
		Console.WriteLine( "Loaded Game at " + Time.time.ToString( "0.00" ) + " s" );
		
		float nextShot = 0;
		// Frames 0 to 3600 inclusive make 3601 frames, about 60 s. The check frame % 60 == 0
		// therefore prints 61 lines, the first one right after the load.
		for( int frame = 0; frame <= 60 * 60; frame++ ) {
			// Frame 2700 is 45 s in. The key is held for exactly that frame, so Input.GetKeyDown
			// reports it once.
			if( frame == 45 * 60 ) {
				Engine.keys.Add( KeyCode.N );
			}
			Engine.Frame( Step );
			// Frame has already copied keys into keysBefore. Clearing the set now lets the key go
			// up in the next frame.
			Engine.keys.Clear();
			
			// Looked up by name every frame, so a level reload never leaves the loop holding
			// destroyed objects.
			GameObject master = GameObject.Find( "_GameMaster" );
			ShipController ship = GameObject.Find( "Raumschiff" ).GetComponent<ShipController>();
			// The player's shots: every half second the enemy nearest to the ship is hit.
			if( Time.time >= nextShot && Time.time >= ship.nextFire ) {
				nextShot = Time.time + 0.5f;
				// Can be null once no enemy is left, hence the check below.
				GameObject enemy = master.GetComponent<EnemyMasterController>().findNearestEnemey( ship.transform.position );
				if( enemy != null ) {
					// One point of damage per shot; an enemy of the first type dies on its second
					// hit.
					enemy.GetComponent<EnemyController>().DestuctObject( 1 );
				}
			}
			
			if( frame % 60 == 0 ) {
				GameController game = master.GetComponent<GameController>();
				// The enemy count includes every scene object that has an EnemyController and is
				// not dead, whatever its wave.
				Console.WriteLine( "{0,6:0.00} s  {1}  banner \"{2}\"  enemies {3,2}  score {4,4}  lives {5}  extra {6,2}  dead {7}  invincible {8}",
					Time.time, Application.loadedLevelName, GameObject.Find( "WaveText" ).GetComponent<TextMesh>().text,
					Engine.scene.Select( g => g.GetComponent<EnemyController>() ).Count( e => e != null && !e.dead ),
					game.score, game.lives, ship.extra, ship.isDead(), ship.isInvincible );
			}
		}
	}
	
	public static void BuildStart() {
		// The fader's alpha starts at 0, so it is transparent until FadeDown raises it.
		new GameObject( "Fader", typeof( FaderScript ), typeof( Renderer ) ).renderer.material.color = new Color( 0, 0, 0, 0 );
		new GameObject( "Duese1", typeof( ParticleSystem ) );
		new GameObject( "Duese2", typeof( ParticleSystem ) );
		new GameObject( "Raumschiff", typeof( Rigidbody ), typeof( Animation ) ).animation.Play();
		// The level that the click on the start text loads.
		new GameObject( "StartText", typeof( StartTextScript ) ).GetComponent<StartTextScript>().levelName = "Game";
	}
	
	public static void BuildGame() {
		// Prefab takes the template out of the scene. It is then neither updated nor found by
		// name, and the scripts reach it only through the fields set below.
		GameObject pointsText = Engine.Prefab( new GameObject( "PointsText", typeof( TextMesh ), typeof( PointsTextScript ) ) );
		GameObject infoBoxEnemy = Engine.Prefab( new GameObject( "InfoBoxEnemy", typeof( TextMesh ), typeof( Renderer ), typeof( Rigidbody ) ) );
		GameObject infoBoxBonus = Engine.Prefab( new GameObject( "InfoBoxBonus", typeof( TextMesh ), typeof( Renderer ), typeof( Rigidbody ) ) );
		GameObject shot = Engine.Prefab( new GameObject( "EnemyShot", typeof( EnemyProjectileController ), typeof( Rigidbody ), typeof( Renderer ), typeof( Collider ) ) );
		// The radius of the sphere that the stub's overlap check uses: 0.2 for a plain shot,
		// against 1.5 for the laser beam.
		shot.collider.radius = 0.2f;
		GameObject laserBeam = Engine.Prefab( new GameObject( "LaserBeam", typeof( EnemyProjectileController ), typeof( Rigidbody ), typeof( Renderer ), typeof( Collider ) ) );
		laserBeam.collider.radius = 1.5f;
		
		GameObject capsule = Engine.Prefab( new GameObject( "Capsule", typeof( CapsuleController ), typeof( Rigidbody ), typeof( Collider ) ) );
		// Instantiate copies fields memberwise, so every dropped capsule refers to these same two
		// templates.
		capsule.GetComponent<CapsuleController>().resPoints = pointsText;
		capsule.GetComponent<CapsuleController>().resInfoBoxBonus = infoBoxBonus;
		
		// Types 1 to 6: shootType 1, 2, 3, 4, 1, 2; the sixth can become invisible.
		GameObject[] enemys = new GameObject[6];
		for( int i = 0; i < 6; i++ ) {
			enemys[i] = Engine.Prefab( new GameObject( "Enemy" + ( i + 1 ), typeof( EnemyController ), typeof( Rigidbody ), typeof( Renderer ), typeof( Collider ), typeof( ParticleSystem ) ) );
			EnemyController e = enemys[i].GetComponent<EnemyController>();
			// i % 4 + 1 gives shootType 1, 2, 3, 4, 1, 2 for i = 0 to 5.
			e.shootType = i % 4 + 1;
			// Points run 10 to 60 in steps of 10. With integer i / 2, hitPoints run 2, 2, 3, 3, 4,
			// 4.
			e.points = 10 * ( i + 1 );
			e.hitPoints = 2 + i / 2;
			e.bCanBecomeInvisible = i == 5;
			e.resProjectile = shot;
			e.resLaserBeam = laserBeam;
			e.resExtra = capsule;
			e.resInfoBoxEnemy = infoBoxEnemy;
			e.pointsText = pointsText;
		}
		
		// Both controllers sit on one object named _GameMaster, which Main and the tests look up
		// by that name.
		GameObject master = new GameObject( "_GameMaster", typeof( GameController ), typeof( EnemyMasterController ) );
		EnemyMasterController enemyMaster = master.GetComponent<EnemyMasterController>();
		enemyMaster.enemys1 = enemys[0];
		enemyMaster.enemys2 = enemys[1];
		enemyMaster.enemys3 = enemys[2];
		enemyMaster.enemys4 = enemys[3];
		enemyMaster.enemys5 = enemys[4];
		enemyMaster.enemys6 = enemys[5];
		enemyMaster.ufo = Engine.Prefab( new GameObject( "Ufo", typeof( UfoController ), typeof( Animation ) ) );
		
		// The ship is a live scene object, not a prefab, and it starts at z = -7.
		GameObject ship = new GameObject( "Raumschiff", typeof( ShipController ), typeof( Rigidbody ), typeof( Collider ) );
		ship.tag = "Player";
		ship.transform.position = new Vector3( 0, 0, -7 );
		// PS_Hit is a child of the ship, so Engine.Kill of the ship takes it as well.
		new GameObject( "PS_Hit", typeof( ParticleSystem ) ).transform.parent = ship.transform;
		
		new GameObject( "WaveText", typeof( TextMesh ), typeof( Animation ) );
		new GameObject( "TimeLine", typeof( LevelTimerScript ) );
		new GameObject( "Shaker", typeof( ShakerScript ) );
		
		// The path ends where the formation's top-left enemy stands.
		iTweenPath path = new GameObject( "EnemyPath", typeof( iTweenPath ) ).GetComponent<iTweenPath>();
		path.pathName = "EnemyPath";
		// The last node, (-4, 0, 1.5), is the top-left slot. The tests place slot (3, 2) at x = -4
		// + 2.1 and z = 1.5 - 2, which makes 0.7 per column and 1 per row.
		path.nodes = new Vector3[] { new Vector3( -12, 0, -6 ), new Vector3( -8, 0, -3 ), new Vector3( -2, 0, -2 ), new Vector3( -4, 0, 1.5f ) };
	}
}

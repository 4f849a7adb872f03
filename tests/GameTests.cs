/*
 * xUnit tests that drive the stub engine through Program's level builders. Each test starts with
 * Load, which registers the builders, clears the held keys, swaps in a level and runs one frame.
 * The test then advances time with Run or single Engine.Frame calls and inspects objects that it
 * finds by name or component. Time.time is never reset, so it keeps growing from one test to the
 * next. For that reason every timing is measured from the time that Load returns or from a
 * position read earlier.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in holds static state: one test at a time.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

/// <summary>
/// A test for each thing the game does, through the scenes that the start builds, then the rules
/// they rest on.
/// </summary>
public class GameTests {
	
	const float Step = 1 / 60f;
	
	// Loads a level of the start's and runs its first frame; returns the time it began.
	static float Load( string level ) {
		Engine.levels["Start"] = Program.BuildStart;
		Engine.levels["Game"] = Program.BuildGame;
		// Clears keys left held by an earlier test, so that no key reads as pressed in this one.
		Engine.keys.Clear();
		Application.LoadLevel( level );
		Engine.Frame( Step );
		// The frame just run replaced the previous test's scene. Its start time is returned
		// because Time.time carries over from earlier tests.
		return Time.time;
	}
	
	static void Run( float seconds ) {
		float end = Time.time + seconds;
		// Stops at the first frame at or past the end time, so time overshoots by up to one step.
		// Run(0.5f) takes 30 or 31 frames, depending on float rounding.
		while( Time.time < end ) {
			Engine.Frame( Step );
		}
	}
	
	// The objects that an action puts into the scene.
	static GameObject[] Added( System.Action action ) {
		GameObject[] before = Engine.scene.ToArray();
		action();
		// Except compares references and sees only objects still in the scene, so an object that
		// the action both creates and destroys is not returned.
		return Engine.scene.Except( before ).ToArray();
	}
	
	static EnemyController[] Enemies() {
		// Prefabs are out of the scene, so only live enemies are returned.
		return Engine.scene.Select( g => g.GetComponent<EnemyController>() ).Where( e => e != null ).ToArray();
	}
	
	static EnemyMasterController Master { get { return GameObject.Find( "_GameMaster" ).GetComponent<EnemyMasterController>(); } }
	static GameController Game { get { return GameObject.Find( "_GameMaster" ).GetComponent<GameController>(); } }
	static ShipController Ship { get { return GameObject.Find( "Raumschiff" ).GetComponent<ShipController>(); } }
	static TextMesh Banner { get { return GameObject.Find( "WaveText" ).GetComponent<TextMesh>(); } }
	
	// The one shot that the first enemy of a new game fires with this shootType once enemies may fire.
	static GameObject FireOnceAllowed( int shootType ) {
		Load( "Game" );
		// 6.5 s is past the point, 6.2 s after the load, from which enemies may fire.
		Run( 6.5f );
		EnemyController enemy = Enemies()[0];
		enemy.shootType = shootType;
		// Single fails the test unless the shot adds exactly one object.
		return Added( () => enemy.DoShoot() ).Single();
	}
	
	static GameObject Spawn( GameObject prefab, Vector3 at ) {
		// (0, 0, 0, 1) is the identity rotation.
		return ( GameObject ) Object.Instantiate( prefab, at, new Quaternion( 0, 0, 0, 1 ) );
	}
	
	[Fact]
	public void ClickOnStartTextFadesLaunchesAndLoadsTheLevelAfterASecond() {
		Load( "Start" );
		GameObject fader = GameObject.Find( "Fader" ), ship = GameObject.Find( "Raumschiff" );
		GameObject.Find( "StartText" ).SendMessage( "OnMouseUp", null );
		Run( 0.5f );
		// The fader's alpha equals the seconds since FadeDown, so about 0.5 after half a second.
		Assert.InRange( fader.renderer.material.color.a, 0.4f, 0.6f );
		Assert.True( GameObject.Find( "Duese1" ).particleSystem.isPlaying && GameObject.Find( "Duese2" ).particleSystem.isPlaying );
		Assert.False( ship.animation.isPlaying );
		Assert.InRange( ship.rigidbody.velocity.z, -32, -29 );
		Assert.Equal( "Start", Application.loadedLevelName );
		// 1.05 s in total: the alpha is clamped at 1 and the Game level has been loaded.
		Run( 0.55f );
		Assert.Equal( 1, fader.renderer.material.color.a );
		Assert.Equal( "Game", Application.loadedLevelName );
	}
	
	[Fact]
	public void FirstWaveFliesInWithItsBannerTwoExtrasAndTheHint() {
		float t0 = Load( "Game" );
		EnemyController[] enemys = Enemies();
		// The first wave has 32 enemies, all of the first type, worth 10 points each.
		Assert.Equal( 32, enemys.Length );
		Assert.All( enemys, e => Assert.Equal( 10, e.points ) );
		Assert.Equal( "Wave 1", Banner.text );
		float top = 0;
		for( int i = 0; i < 150; i++ ) {
			Engine.Frame( Step );
			top = System.Math.Max( top, Banner.color.a );
		}
		// Over 150 frames (2.5 s) the banner's alpha peaks at about 0.5.
		Assert.InRange( top, 0.49f, 0.51f );
		Run( 2.5f );
		Assert.True( Banner.color.a <= 0 );
		
		// Marching and firing wait 3 s after the 3.2 s launch of the wave.
		Assert.Equal( t0 + 6.2f, Ship.nextFire, 3 );
		Assert.All( enemys, e => Assert.Equal( t0 + 6.2f, e.canShootAt, 3 ) );
		// Slot (3, 2) against the path end (-4, 0, 1.5): x = -4 + 3 × 0.7 = -1.9 and z = 1.5 - 2 ×
		// 1 = -0.5.
		Vector3 slot = enemys.Single( e => e.offsetPoint.x == 3 && e.offsetPoint.y == 2 ).transform.position;
		Assert.Equal( -4 + 2.1f, slot.x, 3 );
		Assert.Equal( 1.5f - 2, slot.z, 3 );
		
		EnemyController hinted = enemys.Single( e => e.hingeJoint != null );
		Assert.Equal( new Vector2( 0, 3 ), hinted.offsetPoint );
		Assert.Contains( "These are the enemys", hinted.hingeJoint.connectedBody.GetComponent<TextMesh>().text );
		Assert.Equal( 2, enemys.Count( e => !e.SetRandomExtra() ) );
	}
	
	[Fact]
	public void PressingNSkipsToTheNextWaveWithoutTheHint() {
		Load( "Game" );
		EnemyController[] first = Enemies();
		Engine.keys.Add( KeyCode.N );
		// One frame with N held, then released, so GetKeyDown sees exactly one press.
		Engine.Frame( Step );
		Engine.keys.Clear();
		// == here is the stub's Object operator, which treats a destroyed object as null.
		Assert.All( first, e => Assert.True( e == null ) );
		Assert.Equal( "Wave 2", Banner.text );
		// The second wave holds 16 enemies of the second type, worth 20 points each.
		Assert.Equal( 16, Enemies().Count( e => e.points == 20 ) );
		Assert.DoesNotContain( Enemies(), e => e.hingeJoint != null );
	}
	
	[Fact]
	public void EnemyMarchesRightDownLeftDownAndOnlySidewaysAfterFiveDownSteps() {
		float t0 = Load( "Game" );
		Transform enemy = Enemies()[0].transform;
		// Advances to t0 + 6.2, the moment marching begins, before p0 is taken.
		Run( t0 + 6.2f - Time.time );
		Vector3 p0 = enemy.position;
		Run( 2.5f );
		// 2.5 s of marching moves the enemy about 1.1 to the right and not at all in z.
		Assert.InRange( enemy.position.x - p0.x, 1.05f, 1.15f );
		Assert.Equal( p0.z, enemy.position.z );
		Run( 3.5f );
		// After 6 s the enemy has taken one step down of exactly 1.
		Assert.Equal( p0.z - 1, enemy.position.z, 4 );
		Assert.InRange( enemy.position.x - p0.x, 2, 2.19f );
		// After 40 s of marching it has made five steps down. Past that, the next second changes
		// only x.
		Run( 34 );
		Assert.Equal( p0.z - 5, enemy.position.z, 4 );
		float x = enemy.position.x;
		Run( 1 );
		Assert.NotEqual( x, enemy.position.x );
		Assert.Equal( p0.z - 5, enemy.position.z, 4 );
	}
	
	[Fact]
	public void EnemyFiresOnlyFromCanShootAtOneAimedShotOrThree() {
		Load( "Game" );
		EnemyController enemy = Enemies()[0];
		// Before canShootAt, DoShoot returns false and adds nothing.
		Assert.Empty( Added( () => Assert.False( enemy.DoShoot() ) ) );
		Run( 6.5f );
		Vector3 ship = Ship.transform.position;
		GameObject shot = Added( () => Assert.True( enemy.DoShoot() ) ).Single();
		// The expected velocity points at the ship with a length of 5.
		Vector3 aim = ( ship - enemy.transform.position ) * ( 5 / ( ship - enemy.transform.position ).magnitude );
		Assert.Equal( aim.x, shot.rigidbody.velocity.x, 3 );
		Assert.Equal( aim.z, shot.rigidbody.velocity.z, 3 );
		
		enemy.shootType = 2;
		// For each shot, the x where its straight line crosses the ship's z: x + vx × (ship.z - z)
		// / vz. The three shots land 0.4 left of the ship, at the ship, and 0.4 right of it.
		float[] hits = Added( () => enemy.DoShoot() ).Select( s => s.transform.position.x + s.rigidbody.velocity.x * ( ship.z - s.transform.position.z ) / s.rigidbody.velocity.z ).OrderBy( x => x ).ToArray();
		Assert.Equal( 3, hits.Length );
		Assert.Equal( ship.x - 0.4f, hits[0], 3 );
		Assert.Equal( ship.x, hits[1], 3 );
		Assert.Equal( ship.x + 0.4f, hits[2], 3 );
		
		// Moved to z = -18.5, the shot is gone after a single frame.
		shot.transform.position = new Vector3( 0, 0, -18.5f );
		Engine.Frame( Step );
		Assert.True( shot == null );
	}
	
	[Fact]
	public void LaserBeamTurnsSolidAfterASecondAndGoesATenthLater() {
		GameObject beam = FireOnceAllowed( 3 );
		// The beam starts without a live collider and gets one a little after a second: not at
		// 0.95 s, but by 1.05 s.
		Assert.False( beam.collider.enabled );
		Run( 0.95f );
		Assert.False( beam.collider.enabled );
		Run( 0.1f );
		Assert.True( beam.collider.enabled );
		Run( 0.1f );
		Assert.True( beam == null );
		
		// A kill in the second before the beam turns solid leaves no activation to fail.
		EnemyController enemy = Enemies()[0];
		enemy.DoShoot();
		Run( 0.75f );
		enemy.DestuctObject( 10 );
		// Engine.Send writes script exceptions to standard error. Capturing it while the beam's
		// timer runs shows whether killing its enemy first made anything throw.
		System.IO.TextWriter stderr = System.Console.Error;
		System.IO.StringWriter errors = new System.IO.StringWriter();
		System.Console.SetError( errors );
		Run( 0.5f );
		System.Console.SetError( stderr );
		Assert.Equal( "", errors.ToString() );
	}
	
	[Fact]
	public void SeekerTurnsToTheShipUntilZMinusFive() {
		GameObject seeker = FireOnceAllowed( 4 );
		Ship.transform.position = new Vector3( 4, 0, -7 );
		Run( 0.3f );
		Vector3 aim = Ship.transform.position - seeker.transform.position;
		// The seeker's heading matches the direction to the ship to one decimal.
		Assert.Equal( aim.x / aim.z, seeker.rigidbody.velocity.x / seeker.rigidbody.velocity.z, 1 );
		while( seeker.transform.position.z > -5 ) {
			Engine.Frame( Step );
		}
		// One more frame after crossing z = -5, so the controller's own check has run.
		Engine.Frame( Step );
		Assert.False( seeker.GetComponent<EnemyProjectileController>().bSeeker );
		Vector3 heading = seeker.rigidbody.velocity;
		Ship.transform.position = new Vector3( -4, 0, -7 );
		Run( 0.2f );
		// With bSeeker off, moving the ship no longer changes the velocity.
		Assert.Equal( heading, seeker.rigidbody.velocity );
	}
	
	[Fact]
	public void WaveClockRaisesSpeedUpLevelAndANewWaveResetsIt() {
		Load( "Game" );
		Run( 30 );
		// After 30 s, (Time.time - startTime) / 30 is about 1.
		Assert.Equal( 1, Master.speedUpLevel, 1 );
		Engine.keys.Add( KeyCode.N );
		Engine.Frame( Step );
		Engine.keys.Clear();
		Assert.Equal( 0, Master.speedUpLevel );
	}
	
	[Fact]
	public void SecondHitKillsScoresAndDropsTheExtraOnceAndTheLastKillStartsWaveTwo() {
		Load( "Game" );
		Run( 6.5f );
		// Index 5 in scene order; index 6 below gives a different enemy.
		EnemyController enemy = Enemies()[5];
		enemy.SetRandomExtra();
		// Reads the private ExtraID through reflection, to compare it with the capsule's.
		object extraID = typeof( EnemyController ).GetField( "ExtraID", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( enemy );
		// The first hit only starts the particles and scores nothing.
		enemy.DestuctObject( 1 );
		Assert.True( enemy.particleSystem.isPlaying );
		Assert.Equal( 0, Game.score );
		
		GameObject[] added = Added( () => enemy.DestuctObject( 1 ) );
		Assert.Equal( 10, Game.score );
		// Queried 0.01 from the killed enemy, the nearest enemy is still another one, so a dead
		// enemy is not counted.
		Assert.NotSame( enemy.gameObject, Master.findNearestEnemey( enemy.transform.position + new Vector3( 0, 0, 0.01f ) ) );
		Assert.False( enemy.renderer.enabled );
		Assert.Equal( "10", added.Single( g => g.GetComponent<PointsTextScript>() != null ).GetComponent<TextMesh>().text );
		CapsuleController capsule = added.Single( g => g.GetComponent<CapsuleController>() != null ).GetComponent<CapsuleController>();
		Assert.Equal( extraID, capsule.extraID );
		// The dropped capsule drifts towards the ship at 2 units per second in z.
		Assert.Equal( -2, capsule.rigidbody.velocity.z );
		// The first capsule comes with a hinged info box; the second one, dropped below, comes
		// without.
		Assert.NotNull( capsule.hingeJoint );
		// Hitting an enemy that is already dead adds no points.
		enemy.DestuctObject( 1 );
		Assert.Equal( 10, Game.score );
		Run( 0.55f );
		Assert.True( enemy == null );
		
		EnemyController second = Enemies()[6];
		second.SetRandomExtra();
		Assert.Null( Added( () => second.DestuctObject( 2 ) ).Single( g => g.GetComponent<CapsuleController>() != null ).GetComponent<HingeJoint>() );
		// Killing every remaining enemy starts the second wave.
		foreach( EnemyController e in Enemies().Where( e => !e.dead ) ) {
			e.DestuctObject( 10 );
		}
		Assert.Equal( "Wave 2", Banner.text );
	}
	
	[Fact]
	public void FadingEnemyStaysFaintlyVisibleAndAHitRestartsItsCycle() {
		Load( "Game" );
		// Copies of the sixth type, the only one that can become invisible.
		EnemyController fading = Spawn( Master.enemys6, new Vector3( 0, 0, 0 ) ).GetComponent<EnemyController>();
		EnemyController hit = Spawn( Master.enemys6, new Vector3( 3, 0, 0 ) ).GetComponent<EnemyController>();
		foreach( EnemyController e in new[] { fading, hit } ) {
			// Set directly, because these copies do not arrive with a wave.
			e.moveAlone = false;
			e.bActive = true;
		}
		Run( 0.25f );
		hit.Hit();
		float alpha = hit.renderer.material.color.a;
		Run( 2 );
		// 2.25 s after activation, the fading enemy sits at its lowest alpha, 0.08, rather than 0.
		Assert.Equal( 0.08f, fading.renderer.material.color.a );
		// The hit enemy's alpha has not moved since the hit, so its cycle began again.
		Assert.Equal( alpha, hit.renderer.material.color.a );
		Run( 2.35f );
		// 4.6 s after activation, the fading enemy is fully visible again.
		Assert.True( fading.renderer.material.color.a >= 1 );
	}
	
	[Fact]
	public void CapsuleGivesTheShipItsExtraAndShowsItsHint() {
		Load( "Game" );
		Vector3 ship = Ship.transform.position;
		GameObject prefab = Master.enemys1.GetComponent<EnemyController>().resExtra;
		GameObject capsule = null;
		// The capsule is spawned on the ship, and the next frame's overlap check picks it up.
		GameObject[] added = Added( () => { capsule = Spawn( prefab, ship ); Engine.Frame( Step ); } );
		// extraID 0 pays 100 points and becomes the ship's current extra.
		Assert.Equal( 100, Game.score );
		Assert.Equal( 0, Ship.extra );
		Assert.Contains( added, g => g.GetComponent<TextMesh>() != null && g.GetComponent<TextMesh>().text == "100 Points" );
		Assert.True( capsule == null );
		
		// Extra 4, the shield, makes the ship invincible and adds no points.
		Spawn( prefab, ship ).GetComponent<CapsuleController>().extraID = 4;
		Engine.Frame( Step );
		Assert.True( Ship.isInvincible );
		Assert.Equal( 100, Game.score );
		
		// A capsule that overlaps an enemy is not collected and does not change the ship's extra.
		capsule = Spawn( prefab, Enemies()[0].transform.position );
		capsule.GetComponent<CapsuleController>().extraID = 2;
		Engine.Frame( Step );
		Assert.False( capsule == null );
		Assert.Equal( 0, Ship.extra );
		
		capsule.transform.position = new Vector3( 8, 0, 0 );
		capsule.GetComponent<CapsuleController>().ShowInfoText();
		Rigidbody infoBox = capsule.hingeJoint.connectedBody;
		Run( 3.25f );
		// 3.25 s after ShowInfoText, the info box's alpha is about 0.75.
		Assert.InRange( infoBox.renderer.material.color.a, 0.74f, 0.76f );
		// At z = -10.5 the capsule is removed, and its info box with it.
		capsule.transform.position = new Vector3( 8, 0, -10.5f );
		Engine.Frame( Step );
		Assert.True( capsule == null && infoBox == null );
	}
	
	[Fact]
	public void EnemyShotCostsALifeUnlessTheShipIsInvincibleOrDead() {
		Load( "Game" );
		GameObject shaker = GameObject.Find( "Shaker" );
		GameObject prefab = Master.enemys1.GetComponent<EnemyController>().resProjectile;
		System.Func<GameObject> shoot = () => {
			// The shot is spawned on the ship, so it overlaps the ship in the next frame.
			GameObject s = Spawn( prefab, Ship.transform.position );
			Engine.Frame( Step );
			return s;
		};
		shoot();
		// After one more frame, a life has been lost.
		Engine.Frame( Step );
		Assert.Equal( 2, Game.lives );
		Assert.True( GameObject.Find( "PS_Hit" ).particleSystem.isPlaying );
		// The shaker was built at the origin, so any offset from zero means that it is shaking.
		Assert.NotEqual( Vector3.zero, shaker.transform.position );
		Run( 0.5f );
		// After half a second it is back at rest.
		Assert.Equal( Vector3.zero, shaker.transform.position );
		
		Ship.ActivateExtra( 4 );
		// While the ship is invincible, the shot is destroyed and no life is lost.
		Assert.True( shoot() == null );
		Assert.Equal( 2, Game.lives );
		
		Ship.isInvincible = false;
		// With one life left, the shot takes the last life and leaves the ship dead. A shot after
		// that stays in the scene and lives stay at 0.
		Game.lives = 1;
		shoot();
		Assert.True( Ship.isDead() );
		Assert.False( shoot() == null );
		Assert.Equal( 0, Game.lives );
	}
	
	[Fact]
	public void UfoCrossesOnceAWaveTenToThirtySecondsIn() {
		float t0 = Load( "Game" );
		// Waits for the ufo but gives up at 31 s, so the range check below reports a late arrival.
		while( GameObject.Find( "Ufo" ) == null && Time.time < t0 + 31 ) {
			Engine.Frame( Step );
		}
		Assert.InRange( Time.time - t0, 10, 30.05f );
		GameObject ufo = GameObject.Find( "Ufo" );
		// The ufo enters at x = 8. It is near x = 0 after 3.75 s and gone after 7.55 s.
		Assert.Equal( 8, ufo.transform.position.x );
		Run( 3.75f );
		Assert.InRange( ufo.transform.position.x, -0.15f, 0.15f );
		Run( 3.8f );
		Assert.True( ufo == null );
		Run( 1 );
		// No second ufo appears in the following second.
		Assert.True( GameObject.Find( "Ufo" ) == null );
	}
	
	[Fact]
	public void NearestEnemyIsFoundInTheXZPlaneAndNullWhenNoneIsLeft() {
		Load( "Game" );
		Run( 6.5f );
		Vector3 src = new Vector3( 1, 0, -3 );
		// Nearest by squared distance in x and z only; y is ignored.
		GameObject nearest = Enemies().OrderBy( e => Mathf.Pow( e.transform.position.x - src.x, 2 ) + Mathf.Pow( e.transform.position.z - src.z, 2 ) ).First().gameObject;
		Assert.Same( nearest, Master.findNearestEnemey( src ) );
		Master.destroyAllActive();
		// With every active enemy destroyed, the search returns null.
		Assert.Null( Master.findNearestEnemey( src ) );
	}
}

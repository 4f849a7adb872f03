/*
 * Spawns and tracks waves of enemies, picks which one shoots, shows the wave banner and launches a
 * UFO. StartWave takes the next row of waves, wrapping after the last, places its enemies on a
 * grid eight columns wide with staggered launch times, and gives extras to two random enemies.
 * RemoveEnemy, called by EnemyController on a kill, starts the next wave once the list is empty.
 * Each frame Update lets one random enemy shoot when the interval is due, fades the WaveText
 * banner up to half alpha and back down, and starts a UFO once its random start time has passed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemyMasterController : MonoBehaviour {
	
	private ArrayList enemys = new ArrayList();
	private int currentWave = -1;
	/// <summary>
	/// Seconds between enemy shots: 1 for waves 1 to 6, 0.5 for waves 7 to 12, through integer
	/// division in StartWave.
	/// </summary>
	private float enemyFireRate = 1;
	
	public bool bInGame;
	
	/// <summary>
	/// 0 is idle, 1 is the banner fading in and 2 is the banner fading out.
	/// </summary>
	private int animstate;
	
	public float speedUpLevel;
	
	/// <summary>
	/// Each row is one wave, and each value from 1 to 6 picks the prefab enemys1 to enemys6. Values
	/// are read in order into rows of eight.
	/// </summary>
	private int[][] waves = new int[][] { 
		new int[] { 1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1 },
		new int[] { 1,2,1,2,1,2,1,2,2,1,2,1,2,1,2,1,1,2,1,2,1,2,1,2,2,1,2,1,2,1,2,1 },
		new int[] { 4,4,4,4,4,4,4,4,3,3,3,3,3,3,3,3,2,2,2,2,2,2,2,2,1,1,1,1,1,1,1,1 },
		new int[] { 4,4,4,4,4,4,4,4,3,3,3,3,3,3,3,3,4,4,4,4,4,4,4,4,3,3,3,3,3,3,3,3 },
		new int[] { 1,2,3,4,5,5,5,4,2,3,4,5,5,5,4,3,3,5,5,5,5,4,3,2,4,5,5,5,4,3,2,1 },
		new int[] { 5,5,5,5,5,5,5,5,6,6,6,6,6,6,6,6,6,6,6,6,6,6,6,6,4,3,4,3,4,3,4,3 }
	};
	
	public GameObject enemys1;
	public GameObject enemys2;
	public GameObject enemys3;
	public GameObject enemys4;
	public GameObject enemys5;
	public GameObject enemys6;
	public GameObject ufo;
	
	GameObject ufoObj;
	
	float ufoStart;
	
	bool bUfoStarted;
	
	// Use this for initialization
	void Start () {
		StartWave();
	}
	
	/// <summary>
	/// Measures distance in the x–z plane; an enemy 3 and 4 units away on x and z scores 5. Returns
	/// null when no enemies are tracked.
	/// </summary>
	public GameObject findNearestEnemey(Vector3 src) {
		GameObject result = null;
		float dist = 0;
				
		foreach( GameObject o in enemys ) {
		
		float x, z, r;
			x = Mathf.Pow(Mathf.Abs(o.transform.position.x - src.x), 2);
			z = Mathf.Pow(Mathf.Abs(o.transform.position.z - src.z), 2);			
			r = Mathf.Sqrt( x + z );
			
			if( dist == 0 || r < dist ) {
				result = o;
				dist = r;
			}			
		}
		return result;
	}
	
	
	
	/// <summary>
	/// The banner starts fully transparent; setting animstate to 1 hands its fade to Update.
	/// </summary>
	public void ShowText( string text ) {
		GameObject o = GameObject.Find("WaveText");
		TextMesh textMesh = (TextMesh)o.GetComponent("TextMesh");
		textMesh.text = text;
		textMesh.color = new Color( 1, 1, 1, 0);
		
		o.animation.Stop();
		o.animation.Play();
		animstate = 1;
	}
	
	// Update is called once per frame
	void Update () {
		DoEnemyShoot();
		
		// Pressing N skips to the next wave, once a press.
		if( Input.GetKeyDown(KeyCode.N) ) {
			destroyAllActive();
			StartWave();
		}
		
		// Alpha rises by a quarter per second, so the banner reaches 0.5 in about 2 s and takes
		// another 2 s to fade out.
		if( animstate == 1 ) {
			GameObject o = GameObject.Find("WaveText");
			TextMesh textMesh = (TextMesh)o.GetComponent("TextMesh");
			Color newColor = textMesh.color;
			newColor.a += Time.deltaTime / 4;
			textMesh.color = newColor;
			if( newColor.a >= 0.5f ) 
				animstate = 2;
		}
		
		if( animstate == 2 ) {
			GameObject o = GameObject.Find("WaveText");
			TextMesh textMesh = (TextMesh)o.GetComponent("TextMesh");
			Color newColor = textMesh.color;
			newColor.a -= Time.deltaTime / 4;
			textMesh.color = newColor;
			if( newColor.a <= 0 ) 
				animstate = 0;
		}
		
		// bUfoStarted allows one UFO per wave even after the last one is gone; StartWave clears it
		// and sets a new start time 10 to 30 s ahead.
		if( ufoObj == null && ufoStart < Time.time && !bUfoStarted ) {
			startUfo();
		}				
	}
	
	public void RemoveEnemy( object obj ) {
		
		enemys.Remove( obj );
		
		if( enemys.Count == 0 ) {
			StartWave();	
		}
	}
	
	public void startUfo() {
		bUfoStarted = true;
		ufoObj = (GameObject) Instantiate( ufo, new Vector3(8, 0, 2.283f), new Quaternion(0,0,0,0)   );
		ufoObj.GetComponent<UfoController>().MoveTo( new Vector3(-8, 0, 2.283f ), 7.5f );
		
		ufoObj.animation.Play();
	}
	
	public void StartWave() {
		bUfoStarted = false;
		float spawnDelay = 0.1f;
		GameObject o = GameObject.Find("TimeLine");
		o.GetComponent<LevelTimerScript>().Reset();
		// currentWave starts at -1, so the first call plays row 0 and shows "Wave 1".
		currentWave++;
		int i = currentWave % waves.Length;		
		enemyFireRate = 1f / (1+currentWave / waves.Length);
		ShowText("Wave " + (currentWave + 1).ToString());
		
        ufoStart = Time.time + Random.Range(10f, 30f );
        float timeIndex = Time.time;

		GameObject startObj = null;
		
        // x starts at -1 so the first entry lands at column 0; the ninth entry wraps to (0, 1).
        int x = -1;
        int y = 0;

		foreach( int obj in waves[i] ) {
			x++;
			if( x == 8 ) {
				y++;	
				x = 0;
			}
			
			switch( obj ) {
				case 1:
					startObj = (GameObject) Instantiate( enemys1, new Vector3(-40, 0, -40), new Quaternion(0,180,0,0)   );
					break;
				case 2:
					startObj = (GameObject) Instantiate( enemys2, new Vector3(-40, 0, -40), new Quaternion(0,180,0,0)   );
					break;
				case 3:
					startObj = (GameObject) Instantiate( enemys3, new Vector3(-40, 0, -40), new Quaternion(0,180,0,0)   );
					break;
				case 4:
					startObj = (GameObject) Instantiate( enemys4, new Vector3(-40, 0, -40), new Quaternion(0,180,0,0)   );
					break;
				case 5:
					startObj = (GameObject) Instantiate( enemys5, new Vector3(-40, 0, -40), new Quaternion(0,180,0,0)   );
					break;
				case 6:
					startObj = (GameObject) Instantiate( enemys6, new Vector3(-40, 0, -40), new Quaternion(0,180,0,0)   );
					break;
			}
			EnemyController eController = (EnemyController) startObj.GetComponent("EnemyController");
                eController.startAt = timeIndex;
                eController.bActive = false;
                eController.offsetPoint = new Vector2( x, y );
                timeIndex += spawnDelay;
            
			enemys.Add( startObj );
			
			// In the first wave, the enemy at row 3, column 0 gets the introduction caption.
			if( currentWave == 0 && y == 3 && x == 0 ) {
				eController.ShowInfoText();				
			}
		}
		
                // Marching and shooting start 3 s after the last launch slot, when every 3 s path
                // is done. The ship's firing is held until then too.
                timeIndex += 3;

		
                foreach (GameObject a in enemys)
                {
                    EnemyController enemy = (EnemyController)a.GetComponent("EnemyController");
                    enemy.startMove = timeIndex;
                    enemy.canShootAt = timeIndex;
                }
			
			
			//set random extra
			((GameObject) enemys[UnityEngine.Random.Range(0, enemys.Count)]).GetComponent<EnemyController>().SetRandomExtra();
			while( !((GameObject) enemys[UnityEngine.Random.Range(0, enemys.Count)]).GetComponent<EnemyController>().SetRandomExtra() ) {}
			
			ShipController s = (ShipController)FindObjectOfType( typeof(ShipController) );
			s.nextFire = timeIndex;			
	}
	
	
	
	float nextEnemyFire;
	
	/// <summary>
	/// The interval is enemyFireRate / (1 + speedUpLevel), for example 1 / 2 = 0.5 s. The first
	/// loop counts enemies whose canShootAt has passed, and a random index below that count then
	/// picks from the whole list. With no ready enemy, Random.Range(0, 0) returns 0, and DoShoot
	/// refuses any enemy that is not yet ready.
	/// </summary>
	public void DoEnemyShoot() {
		if( Time.time > nextEnemyFire ) {
			nextEnemyFire = Time.time + enemyFireRate / ( 1 + speedUpLevel );
			
			int index = 0;			
			foreach( GameObject o in enemys ) {
				EnemyController eController = (EnemyController) o.GetComponent("EnemyController");
				if( eController.canShootAt <= Time.time  )
					index++;
			}

			int randomEnemey = Random.Range(0, index);
			
			index = 0;
			foreach( GameObject o in enemys ) {
				EnemyController eController = (EnemyController) o.GetComponent("EnemyController");
				if( index == randomEnemey )	{
					eController.DoShoot();
					break;
				}					
				index++;
			}
		}		
	}
	
	/// <summary>
	/// Destroys the enemies and swaps in an empty list without calling RemoveEnemy, so no wave is
	/// started from here.
	/// </summary>
	public void destroyAllActive() {
		foreach( GameObject obj in enemys ) {
			Destroy( obj );	
		}
		
		enemys = new ArrayList();
	}
}

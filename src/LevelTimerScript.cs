using UnityEngine;

/// <summary>
/// The wave's clock. It raises EnemyMasterController.speedUpLevel by one every 30 s of the wave.
/// </summary>
public class LevelTimerScript : MonoBehaviour {
	
	private float startTime;
	
	public void Reset() {
		startTime = Time.time;
	}
	
	void Update () {
		FindObjectOfType<EnemyMasterController>().speedUpLevel = ( Time.time - startTime ) / 30;
	}
}

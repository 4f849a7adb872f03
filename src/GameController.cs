using UnityEngine;

/// <summary>
/// Keeps the score and the lives, and the flag that enemies and capsules share.
/// </summary>
public class GameController : MonoBehaviour {
	
	public int score;
	public int lives = 3;
	public bool bCapsuleInfoShowed;
	
	public void addPoints( int points ) {
		score += points;
	}
	
	public void RemoveLive() {
		lives--;
	}
}

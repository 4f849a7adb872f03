using UnityEngine;

/// <summary>
/// Base of objects that glide to a target. MoveTo starts the glide; UpdateObjektMove returns this
/// frame's position on the way, the target on the frame it is reached, and Vector3.zero while no move
/// runs.
/// </summary>
public class ObjektMove : MonoBehaviour {
	
	private Vector3 startPos;
	private Vector3 targetPos;
	private float moveStart;
	private float moveTime;
	private bool bMoving;
	
	public void MoveTo( Vector3 target, float time ) {
		startPos = transform.position;
		targetPos = target;
		moveStart = Time.time;
		moveTime = time;
		bMoving = true;
	}
	
	public Vector3 UpdateObjektMove() {
		if( !bMoving ) {
			return Vector3.zero;
		}
		float fTime = ( Time.time - moveStart ) / moveTime;
		if( fTime >= 1 ) {
			bMoving = false;
			return targetPos;
		}
		return startPos + ( targetPos - startPos ) * fTime;
	}
	
	public bool isAtTarget() {
		return !bMoving;
	}
}

// A small replacement for the iTween plug-in, which no registry here serves: only what the game's
// scripts call, written from those calls.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour {
	private Vector3[] path;
	private float startTime;
	private float time;
	private float length;

	// Key, value, key, value … into a Hashtable.
	public static Hashtable Hash( params object[] args ) {
		Hashtable hash = new Hashtable();
		for( int i = 0; i < args.Length; i += 2 ) {
			hash[args[i]] = args[i + 1];
		}
		return hash;
	}

	// Moves the object along "path" at an even speed, so that it stands on the last point after
	// "time" seconds.
	public static void MoveTo( GameObject target, Hashtable args ) {
		iTween tween = target.AddComponent<iTween>();
		tween.path = ( Vector3[] ) args["path"];
		tween.time = Convert.ToSingle( args["time"] );
		tween.startTime = Time.time;
		for( int i = 1; i < tween.path.Length; i++ ) {
			tween.length += ( tween.path[i] - tween.path[i - 1] ).magnitude;
		}
	}

	void Update() {
		if( path == null ) return;
		float way = ( Time.time - startTime ) / time * length;
		Vector3 pos = path[path.Length - 1];
		for( int i = 1; i < path.Length && way < length; i++ ) {
			float step = ( path[i] - path[i - 1] ).magnitude;
			if( way <= step ) {
				pos = path[i - 1] + ( path[i] - path[i - 1] ) * ( way / step );
				break;
			}
			way -= step;
		}
		if( Time.time - startTime >= time ) path = null;
		transform.position = pos;
	}
}

// A named path of nodes in the scene.
public class iTweenPath : MonoBehaviour {
	public string pathName;
	public Vector3[] nodes;

	// A copy of the nodes of the scene's path of that name.
	public static Vector3[] GetPath( string requestedName ) {
		foreach( GameObject g in Engine.scene ) {
			iTweenPath p = g.GetComponent<iTweenPath>();
			if( p != null && p.pathName == requestedName ) return ( Vector3[] ) p.nodes.Clone();
		}
		return null;
	}
}

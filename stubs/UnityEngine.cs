// A plain stand-in for the part of the Unity 4 scripting API that the game's scripts call, not the
// engine: no rendering, no hierarchy maths, and no physics beyond moving rigidbodies by their velocity
// and a sphere overlap check. Engine, at the end, is the host's side that the start and the tests drive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

public enum KeyCode { N }

public struct Vector2 {
	public float x, y;
	public Vector2( float x, float y ) { this.x = x; this.y = y; }
}

public struct Vector3 {
	public float x, y, z;
	public Vector3( float x, float y, float z ) { this.x = x; this.y = y; this.z = z; }
	public static Vector3 zero { get { return new Vector3( 0, 0, 0 ); } }
	public static Vector3 right { get { return new Vector3( 1, 0, 0 ); } }
	public static Vector3 up { get { return new Vector3( 0, 1, 0 ); } }
	public static Vector3 forward { get { return new Vector3( 0, 0, 1 ); } }
	public float magnitude { get { return (float)Math.Sqrt( x * x + y * y + z * z ); } }
	public static Vector3 operator +( Vector3 a, Vector3 b ) { return new Vector3( a.x + b.x, a.y + b.y, a.z + b.z ); }
	public static Vector3 operator -( Vector3 a, Vector3 b ) { return new Vector3( a.x - b.x, a.y - b.y, a.z - b.z ); }
	public static Vector3 operator *( Vector3 a, float f ) { return new Vector3( a.x * f, a.y * f, a.z * f ); }
	/// <summary>
	/// This stub compares each component exactly; Unity's Vector3 == also counts vectors within a
	/// small tolerance as equal.
	/// </summary>
	public static bool operator ==( Vector3 a, Vector3 b ) { return a.x == b.x && a.y == b.y && a.z == b.z; }
	public static bool operator !=( Vector3 a, Vector3 b ) { return !( a == b ); }
	internal static Vector3 Cross( Vector3 a, Vector3 b ) { return new Vector3( a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x ); }
}

public struct Quaternion {
	public float x, y, z, w;
	public Quaternion( float x, float y, float z, float w ) { this.x = x; this.y = y; this.z = z; this.w = w; }

	public static Quaternion AngleAxis( float angle, Vector3 axis ) {
		double half = angle * Math.PI / 360;
		Vector3 v = axis * (float)( Math.Sin( half ) / axis.magnitude );
		return new Quaternion( v.x, v.y, v.z, (float)Math.Cos( half ) );
	}

	public static Quaternion operator *( Quaternion a, Quaternion b ) {
		return new Quaternion( a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
		                       a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
		                       a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
		                       a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z );
	}

	public static Vector3 operator *( Quaternion q, Vector3 v ) {
		Vector3 u = new Vector3( q.x, q.y, q.z );
		Vector3 t = Vector3.Cross( u, v ) * 2;
		return v + t * q.w + Vector3.Cross( u, t );
	}

	// A Transform keeps its rotation normalised; an all-zero quaternion counts as no rotation.
	internal Quaternion Normalised() {
		float m = (float)Math.Sqrt( x * x + y * y + z * z + w * w );
		return m == 0 ? new Quaternion( 0, 0, 0, 1 ) : new Quaternion( x / m, y / m, z / m, w / m );
	}
}

public struct Color {
	public float r, g, b, a;
	public Color( float r, float g, float b, float a ) { this.r = r; this.g = g; this.b = b; this.a = a; }
}

public static class Mathf {
	public static float Pow( float f, float p ) { return (float)Math.Pow( f, p ); }
	public static float Abs( float f ) { return Math.Abs( f ); }
	public static float Sqrt( float f ) { return (float)Math.Sqrt( f ); }
}

public static class Random {
	static System.Random random = new System.Random();
	/// <summary>
	/// NextDouble stays below 1, so max is never returned here; Unity's float Random.Range includes
	/// max.
	/// </summary>
	public static float Range( float min, float max ) { return min + (float)random.NextDouble() * ( max - min ); }
	// max is excluded; max <= min gives min.
	public static int Range( int min, int max ) { return max <= min ? min : random.Next( min, max ); }
}

public static class Time {
	public static float time { get; internal set; }
	public static float deltaTime { get; internal set; }
}

public static class Input {
	// True only in the frame where the key goes down.
	public static bool GetKeyDown( KeyCode key ) { return Engine.keys.Contains( key ) && !Engine.keysBefore.Contains( key ); }
}

public static class Application {
	public static string loadedLevelName { get; internal set; }
	// The level is replaced at the start of the next frame.
	public static void LoadLevel( string name ) { Engine.nextLevel = name; }
}

public class Object {
	internal bool destroyed;
	public virtual string name { get; set; }
	internal virtual bool gone { get { return destroyed; } }

	// A destroyed object counts as null.
	public static bool operator ==( Object a, Object b ) {
		bool aNull = (object)a == null || a.gone, bNull = (object)b == null || b.gone;
		return aNull || bNull ? aNull && bNull : (object)a == (object)b;
	}
	public static bool operator !=( Object a, Object b ) { return !( a == b ); }

	// Copies the object's components with their fields, each Renderer with a Material of its own.
	public static Object Instantiate( Object original, Vector3 position, Quaternion rotation ) {
		// Only the object's own components are copied here; Unity's Instantiate also copies the
		// children under the object.
		GameObject source = (GameObject)original, copy = new GameObject( source.name );
		copy.tag = source.tag;
		copy.transform.localScale = source.transform.localScale;
		copy.transform.position = position;
		copy.transform.rotation = rotation;
		foreach( Component c in source.components.Where( c => !( c is Transform ) ) ) {
			Component k = (Component)c.MemberwiseClone();
			k.gameObject = copy;
			Renderer r = k as Renderer;
			if( (object)r != null ) r.material = new Material { color = r.material.color };
			copy.components.Add( k );
		}
		return copy;
	}

	// Takes effect at the end of the frame.
	public static void Destroy( Object obj ) { Engine.doomed.Add( obj as GameObject ); }
	public static void DestroyImmediate( Object obj ) { Engine.Kill( obj as GameObject ); }

	public static Object FindObjectOfType( Type type ) {
		return Engine.scene.SelectMany( g => g.components ).FirstOrDefault( type.IsInstanceOfType );
	}
	public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType( typeof( T ) ); }
}

// What GameObject and Component share: the tag and the ways to the object's components.
public abstract class ComponentHolder : Object {
	internal abstract GameObject owner { get; }
	public string tag { get { return owner.tagName; } set { owner.tagName = value; } }
	public Transform transform { get { return GetComponent<Transform>(); } }
	public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
	public Renderer renderer { get { return GetComponent<Renderer>(); } }
	public Collider collider { get { return GetComponent<Collider>(); } }
	public Animation animation { get { return GetComponent<Animation>(); } }
	public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
	public HingeJoint hingeJoint { get { return GetComponent<HingeJoint>(); } }

	public Component GetComponent( Type type ) { return owner.components.Find( type.IsInstanceOfType ); }
	public Component GetComponent( string type ) { return owner.components.Find( c => c.GetType().Name == type ); }
	public T GetComponent<T>() where T : Component { return (T)GetComponent( typeof( T ) ); }

	public Component[] GetComponentsInChildren( Type type ) {
		return owner.components.Where( type.IsInstanceOfType )
			.Concat( transform.children.SelectMany( t => t.GetComponentsInChildren( type ) ) ).ToArray();
	}
}

public sealed class GameObject : ComponentHolder {
	internal List<Component> components = new List<Component>();
	internal string tagName = "Untagged";
	internal override GameObject owner { get { return this; } }

	// A new GameObject stands in the scene; Engine.Prefab takes it out.
	public GameObject( string name, params Type[] components ) {
		this.name = name;
		AddComponent( typeof( Transform ) );
		foreach( Type type in components ) AddComponent( type );
		Engine.scene.Add( this );
	}

	public Component AddComponent( Type type ) {
		Component c = (Component)Activator.CreateInstance( type );
		c.gameObject = this;
		components.Add( c );
		return c;
	}
	public T AddComponent<T>() where T : Component { return (T)AddComponent( typeof( T ) ); }

	public static GameObject Find( string name ) { return Engine.scene.Find( g => g.name == name ); }

	public void SendMessage( string method, object value ) {
		// A component without the named method is skipped silently; Unity's SendMessage, by
		// default, logs an error when no component receives the message.
		foreach( Component c in components.ToArray() ) Engine.Send( c, method, value );
	}
}

public class Component : ComponentHolder {
	public GameObject gameObject;
	internal override GameObject owner { get { return gameObject; } }
	internal override bool gone { get { return gameObject.destroyed; } }
	public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
}

public class MonoBehaviour : Component {
	internal bool started;
	// Runs the named method after the delay, unless the object is destroyed by then.
	public void Invoke( string method, float time ) { Engine.invokes.Add( ( this, method, Time.time + time ) ); }
}

// Local and world values are the same; parent only records the child.
public class Transform : Component {
	Quaternion rot = new Quaternion( 0, 0, 0, 1 );
	Transform parentTransform;
	internal List<Transform> children = new List<Transform>();

	public Vector3 position { get; set; }
	public Vector3 localPosition { get { return position; } set { position = value; } }
	public Vector3 localScale { get; set; } = new Vector3( 1, 1, 1 );
	public Quaternion rotation { get { return rot; } set { rot = value.Normalised(); } }
	public Quaternion localRotation { get { return rotation; } set { rotation = value; } }
	public Vector3 forward { get { return rot * Vector3.forward; } }
	public Transform parent { get { return parentTransform; } set { parentTransform = value; value.children.Add( this ); } }

	public void LookAt( Vector3 target ) {
		Vector3 d = target - position;
		double yaw = Math.Atan2( d.x, d.z ), pitch = -Math.Atan2( d.y, Math.Sqrt( d.x * d.x + d.z * d.z ) );
		rotation = Quaternion.AngleAxis( (float)( yaw * 180 / Math.PI ), Vector3.up ) * Quaternion.AngleAxis( (float)( pitch * 180 / Math.PI ), Vector3.right );
	}

	// In the object's own space: z, then x, then y.
	public void Rotate( Vector3 euler ) {
		rotation = rot * Quaternion.AngleAxis( euler.y, Vector3.up ) * Quaternion.AngleAxis( euler.x, Vector3.right ) * Quaternion.AngleAxis( euler.z, Vector3.forward );
	}
	public void Rotate( float x, float y, float z ) { Rotate( new Vector3( x, y, z ) ); }
	public void Translate( Vector3 v ) { position = position + rot * v; }
}

public class Rigidbody : Component {
	public Vector3 velocity, angularVelocity;
	public Vector3 position { get { return transform.position; } }
	public Quaternion rotation { get { return transform.rotation; } }
}

public class Collider : Component {
	public bool enabled = true;
	public float radius = 0.5f;
}

public class Material {
	public Color color = new Color( 1, 1, 1, 1 );
}

public class Renderer : Component {
	public bool enabled = true;
	public Material material = new Material();
}

public class TextMesh : Component {
	public string text;
	public Color color = new Color( 1, 1, 1, 1 );
}

public class HingeJoint : Component {
	public Rigidbody connectedBody;
}

public class ParticleSystem : Component {
	public bool isPlaying;
	public void Play() { isPlaying = true; }
}

public class Animation : Component {
	public bool isPlaying;
	public void Play() { isPlaying = true; }
	public void Stop() { isPlaying = false; }
}

// The host's side: the scene, the registered levels, the held keys and the frame loop.
public static class Engine {
	public static List<GameObject> scene = new List<GameObject>();
	public static Dictionary<string, Action> levels = new Dictionary<string, Action>();
	public static HashSet<KeyCode> keys = new HashSet<KeyCode>();
	internal static HashSet<KeyCode> keysBefore = new HashSet<KeyCode>();
	internal static string nextLevel;
	internal static List<GameObject> doomed = new List<GameObject>();
	internal static List<(MonoBehaviour behaviour, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
	static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

	// A prefab is a GameObject outside the scene: not updated, not found, only copied by Instantiate.
	public static GameObject Prefab( GameObject g ) {
		scene.Remove( g );
		return g;
	}

	public static void Frame( float deltaTime ) {
		if( nextLevel != null ) {
			scene.ForEach( g => g.destroyed = true );
			scene.Clear();
			invokes.Clear();
			doomed.Clear();
			Application.loadedLevelName = nextLevel;
			nextLevel = null;
			levels[Application.loadedLevelName]();
		}
		Time.deltaTime = deltaTime;
		Time.time += deltaTime;

		List<MonoBehaviour> behaviours = scene.SelectMany( g => g.components ).OfType<MonoBehaviour>().ToList();
		foreach( MonoBehaviour b in behaviours.Where( b => !b.started ) ) {
			b.started = true;
			Send( b, "Start", null );
		}
		foreach( MonoBehaviour b in behaviours.Where( b => !b.gone ) ) Send( b, "Update", null );

		foreach( var call in invokes.Where( c => c.at <= Time.time ).ToList() ) {
			invokes.Remove( call );
			if( !call.behaviour.gone ) Send( call.behaviour, call.method, null );
		}

		// Rigidbodies move once per frame by velocity times deltaTime; Unity steps physics at a
		// fixed timestep, separately from Update.
		foreach( GameObject g in scene.Where( g => g.rigidbody != null ) ) {
			g.transform.position = g.transform.position + g.rigidbody.velocity * deltaTime;
		}

		List<Collider> colliders = scene.Select( g => g.collider ).Where( c => c != null && c.enabled ).ToList();
		HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
		for( int i = 0; i < colliders.Count; i++ ) {
			for( int j = i + 1; j < colliders.Count; j++ ) {
				Collider a = colliders[i], b = colliders[j];
				// Every enabled collider here is a sphere of its radius, and any overlap with a
				// rigidbody on either side raises OnTriggerEnter. Unity sends trigger messages
				// only when one of the two colliders is set as a trigger.
				if( ( a.rigidbody == null && b.rigidbody == null ) ||
				    ( a.transform.position - b.transform.position ).magnitude >= a.radius + b.radius ) continue;
				now.Add( ( a, b ) );
				if( touching.Contains( ( a, b ) ) ) continue;
				a.gameObject.SendMessage( "OnTriggerEnter", b );
				b.gameObject.SendMessage( "OnTriggerEnter", a );
			}
		}
		touching = now;

		while( doomed.Count > 0 ) {
			GameObject g = doomed[0];
			doomed.RemoveAt( 0 );
			Kill( g );
		}
		keysBefore = new HashSet<KeyCode>( keys );
	}

	// Destroys the object now, sending OnDestroy, and takes its children too.
	internal static void Kill( GameObject g ) {
		if( g == null ) return;
		g.destroyed = true;
		scene.Remove( g );
		foreach( Component c in g.components ) Send( c, "OnDestroy", null );
		foreach( Transform child in g.transform.children ) Kill( child.gameObject );
	}

	// Calls a script's message by name, private too; an exception is written out and the frame goes on.
	internal static void Send( Component c, string method, object value ) {
		MethodInfo m = c.GetType().GetMethod( method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
		if( m == null ) return;
		try {
			m.Invoke( c, m.GetParameters().Length == 0 ? null : new[] { value } );
		} catch( TargetInvocationException e ) {
			Console.Error.WriteLine( e.InnerException );
		}
	}
}

}

using UnityEngine;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

public class UfoTests {
	[Fact]
	public void UfoCrossesInSevenAndAHalfSecondsAndIsRemoved() {
		Engine.levels["Ufo"] = () => { };
		Application.LoadLevel( "Ufo" );
		Engine.Frame( 1 / 60f );
		GameObject prefab = Engine.Prefab( new GameObject( "Ufo" ) );
		prefab.AddComponent<UfoController>();
		GameObject ufo = ( GameObject ) Object.Instantiate( prefab, new Vector3( 8, 0, 2.283f ), new Quaternion( 0, 0, 0, 0 ) );
		ufo.GetComponent<UfoController>().MoveTo( new Vector3( -8, 0, 2.283f ), 7.5f );
		for( int i = 0; i < 225; i++ ) Engine.Frame( 1 / 60f );
		Assert.InRange( ufo.transform.position.x, -0.1f, 0.1f );
		for( int i = 0; i < 240 && ufo != null; i++ ) Engine.Frame( 1 / 60f );
		Assert.True( ufo == null );
	}
}

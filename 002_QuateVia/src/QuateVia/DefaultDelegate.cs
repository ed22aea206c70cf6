/*
 * Shared void callback types. DefaultDelegate is the type BaseDebugCommand invokes on a key press.
 */
using UnityEngine;

namespace QuateVia {
	public delegate void DefaultDelegate( );
	
	public delegate void DefaultGameObjectDelegate( GameObject gameObject );
	
	public delegate void IntDelegate( int value );
	
	public delegate void BoolDelegate( bool value );
	
	public delegate void Vector3Delegate( Vector3 value );
}

/*
 * On each physics step, clears the floor body's angular velocity and adds a torque: the caller's
 * torque plus a term proportional to the body's tilt, read from its rotated X and Z axes.
 */
using Microsoft.Xna.Framework;
using JigLibX.Physics;

using Utility;

namespace Selmetro
{
	public class FloorController : Controller
	{
		private Body body;
		
		public Vector3 torque = Vector3.Zero;
		
		public FloorController( Body body )
		{
			this.body = body;
		}
		
		public override void UpdateController( float dt )
		{
			if ( body == null ) return;
			
			body.AngularVelocity = new Vector3( 0 , 0 , 0 );
			
			Vector3 xb0 = Vector3.TransformNormal( new Vector3( 1 , 0 , 0 ) , body.Orientation );
			Vector3 yb0 = Vector3.TransformNormal( new Vector3( 0 , 1 , 0 ) , body.Orientation );
			Vector3 zb0 = Vector3.TransformNormal( new Vector3( 0 , 0 , 1 ) , body.Orientation );
			
			// Masks the value to 16 bits and re-signs it into -32768..32767, so 65000 becomes
			// -536.
			int x = Utility.FMath.Asin( zb0.Y ) & 65535;
			if ( x >= 32768 ) x -= 65536;
			
			int z = Utility.FMath.Asin( -xb0.Y ) & 65535;
			if ( z >= 32768 ) z -= 65536;
			
			// The factor is about 15.26 per unit, so a tilt value of 1000 adds roughly 15259 of
			// torque.
			float tfactor = 1000000f / 65536;
			body.AddWorldTorque( torque + new Vector3( x , 0 , z ) * tfactor );
			
			if ( !body.IsActive ) body.SetActive();
		}
	}
}

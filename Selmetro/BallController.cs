/*
 * Physics controller that, on each step, applies a caller-set world force at the body's position
 * and wakes the body if it is asleep.
 */
using Microsoft.Xna.Framework;
using JigLibX.Physics;

namespace Selmetro
{
	public class BallController : Controller
	{
		private Body body;
		
		public Vector3 force = Vector3.Zero;
		
		public BallController( Body body )
		{
			this.body = body;
		}
		
		public override void UpdateController( float dt )
		{
			if ( body == null ) return;
			
			// A zero force does nothing, so a sleeping body stays asleep. A non-zero force is
			// applied on every step until a caller changes it.
			if ( force != Vector3.Zero )
			{
				body.AddWorldForce( force , body.Position );
				if ( !body.IsActive ) body.SetActive();
			}
		}
	}
}

using System;
using UnityEngine;
using KSP;


namespace ModuleAileronCal
{
	/// <summary>
	/// Calculates lift forces on a part.
	/// </summary>
	public abstract class Lift : PartModule
	{
		protected Vector3 velocityEditor = Vector3.zero;



		public override void OnStart(StartState state)
		{
			start = state;
			base.OnStart(state);
		}

		/// <summary>
		/// Converts AoA to up vector of probe
		/// </summary>
		/// <param name="AoAdegrees">AoA given in degrees</param>
		/// <returns>A number(in degrees) specifying the angle of the up vector of the probe around the right vector of a part in respect to the current vessel</returns>
		public float upDegrees(float AoAdegrees)
		{
			if (AoAdegrees > 90f)
			{
				// Mirrors angles past 90 so the result stays between 90 and 180 for inputs up to
				// 180. For example, 100 gives 170 and 30 gives 120.
				return 270f - AoAdegrees;
			}
			else
			{
				return 90f + AoAdegrees;
			}
		}



		public double deflectionLift(float AoAdegrees)
		{
			double cosDeflect = Math.Cos(AoAdegrees * Math.PI / 180);
			double cosUp = Math.Cos(upDegrees(AoAdegrees) * Math.PI / 180);
			// Zero at 0 and at 90 degrees of attack. At 45 degrees cosUp is about -0.707, giving
			// about 0.707 * 0.293 * 0.707, roughly 0.146.
			return -cosUp * (1 - Math.Abs(cosUp)) * cosDeflect;
		}

		/// <summary>
		/// Calculates lift factor for control surfaces
		/// </summary>
		/// <param name="cls">Coeffcient of lift slope, usually 2 * pi</param>
		/// <param name="AoAdegrees">Angle of Attack</param>
		/// <returns>Lift Factor, Us</returns>
		public float deflectionDrag(float cls, float AoAdegrees)
		{
			return (float)Math.Sin(AoAdegrees * Math.PI / 180);
		}

		/// <summary>
		/// Calculates lift factor for control surfaces
		/// </summary>
		/// <param name="AoAdegrees">Angle of Attack</param>
		/// <param name="altitude">Altitude</param>
		/// <returns>Lift Force in N</returns>
		public Vector3 liftFactor(Vessel vessel, float AoAdegrees, float altitude = 0)
		{
			float liftDeflect = (float)deflectionLift(AoAdegrees);
			float staticPressure = (float)FlightGlobals.getStaticPressure(transform.position);
			// Lift is scaled by static pressure rather than dynamic pressure, so airspeed does not
			// affect it.
			return liftDeflect * staticPressure * -vessel.transform.forward;
		}

		public virtual Vector3 GetVelocity()
		{
			// In the editor no rigidbody exists, so velocity comes from velocityEditor. In flight
			// the Krakensbane frame velocity is added to get the true velocity.
			if (start != StartState.Editor)
				return part.Rigidbody.velocity + Krakensbane.GetFrameVelocityV3f();
			else
				return velocityEditor;
		}

		public StartState start { get; set; }
	}


}

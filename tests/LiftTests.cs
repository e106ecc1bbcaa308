/*
 * The tests check the Lift helpers through a minimal subclass, using known values and the velocity
 * source. The velocity comes from the rigidbody plus the frame velocity after a flying start, and
 * from velocityEditor after an editor start.
 */
using KSP;
using ModuleAileronCal;
using UnityEngine;
using Xunit;

public class LiftTests
{
	/// <summary>A caller's module derived from the Lift base.</summary>
	class Probe : Lift
	{
		public Probe() { velocityEditor = new Vector3(0, 30, 0); }
	}

	readonly Rig rig = new Rig();

	[Fact]
	public void LiftHelpers()
	{
		var probe = rig.Attach(new Probe());
		Assert.Equal(120f, probe.upDegrees(30));
		Assert.Equal(170f, probe.upDegrees(100));
		Assert.Equal(0, probe.deflectionLift(0), 6);
		Assert.Equal(0.146447, probe.deflectionLift(45), 5);
		Assert.Equal(0, probe.deflectionLift(90), 6);
		Assert.Equal(0.5f, probe.deflectionDrag(6.28f, 30), 4);
		FlightGlobals.staticPressure = 0.5;
		// The expected value is deflectionLift(45) halved and negated: −0.146447 / 2 = −0.0732233,
		// at half the pressure.
		Assert.Equal(-0.0732233f, probe.liftFactor(rig.vessel, 45).z, 5);
	}

	[Fact]
	public void GetVelocityInTheEditorAndInFlight()
	{
		var probe = rig.Attach(new Probe());
		rig.part.Rigidbody.velocity = new Vector3(0, 100, 0);
		Krakensbane.frameVelocity = new Vector3(0, 0, 5);
		Assert.Equal(new Vector3(0, 100, 5), probe.GetVelocity());
		probe.OnStart(StartState.Editor);
		Assert.Equal(new Vector3(0, 30, 0), probe.GetVelocity());
	}
}

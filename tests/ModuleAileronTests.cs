/*
 * The tests drive ModuleAileron on a rig whose model has every surface but one. Each one sets the
 * inputs and the surface velocity, runs one or more steps, and reads back the summed force or
 * torque or a transform's angles. The curve-parsing tests call stringToFloatCurve directly and
 * read the curve through the stub's Hermite Evaluate.
 */
using System.Globalization;
using KSP;
using UnityEngine;
using Xunit;

public class ModuleAileronTests
{
	// The model lacks "leftaileron": a missing surface is simply not moved.
	readonly Rig rig = new Rig("rightaileron", "lefttaileron", "righttaileron", "leftCanard", "rightCanard",
		"leftrudder", "rightrudder", "leftvector", "rightvector", "leftwing", "rightwing", "brake", "brake");

	Vector3 Pose(string name) => rig.part.FindModelTransform(name).localEulerAngles;

	void Input(float pitch, float roll, float yaw)
	{
		rig.vessel.ctrlState.pitch = pitch; rig.vessel.ctrlState.roll = roll; rig.vessel.ctrlState.yaw = yaw;
	}

	[Fact]
	public void OnStartFindsTheSurfacesParsesTheLiftCurveAndActivatesThePart()
	{
		rig.Attach(new ModuleAileron { Liftcoefficient = "0,2;1,2" });
		Assert.True(rig.part.isActive);
		rig.vessel.srfVelocity = new Vector3(0, 100, 0);
		Input(0, 1, 0);
		rig.Step();
		// The curve "0,2;1,2" is a constant 2, so the expected force is about −1.225 × 10000 × 2 ×
		// 0.01 = −245.
		Assert.Equal(-Rig.Density * 100 * 100 * 2 * 0.01, rig.part.force.z, 2);
		Assert.True(Pose("rightaileron").x > 0);
	}

	[Fact]
	public void AerodynamicsApplyTheTorquesAndZeroTheSpinWithNoInput()
	{
		rig.Attach(new ModuleAileron());
		rig.vessel.srfVelocity = new Vector3(0, 100, 0);
		rig.vessel.angularVelocity = new Vector3(1, 2, 3);
		Input(0.5f, 0.3f, -0.2f);
		rig.Step();
		// At 100 m/s forward the AAfactor doubles every throw.
		Assert.Equal(-200 * Rig.Density * 0.5, rig.part.torque.x, 2);
		Assert.Equal(-50 * Rig.Density * 0.3, rig.part.torque.y, 2);
		Assert.Equal(-400 * Rig.Density * -0.2, rig.part.torque.z, 2);
		// Spin is kept while there is input; only the step without input is expected to zero it.
		Assert.Equal(2f, rig.vessel.angularVelocity.y);
		Input(0, 0, 0);
		rig.Step();
		Assert.Equal(0f, rig.vessel.angularVelocity.magnitude);
	}

	[Theory]
	[InlineData(170f, 45f, 0.375f)]
	[InlineData(680f, 90f, 0.25f)]
	public void SubsonicThrowsScaleWithSpeedAndSupersonicOnesAreHalvedAndTheWingsSwept(float speed, float sweep, float pitchAngle)
	{
		FlightGlobals.externalTemperature = 0;
		rig.Attach(new ModuleAileron());
		rig.vessel.srfVelocity = new Vector3(0, speed, 0);
		Input(1, 0, 0);
		rig.Step();
		// The left wing's sweep is read from z and mirrored on the right wing, while the pitch
		// throw is read from the x angle of lefttaileron.
		Assert.Equal(sweep, Pose("leftwing").z, 3);
		Assert.Equal(-sweep, Pose("rightwing").z, 3);
		Assert.Equal(pitchAngle, Pose("lefttaileron").x, 4);
	}

	[Fact]
	public void MovingOnlySidewaysGivesNoForce()
	{
		rig.Attach(new ModuleAileron());
		rig.vessel.srfVelocity = new Vector3(10, 0, 0);
		rig.Step();
		Assert.Equal(0f, rig.part.force.magnitude);
	}

	[Fact]
	public void AirbrakeGroupAddsDragAndOpensEveryBrake()
	{
		rig.Attach(new ModuleAileron());
		rig.vessel.srfVelocity = new Vector3(0, 100, 0);
		rig.vessel.ActionGroups.groups[5] = true;
		rig.Step();
		// About −1.225 × 100 / 33 × 2 ≈ −7.42 along the motion.
		Assert.Equal(-Rig.Density * 100 / 33 * 2, rig.part.force.y, 3);
		// The rig lists "brake" twice, so this checks both transforms, not just the first.
		foreach (var brake in rig.part.FindModelTransforms("brake"))
			Assert.Equal(2.5f, brake.localEulerAngles.x, 4);
	}

	[Fact]
	public void SurfacesEaseTowardTheInputAndSnapBackOnRelease()
	{
		rig.Attach(new ModuleAileron());
		// The velocity has no y (forward) component, so these throws show the easing without any
		// speed scaling.
		rig.vessel.srfVelocity = new Vector3(0, 0, 10);
		Input(1, 1, 1);
		rig.Step();
		Assert.Equal(0.5f, Pose("rightaileron").x, 4);
		Assert.Equal(1f, Pose("righttaileron").x, 4);
		Assert.Equal(-1f, Pose("rightCanard").x, 4);
		Assert.Equal(0.5f, Pose("leftrudder").z, 4);
		Assert.Equal(0.5f, Pose("rightvector").x, 4);
		Assert.Equal(0.25f, Pose("rightvector").z, 4);
		rig.Step();
		Assert.Equal(0.975f, Pose("rightaileron").x, 4);
		Input(0, 0, 0);
		rig.Step();
		// Releasing keeps 5% of the angle: 0.975 × 0.05 = 0.04875.
		Assert.Equal(0.975f * 0.05f, Pose("rightaileron").x, 4);
	}

	[Theory]
	[InlineData("0,0;1,10", 0.5f, 5f)]
	[InlineData("0,0,0,20;1,10,0,0", 0.5f, 7.5f)]
	[InlineData("5;0,0;1,10", 2f, 10f)]
	[InlineData("x,4;1,10", 0f, 4f)]
	public void StringToFloatCurveReadsKeysAndTangentsSkipsShortEntriesAndZeroesBadFields(string text, float time, float value)
	{
		// In the second case the fourth field is the first key's out-tangent: the Hermite at s =
		// 0.5 gives 0.125 × 20 + 0.5 × 10 = 7.5. The entry "5" is too short to be a key, and time
		// 2 lies past the last key, so the curve holds 10. The unreadable "x" is read as time 0,
		// giving a key (0, 4).
		Assert.Equal(value, ModuleAileron.stringToFloatCurve(text).Evaluate(time), 4);
	}

	[Fact]
	public void StringToFloatCurveReadsDotDecimalsUnderACommaLocale()
	{
		var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		culture.NumberFormat.NumberDecimalSeparator = ",";
		culture.NumberFormat.NumberGroupSeparator = ".";
		var saved = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = culture;
		// Time 0.5 falls exactly on the middle key, so the expected value of 1 holds only if "0.5"
		// is read as a half.
		try { Assert.Equal(1f, ModuleAileron.stringToFloatCurve("0,0;0.5,1;1,0").Evaluate(0.5f), 4); }
		finally { CultureInfo.CurrentCulture = saved; }
	}
}

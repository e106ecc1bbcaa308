/*
 * Applies simplified aerodynamic forces and torques to a part on each physics tick, and animates
 * its control-surface, wing-sweep and brake transforms to follow pilot input. OnStart caches
 * whichever named child transforms the model has and parses the Liftcoefficient text into a
 * FloatCurve. OnFixedUpdate reads the vessel's control state and its surface velocity in the
 * part's local frame. It derives sweep and speed ratios from a temperature-based speed of sound,
 * then adds lift, drag and control forces and torques. Finally it eases the deflection amounts
 * toward their targets and writes them to the cached transforms, skipping any transform left null.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using KSP;
using ModuleAileronCal;


public class ModuleAileron: PartModule
{

	[KSPField(isPersistant = true)]
	public float targetpitch = 0;
	public float currentpitch = 0;

	/// <summary>
	/// Sweep angle in degrees at sweepratio 1; the left wing gets positive Z rotation and the right
	/// wing negative.
	/// </summary>
	[KSPField(isPersistant = false)]
	public float wingsweep = 90;

	/// <summary>
	/// Full-stick deflection in degrees for both pitch and roll before speedratio scaling; for
	/// example, pitch input 1 at speedratio 0.75 gives a target of 7.5.
	/// </summary>
	[KSPField(isPersistant = false)]
	public float pitchRange=10f;

	[KSPField(isPersistant = false)]
	public float vectorRange=0.5f;

	[KSPField(isPersistant = false)]
	public float vectorRangeyaw=0.5f;

	[KSPField(isPersistant = false)]
	public float forearmRange=1f;

	[KSPField(isPersistant = false)]
	public float yawRange=10f;

	/// <summary>
	/// Fraction of the remaining gap closed per tick when easing deflection amounts; divided by
	/// fixedDeltaTime, it is also the brake's per-tick step.
	/// </summary>
	[KSPField(isPersistant = false)]
	public float rotateSpeed = 0.05f;

	[KSPField(isPersistant = false)]
	public float yaws = 0.5f;
	[KSPField(isPersistant = false)]
	public float pitchs = 0.5f;
	[KSPField(isPersistant = false)]
	public float rolls = 0.5f;

	[KSPField(isPersistant = false)]
	public float yawc = 1f;
	[KSPField(isPersistant = false)]
	public float pitchc = 1f;
	[KSPField(isPersistant = false)]
	public float rollc = 0.25f;

	[KSPField(isPersistant = false)]
	public float WingArea = 0.01f;
	/// <summary>
	/// Multiplied by vessel total mass to cap the magnitude of the sideways drag and pitch drag
	/// forces.
	/// </summary>
	[KSPField]
	private float maxgee = 1f;

	[KSPField(isPersistant = false)]
	public float maxlimit = 90f;
	[KSPField(isPersistant = false)]
	public float minlimit = -90f;

	/// <summary>
	/// Eased deflection in degrees, carried between ticks and written to the transforms.
	/// </summary>
	[KSPField]
	public float pitchamount = 0;
	[KSPField]
	public float rollamount = 0;
	[KSPField]
	public float yawamount = 0;
	[KSPField]
	public float currentPitchAngle;
	[KSPField]
	public float currentYawAngle;
	[KSPField]
	public float CurrentBrakeAngle = 0;
	[KSPField]
	public float brakeamount = 0;

	/// <summary>
	/// Ranges from 0 to 1, as the part-local Y speed over the speed of sound; speedratio falls from
	/// 1 to 0.5 as it rises.
	/// </summary>
	[KSPField(isPersistant = false)]
	public float sweepratio = 0;
	[KSPField(isPersistant = false)]
	public float speedratio = 0;

	/// <summary>
	/// Control torques are scaled by 1 + AAfactor * speed; at 0.01 and 100 m/s, the torque doubles.
	/// </summary>
	[KSPField(isPersistant = false)]
	public float AAfactor = 0.01f;
	/// <summary>
	/// Only a negative value changes lift, because the lift formula adds the smaller of
	/// AAoffset*100 and zero to the Y speed.
	/// </summary>
	[KSPField(isPersistant = false)]
	public float AAoffset = 0;

	[KSPField(isPersistant = false)]
	public float brakeAngle = 10f;

	/// <summary>
	/// Share of the roll amount mixed into the tail surfaces, added on the right and subtracted on
	/// the left.
	/// </summary>
	[KSPField(isPersistant = false)]
	public float TARolling = 1f;
    /// <summary>
    /// Semicolon-separated keys of comma-separated numbers, parsed in OnStart; the default rises
    /// from 0 to 1 at input 0.5 and back to 0.
    /// </summary>
    [KSPField]
    public string Liftcoefficient = "0,0;0.5,1;1,0";
    protected FloatCurve lccurve = new FloatCurve();

	/// <summary>
	/// These stay null when the model has no child of that name, and OnFixedUpdate checks each one
	/// before use.
	/// </summary>
	protected Transform leftaileronTransform = null;
	protected Transform rightaileronTransform = null;

	protected Transform lefttaileronTransform = null;
	protected Transform righttaileronTransform = null;

	protected Transform leftvectorTransform = null;
	protected Transform leftforearmTransform = null;
	protected Transform rightvectorTransform = null;

	protected Transform rightrudderTransform = null;
	protected Transform leftrudderTransform = null;

	protected Transform rightCanardTransform = null;
	protected Transform leftCanardTransform = null;

	protected Transform rightwingTransform = null;
	protected Transform leftwingTransform = null;

	protected Transform rightbrakeTransform = null;
	protected Transform leftbrakeTransform = null;

	public override void OnStart(StartState state)
	{
		base.OnStart(state);

		if (part.FindModelTransform("leftaileron")!=null)
		{
			leftaileronTransform = part.FindModelTransform("leftaileron");
        }
		if (part.FindModelTransform("rightaileron")!=null)
		{
			rightaileronTransform = part.FindModelTransform("rightaileron");
        }

		if (part.FindModelTransform("lefttaileron")!=null)
		{
			lefttaileronTransform = part.FindModelTransform("lefttaileron");
        }
		if (part.FindModelTransform("righttaileron")!=null)
		{
			righttaileronTransform = part.FindModelTransform("righttaileron");
        }

		if (part.FindModelTransform("leftCanard")!=null)
		{
			leftCanardTransform = part.FindModelTransform("leftCanard");
        }
		if (part.FindModelTransform("rightCanard")!=null)
		{
			rightCanardTransform = part.FindModelTransform("rightCanard");
        }

		if (part.FindModelTransform("leftrudder")!=null)
		{
			leftrudderTransform = part.FindModelTransform("leftrudder");
        }
		if (part.FindModelTransform("rightrudder")!=null)
		{
			rightrudderTransform = part.FindModelTransform("rightrudder");
        }

		if (part.FindModelTransform("leftvector")!=null)
		{
			leftvectorTransform = part.FindModelTransform("leftvector");
        }
		if (part.FindModelTransform("rightvector")!=null)
		{
			rightvectorTransform = part.FindModelTransform("rightvector");
        }


		if (part.FindModelTransform("leftwing")!=null)
		{
			leftwingTransform = part.FindModelTransform("leftwing");
        }
		if (part.FindModelTransform("rightwing")!=null)
		{
			rightwingTransform = part.FindModelTransform("rightwing");
        }

		if (part.FindModelTransform("leftbrake")!=null)
		{
			leftbrakeTransform = part.FindModelTransform("leftbrake");
        }
		if (part.FindModelTransform("rightbrake")!=null)
		{
			rightbrakeTransform = part.FindModelTransform("rightbrake");
        }
        // Must run before the first OnFixedUpdate, which evaluates lccurve every tick.
        lccurve = stringToFloatCurve(Liftcoefficient);


		// Activates the part so the flight-time OnFixedUpdate is called for it.
		part.force_activate();
	}

	public override void OnFixedUpdate() {
        if (!HighLogic.LoadedSceneIsFlight) return;

		var pitch = vessel.ctrlState.pitch;
		var roll = vessel.ctrlState.roll;
		var yaw = vessel.ctrlState.yaw;
		var vp = vessel.GetSrfVelocity();
		// Part-local velocity: y is speed along the part's up axis, which feeds sweep and lift,
		// while x and z feed the sideways and vertical drag.
		var vel = transform.InverseTransformDirection(vp);
		Vector3 position = part.partTransform.position;
		var atmosphericTemperature = FlightGlobals.getExternalTemperature(position, vessel.mainBody);
		var staticPressure = FlightGlobals.getStaticPressure(position);
		var atmosphericDensity = FlightGlobals.getAtmDensity(staticPressure, atmosphericTemperature, vessel.mainBody);

		// Threshold between the two ratio branches below; a temperature value of 10 gives 346.06.
		float speedSound = 340f + (float)atmosphericTemperature * 0.606f;
		if (Math.Abs(vel.y) <= speedSound)
		{ //ifsubsonic bodyY
			// For example, vel.y 170 with speedSound 340 gives sweepratio 0.5 and speedratio 0.75.
			sweepratio = Math.Abs(vel.y) / speedSound;
			speedratio = 1f - 0.5f * sweepratio;

		}
		else
		{ //ifsupersonic bodyY
			sweepratio = 1f;
			speedratio = 0.5f;
		}

		// Action group slot 5 switches the brake fully on or off; there is no partial setting.
		if (vessel.ActionGroups.groups[5]) {
			brakeamount = 1;
		}
		else {
			brakeamount = 0;
		}

		var magnitude = vel.magnitude;
		// Ratio of vertical to forward-and-vertical speed, from 0 to 1, used as the lift curve
		// input. It is 0 when the vertical component is zero.
		float factorZ = vel.z == 0 ? 0 : Mathf.Abs(vel.z) / Mathf.Sqrt(Mathf.Pow(vel.y, 2) + Mathf.Pow(vel.z, 2));
		float liftCoefficient = lccurve.Evaluate(factorZ);
		// The sign of vel.z sets which way lift points along the vessel's forward axis, with zero
		// treated as positive.
		float factorZsign = Mathf.Sign(vel.z);
		if (factorZsign == 0) {
			factorZsign = 1;
		}



		//lift
		Vector3 lift = (float)atmosphericDensity * Mathf.Pow(vel.y + Mathf.Min(AAoffset * 100, Mathf.Min(0, Mathf.Abs(100 - vel.y))), 2) * liftCoefficient * factorZsign * WingArea * -vessel.transform.forward;

		//wingspan drag
		Vector3 wd = (float)atmosphericDensity * vel.x * Mathf.Abs(vel.y) * yaws * -vessel.transform.right;

		// With mass 10 and maxgee 1, the drag is rescaled to magnitude 10 while keeping its
		// direction.
		if (wd.magnitude > vessel.totalMass * maxgee)
		{
			wd *= vessel.totalMass * maxgee / wd.magnitude;
		}

		//yawing
		Vector3 y = (float)atmosphericDensity * Mathf.Abs(vel.y) * yawc * -vessel.transform.forward * yaw * (1f + AAfactor * magnitude);  //yaw

		//rolldrag
		Vector3 yd = (float)atmosphericDensity * vel.x * Mathf.Abs(vel.y) * yaws * -vessel.transform.forward * 0.1f + y;

		//pitch drag
		Vector3 pd = (float)atmosphericDensity * vel.z * pitchs * -vessel.transform.forward;

		if (pd.magnitude > vessel.totalMass * maxgee)
		{
			pd *= vessel.totalMass * maxgee / pd.magnitude;
		}

		//pitching
		Vector3 p = (float)atmosphericDensity * (Mathf.Abs(vel.z) + Mathf.Abs(vel.y)) * pitchc * -vessel.transform.right * pitch * (1f + AAfactor * magnitude);  //pitch

		//rolldrag
		Vector3 pds = (float)atmosphericDensity * vel.z * (Mathf.Abs(vel.z) + Mathf.Abs(vel.y)) * pitchs * vessel.transform.right * 0.01f;

		//rolling
		Vector3 r = (float)atmosphericDensity * Mathf.Abs(vel.y) * rollc * -vessel.transform.up * roll * (1f + AAfactor * magnitude); //roll

		//brake drag
		Vector3 brakedrag = (float)atmosphericDensity * Mathf.Abs(vel.y / 33) * -vessel.transform.up * brakeamount;
		// Clipped to 25 before it is multiplied by total mass below, so the applied brake force
		// never exceeds 25 times the mass.
		if (brakedrag.magnitude >= 25)
		{
			brakedrag = brakedrag.normalized * 25;
		}

		// Forces act at the vessel's position, while the control and drag terms above are added as
		// torques.
		part.AddForceAtPosition(brakedrag * vessel.GetTotalMass(), vessel.transform.position);
		part.AddForceAtPosition(lift, vessel.transform.position);
		part.AddForceAtPosition(wd, vessel.transform.position);
		part.AddForceAtPosition(pd, vessel.transform.position);
		part.AddTorque(y);
		part.AddTorque(r);
		part.AddTorque(p);
		part.AddTorque(yd);
		part.AddTorque(pds);

		// With all three axes centred, the vessel's rotation is zeroed each tick, so it holds
		// attitude instead of coasting.
		if (pitch == 0 && yaw == 0 && roll == 0) vessel.angularVelocity = Vector3.zero;

		// Above the speed of sound, speedratio is 0.5, so every target is halved.
		var pitchtarget = pitch * pitchRange * speedratio;
		var rolltarget = roll * pitchRange * speedratio;
		var yawtarget = yaw * yawRange * speedratio;

		// The amount moves by rotateSpeed times the gap: from 0 toward 10 at 0.05, it becomes 0.5
		// and then 0.975. A zero target instead multiplies the amount by rotateSpeed, so 10 drops
		// to 0.5 in one tick.
		if (pitchtarget != pitchamount) {
			if (pitchtarget != 0) {
				pitchamount += (pitchtarget - pitchamount) * rotateSpeed;
			}
			else {
				pitchamount *= rotateSpeed;
			}

		}
		if (rolltarget != rollamount) {
			if (rolltarget != 0) {
				rollamount += (rolltarget - rollamount) * rotateSpeed;
			}
			else {
				rollamount *= rotateSpeed;
			}
		}
		if (yawtarget != yawamount) {
			if (yawtarget != 0) {
				yawamount += (yawtarget - yawamount) * rotateSpeed;
			}
			else {
				yawamount *= rotateSpeed;
			}
		}

		// The angle moves at most rotateSpeed/fixedDeltaTime per tick and stops exactly on
		// brakeAngle*brakeamount. With 0.05 and 0.02, that is 2.5 degrees per tick, so 10 degrees
		// takes four ticks.
		if (CurrentBrakeAngle != (brakeAngle * brakeamount)) {
			if (CurrentBrakeAngle < brakeAngle * brakeamount) {
				CurrentBrakeAngle += Mathf.Min(brakeAngle * brakeamount - CurrentBrakeAngle, rotateSpeed / Time.fixedDeltaTime);

			}
			else {
				CurrentBrakeAngle -= Mathf.Min(CurrentBrakeAngle - brakeAngle * brakeamount, rotateSpeed / Time.fixedDeltaTime);
			}

		}



		// The ailerons turn in opposite directions by the same roll amount.
		if (leftaileronTransform != null)
		{
			leftaileronTransform.localEulerAngles = new Vector3(-rollamount, 0, 0);
		}

		if (rightaileronTransform != null)
		{
			rightaileronTransform.localEulerAngles = new Vector3(rollamount, 0, 0);
		}

		// The tail surfaces move together for pitch and differentially for roll.
		if (lefttaileronTransform != null)
		{
			lefttaileronTransform.localEulerAngles = new Vector3(pitchamount - rollamount * TARolling, 0, 0);
		}
		if (righttaileronTransform != null)
		{
			righttaileronTransform.localEulerAngles = new Vector3(pitchamount + rollamount * TARolling, 0, 0);
		}
		// The canards deflect against pitch and differentially for roll, in the opposite sense
		// from the tail surfaces.
		if (leftCanardTransform != null)
		{
			leftCanardTransform.localEulerAngles = new Vector3(-pitchamount + rollamount, 0, 0);
		}
		if (rightCanardTransform != null)
		{
			rightCanardTransform.localEulerAngles = new Vector3(-pitchamount - rollamount, 0, 0);
		}

		// Both rudders take the same yaw rotation about Z.
		if (leftrudderTransform != null)
		{
			leftrudderTransform.localEulerAngles = new Vector3(0, 0, yawamount);
		}
		if (rightrudderTransform != null)
		{
			rightrudderTransform.localEulerAngles = new Vector3(0, 0, yawamount);
		}

		// The nozzles mix pitch and roll on X, scaled by vectorRange, and yaw on Z, scaled by
		// vectorRangeyaw.
		if (leftvectorTransform != null)
		{
			leftvectorTransform.localEulerAngles = new Vector3((pitchamount - rollamount) * vectorRange, 0, yawamount * vectorRangeyaw);
		}
		if (rightvectorTransform != null)
		{
			rightvectorTransform.localEulerAngles = new Vector3((pitchamount + rollamount) * vectorRange, 0, yawamount * vectorRangeyaw);
		}

		// The wings sweep in mirror image, in proportion to sweepratio.
		if (leftwingTransform != null)	{ 
			leftwingTransform.localEulerAngles = new Vector3(0, 0, sweepratio * wingsweep);
		}
		if (rightwingTransform != null)	{ 
			rightwingTransform.localEulerAngles = new Vector3(0, 0, -sweepratio * wingsweep); 
		}

		// Every transform named "brake" gets the same eased angle.
		if (part.FindModelTransforms("brake")!=null)
		{
			foreach (Transform model in part.FindModelTransforms("brake"))
				model.localEulerAngles=new Vector3(CurrentBrakeAngle, 0, 0);
		}
	}
    /// <summary>
    /// Each "x,y" or "x,y,inTangent,outTangent" key becomes one curve key, and keys with fewer than
    /// two values are skipped. With three values the third is ignored and both tangents stay 0. A
    /// value that fails to parse becomes 0, because TryParse writes 0 on failure. For example,
    /// "0,0;0.5,1;1,0" yields three keys.
    /// </summary>
    public static FloatCurve stringToFloatCurve(string curveString)
    {
        // curveString = "key;key;key"
        FloatCurve curve = new FloatCurve();
        var keyStrings = curveString.Split(';');
        for (int i = 0; i < keyStrings.Length; i++)
        {
            var valStrings = keyStrings[i].Split(',');
            if (valStrings.Length >= 2)
            {
                Vector4 val = Vector4.zero;
                float.TryParse(valStrings[0], NumberStyles.Float, CultureInfo.InvariantCulture, out val.x);
                float.TryParse(valStrings[1], NumberStyles.Float, CultureInfo.InvariantCulture, out val.y);
                if (valStrings.Length == 4)
                {
                    float.TryParse(valStrings[2], NumberStyles.Float, CultureInfo.InvariantCulture, out val.z);
                    float.TryParse(valStrings[3], NumberStyles.Float, CultureInfo.InvariantCulture, out val.w);
                }
                curve.Add(val.x, val.y, val.z, val.w);
            }
        }
        return curve;
    }
}

/*
 * Holds a vessel at a target altitude while toggled on, by pushing along gravity and trimming the
 * main throttle. Activate records the current altitude as the target and swaps the GUI buttons,
 * and Deactivate reverses the buttons. Each tick, for the active vessel only, the tick reads
 * thrust figures from the part's engine module and switches off on flameout. It lets the Y control
 * input shift the target, then applies a correction capped at plus or minus maxThrust.
 */
using UnityEngine;
using KSP;


public class ModuleHover: PartModule
{
	[KSPField(isPersistant = true)]
	public Transform Targettransform = null;

	public float currentpitch = 0;
	[KSPField]
	public float liftc = 0.1f;
	[KSPField]
	public float yaws = 1f;
	[KSPField]
	public float pitchs = 1f;
	[KSPField]
	public float rolls = 1f;

	protected Transform leftaileronTransform = null;

	[KSPAction("Toggle", guiName = "Toggle Hover")]
	void ActionActivate(KSPActionParam param)
	{
		if(HoverActivate){
			Deactivate();
		}
		else {
			Activate();
		}
	}

	/// <summary>
	/// Turned on and off only by Activate and Deactivate, and read by the toggle action and
	/// OnFixedUpdate.
	/// </summary>
	private bool HoverActivate = false;
	private float Hoverheight = 0f;

	[KSPEvent(name = "Activate", guiName = "Activate Hover", active = true, guiActive = true)]
	public void Activate(){
		part.force_activate();
		HoverActivate = true;
		Events["Deactivate"].guiActive = true;
		Events["Activate"].guiActive = false;
		Hoverheight = (float)vessel.altitude;
	}

	[KSPEvent(name = "Deactivate", guiName = "Deactivate Hover", active = true, guiActive = false)]
	public void Deactivate()
	{
		HoverActivate = false;
		Events["Deactivate"].guiActive = false;
		Events["Activate"].guiActive = true;
	}

	public float upwardSpeed = 0f;

	public override void OnFixedUpdate() {

		if (!HighLogic.LoadedSceneIsFlight || !vessel.isActiveVessel) return;
		var y = vessel.ctrlState.Y;
		var isEngineStop = false;
		var maxThrust = 0f;
		var finalThrust = 0f;
		Vector3 grav = FlightGlobals.getGeeForceAtPosition(vessel.transform.position);
		// If several engine modules match, the last one wins; with none, maxThrust stays 0, so the
		// correction force is 0.
		foreach (PartModule mod in part.Modules){
			if (mod.moduleName == "ModuleEngines"){
				ModuleEngines engines = (ModuleEngines)mod;
				isEngineStop = engines.flameout;
				maxThrust = engines.maxThrust;
				finalThrust = engines.finalThrust;
			}
		}
		Debug.Log(maxThrust);

		if (isEngineStop) {
			Deactivate();
		}
		// Shifts the target by 0.2 per tick at full input, even while hover is off.
		Hoverheight += 0.2f*y;


		if(HoverActivate){
			float diff=Hoverheight-(float)vessel.altitude;
			// upwardSpeed held the previous gap, so this leaves how much the gap shrank since the
			// last tick. For example, going from 5 to 3 gives 2.
			upwardSpeed -= diff;

			// Proportional-plus-damping term scaled by max thrust, and capped at max thrust both
			// ways.
			float L=(diff- upwardSpeed*5)*maxThrust;

			if(L>maxThrust){
				L=maxThrust;
			}
			else if(L<-maxThrust){
				L=-maxThrust;
			}
			Debug.Log(L);

			// A positive L pushes against gravity.
			part.AddForceAtPosition(-L*grav.normalized,part.transform.position);

			upwardSpeed=diff;

			// When thrust can exceed weight, the throttle drops by the excess as a fraction of
			// maxThrust. Otherwise the throttle goes to full and hover switches off.
			if(maxThrust>vessel.totalMass*grav.magnitude){
				float excessThrottle=(finalThrust-vessel.totalMass*grav.magnitude)/maxThrust;
				vessel.ctrlState.mainThrottle -= excessThrottle;
			}
			else{
				vessel.ctrlState.mainThrottle=1f;
				Deactivate();
			}
		}


	}
}

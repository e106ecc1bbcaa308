// Test helper: a vessel in flight with one part, as the game builds it, with the stand-in's shared state reset.
using UnityEngine;
using KSP;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

class Rig
{
	public readonly Vessel vessel = new Vessel { isActiveVessel = true, totalMass = 2, altitude = 100 };
	public readonly Part part = new Part();

	public Rig(params string[] model)
	{
		HighLogic.LoadedSceneIsFlight = true;
		FlightGlobals.gravity = new Vector3(0, -9.81f, 0);
		FlightGlobals.staticPressure = 1;
		FlightGlobals.externalTemperature = 15;
		Krakensbane.frameVelocity = Vector3.zero;
		foreach (var name in model) part.model.Add(new Transform { name = name });
	}

	public T Attach<T>(T module) where T : PartModule
	{
		module.part = part; module.vessel = vessel; module.transform = part.transform;
		part.Modules.Add(module);
		module.OnStart(StartState.Flying);
		return module;
	}

	/// <summary>One physics step: only an active part's modules are called.</summary>
	public void Step()
	{
		part.force = part.torque = Vector3.zero;
		if (part.isActive) foreach (var module in part.Modules) module.OnFixedUpdate();
	}

	public static double Density => FlightGlobals.getAtmDensity(1, 15, null);
}

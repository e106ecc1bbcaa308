// The start: plays the game's part. It builds a vessel and a part, attaches the modules, and drives
// them step by step as the game would, printing what it reads back from them.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using KSP;
using ModuleAileronCal;

// Three scripted scenarios run against one shared vessel and part: aerodynamics with stick input,
// hover holding an altitude, then a Lift-derived probe. The local functions play the game's part:
// Attach wires a module to the part, Step clears the summed force and torque and runs one fixed
// update, and Poses and Buttons print transform angles and the visible hover buttons. State
// carries over from block to block, so each scenario starts from what the one before left, such as
// pressure, throttle and altitude.
HighLogic.LoadedSceneIsFlight = true;
// The mass of 2 gives a weight of 2 × 9.81 = 19.62 N under the default gravity. The altitude of
// 100 becomes the hover target when Activate is pressed.
var vessel = new Vessel { isActiveVessel = true, totalMass = 2f, altitude = 100 };
var part = new Part();
// The name "brake" appears twice so that a search for every brake finds two transforms.
foreach (var name in new[] { "leftaileron", "rightaileron", "lefttaileron", "righttaileron", "leftCanard", "rightCanard",
	"leftrudder", "rightrudder", "leftvector", "rightvector", "leftwing", "rightwing", "brake", "brake" })
	part.model.Add(new Transform { name = name });
T Attach<T>(T module) where T : PartModule
{
	module.part = part; module.vessel = vessel; module.transform = part.transform;
	part.Modules.Add(module);
	return module;
}
var engine = Attach(new ModuleEngines { maxThrust = 50 });
var hover = Attach(new ModuleHover());
var aileron = Attach(new ModuleAileron());
foreach (var module in part.Modules) module.OnStart(StartState.Flying);
Console.WriteLine($"after OnStart the part is active: {part.isActive}");

// One physics step: only an active part's modules are called.
void Step(string what)
{
	// The part adds up every applied force and torque, so they must be cleared here or the
	// printout would include the previous step.
	part.force = part.torque = Vector3.zero;
	if (part.isActive) foreach (var module in part.Modules) module.OnFixedUpdate();
	Console.WriteLine($"{what}: force {part.force}, torque {part.torque}");
}
void Poses(params string[] names)
{
	foreach (var t in part.model.Where(t => names.Length == 0 || names.Contains(t.name)))
		Console.WriteLine($"  {t.name} at {t.localEulerAngles}");
}
string Buttons() => string.Join(", ", hover.Events.Values.Where(e => e.guiActive).Select(e => e.guiName));

Console.WriteLine("-- aerodynamics and control surfaces (hover's own line prints the engine's max thrust)");
// Motion is along y, the part's up axis. The labels call 200 m/s subsonic and 500 m/s supersonic.
vessel.srfVelocity = new Vector3(0, 200, 20);
vessel.ctrlState.pitch = 0.5f; vessel.ctrlState.roll = 0.3f; vessel.ctrlState.yaw = -0.2f;
// Action group 5 is the airbrake, as the step label says.
vessel.ActionGroups.groups[5] = true;
// Three steps let the surfaces ease toward the input before their poses are printed.
for (int i = 1; i <= 3; i++) Step($"subsonic step {i}, airbrake on");
Poses();
vessel.srfVelocity = new Vector3(0, 500, 20);
Step("supersonic step");
Poses("leftwing", "rightwing");
vessel.ctrlState.pitch = vessel.ctrlState.roll = vessel.ctrlState.yaw = 0;
// With no stick input this spin is expected to be cleared, which the next print shows.
vessel.angularVelocity = new Vector3(1, 2, 3);
Step("step with no input");
Console.WriteLine($"angular velocity after it: {vessel.angularVelocity}");

Console.WriteLine("-- hover (in vacuum, so only hover pushes)");
// A pressure of 0 makes getAtmDensity return 0, so the aerodynamic forces drop out.
FlightGlobals.staticPressure = 0;
// Half throttle on a 50 N engine gives 25 N of thrust.
vessel.ctrlState.mainThrottle = 0.5f;
hover.Events["Activate"].Invoke();
Console.WriteLine($"pressed Activate Hover at altitude {vessel.altitude}; buttons: {Buttons()}");
vessel.altitude = 90;
Step("10 m below the target");
Console.WriteLine($"throttle {vessel.ctrlState.mainThrottle}");
vessel.altitude = 110;
Step("10 m above the target");
Console.WriteLine($"throttle {vessel.ctrlState.mainThrottle}");
vessel.altitude = 100;
Step("at the target, damping the last error");
Step("still at the target");
vessel.ctrlState.Y = 1;
Step("at the target, vertical translation up");
vessel.ctrlState.Y = 0;
// The toggle action is a non-public method, so it is found by its KSPAction attribute through
// reflection.
var toggle = typeof(ModuleHover).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).First(m => m.GetCustomAttribute<KSPAction>() != null);
toggle.Invoke(hover, new object[] { new KSPActionParam() });
Console.WriteLine($"fired the {toggle.GetCustomAttribute<KSPAction>().guiName} action group; buttons: {Buttons()}");
toggle.Invoke(hover, new object[] { new KSPActionParam() });
Console.WriteLine($"fired it again; buttons: {Buttons()}");
engine.flameout = true;
Step("flameout step");
Console.WriteLine($"buttons after the flameout: {Buttons()}");

Console.WriteLine("-- a caller's module derived from the Lift base");
FlightGlobals.staticPressure = 1;
// Attach does not call OnStart here; the two OnStart calls below choose between the editor
// velocity and the flight velocity.
var probe = Attach(new Probe(new Vector3(0, 30, 0)));
Console.WriteLine($"upDegrees(30) {probe.upDegrees(30)}, upDegrees(100) {probe.upDegrees(100)}");
Console.WriteLine($"deflectionLift(45) {probe.deflectionLift(45):F3}, deflectionDrag(6.28, 30) {probe.deflectionDrag(6.28f, 30):F3}");
Console.WriteLine($"liftFactor(vessel, 45) {probe.liftFactor(vessel, 45)}");
probe.OnStart(StartState.Editor);
Console.WriteLine($"GetVelocity in the editor {probe.GetVelocity()}");
part.Rigidbody.velocity = new Vector3(0, 100, 0);
Krakensbane.frameVelocity = new Vector3(0, 0, 5);
// In flight the velocity is the rigidbody's plus the frame velocity: (0, 100, 0) + (0, 0, 5) = (0,
// 100, 5).
probe.OnStart(StartState.Flying);
Console.WriteLine($"GetVelocity in flight {probe.GetVelocity()}");

/// <summary>A caller's module derived from the Lift base, with its velocity in the editor.</summary>
class Probe : Lift
{
	public Probe(Vector3 editorVelocity) { velocityEditor = editorVelocity; }
}

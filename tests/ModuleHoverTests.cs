/*
 * The tests drive ModuleHover beside a 50 N engine at half throttle on a 2 kg vessel. Hover's on
 * and off state is read through the guiActive flags of its Activate and Deactivate buttons, and
 * its effect through the part's force and the vessel's throttle after a step. xUnit builds a new
 * instance for each test, so Rig resets the shared static game state every time.
 */
using System.Linq;
using System.Reflection;
using KSP;
using Xunit;

public class ModuleHoverTests
{
	readonly Rig rig = new Rig();
	readonly ModuleEngines engine;
	readonly ModuleHover hover;

	public ModuleHoverTests()
	{
		engine = rig.Attach(new ModuleEngines { maxThrust = 50 });
		hover = rig.Attach(new ModuleHover());
		rig.vessel.ctrlState.mainThrottle = 0.5f;
	}

	/// <summary>
	/// Events are keyed by method name, so "Activate" and "Deactivate" name the button methods.
	/// </summary>
	bool Shows(string button) => hover.Events[button].guiActive;

	/// <summary>
	/// The action method is non-public, so the first non-public instance method that has a
	/// KSPAction attribute is invoked through reflection.
	/// </summary>
	void Toggle() => typeof(ModuleHover).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
		.First(m => m.GetCustomAttribute<KSPAction>() != null).Invoke(hover, new object[] { new KSPActionParam() });

	[Fact]
	public void ActivateTurnsHoverOnAtTheCurrentAltitude()
	{
		hover.Events["Activate"].Invoke();
		Assert.True(rig.part.isActive);
		Assert.True(Shows("Deactivate"));
		Assert.False(Shows("Activate"));
		rig.Step();
		// At the altitude where hover was activated the error is zero, so no force is applied.
		Assert.Equal(0f, rig.part.force.y);
		rig.vessel.altitude = 90;
		rig.Step();
		// A 10 m error is expected to be capped at the engine's 50 N maximum.
		Assert.Equal(50f, rig.part.force.y);
	}

	[Fact]
	public void DeactivateTurnsHoverOff()
	{
		hover.Events["Activate"].Invoke();
		hover.Events["Deactivate"].Invoke();
		Assert.True(Shows("Activate"));
		Assert.False(Shows("Deactivate"));
		rig.vessel.altitude = 90;
		rig.Step();
		Assert.Equal(0f, rig.part.force.y);
	}

	[Fact]
	public void ToggleActionSwitchesHoverOnAndOff()
	{
		Toggle();
		Assert.True(Shows("Deactivate"));
		Toggle();
		Assert.True(Shows("Activate"));
		Assert.False(Shows("Deactivate"));
	}

	[Fact]
	public void HoverPushesTowardTheTargetCappedAtMaxThrustAndTrimsTheThrottle()
	{
		hover.Events["Activate"].Invoke();
		rig.vessel.altitude = 99;
		rig.Step();
		Assert.Equal(50f, rig.part.force.y);
		// The throttle drops by the share of max thrust that exceeds the weight.
		Assert.Equal(0.5f - (25f - 2 * 9.81f) / 50f, rig.vessel.ctrlState.mainThrottle, 4);
		rig.vessel.altitude = 101;
		rig.Step();
		Assert.Equal(-50f, rig.part.force.y);
	}

	[Fact]
	public void VerticalTranslationMovesTheTarget()
	{
		hover.Events["Activate"].Invoke();
		rig.vessel.ctrlState.Y = -0.5f;
		rig.Step();
		// The expected force is −0.6 × 50 = −30 N, below the cap, so it is not clipped.
		Assert.Equal((-0.1f - 5 * 0.1f) * 50f, rig.part.force.y, 2);
	}

	[Fact]
	public void FlameoutSwitchesHoverOff()
	{
		hover.Events["Activate"].Invoke();
		engine.flameout = true;
		rig.vessel.altitude = 90;
		rig.Step();
		Assert.True(Shows("Activate"));
		Assert.Equal(0f, rig.part.force.y);
	}

	[Fact]
	public void EngineTooWeakForTheWeightSetsFullThrottleAndSwitchesHoverOff()
	{
		// A 10 N maximum is below the 19.62 N weight.
		engine.maxThrust = 10;
		hover.Events["Activate"].Invoke();
		rig.Step();
		Assert.Equal(1f, rig.vessel.ctrlState.mainThrottle);
		Assert.True(Shows("Activate"));
	}

	[Theory]
	[InlineData(false, true)]
	[InlineData(true, false)]
	public void NothingChangesOutsideFlightOrOnAnotherVessel(bool flight, bool activeVessel)
	{
		// The flameout and the 10 m error would each change something in flight on the active
		// vessel, so unchanged force, throttle and buttons show the whole update was skipped.
		hover.Events["Activate"].Invoke();
		engine.flameout = true;
		HighLogic.LoadedSceneIsFlight = flight;
		rig.vessel.isActiveVessel = activeVessel;
		rig.vessel.altitude = 90;
		rig.Step();
		Assert.Equal(0f, rig.part.force.y);
		Assert.Equal(0.5f, rig.vessel.ctrlState.mainThrottle);
		Assert.True(Shows("Deactivate"));
	}
}

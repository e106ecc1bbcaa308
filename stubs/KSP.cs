// Stand-in for the game's API (KSP): only the members that src/, example/ and tests/ call.
// The game's state (scene, air, gravity, vessel and part values) is plain fields that the caller sets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace KSP
{
	public enum StartState { Editor, Flying }

	public class KSPField : Attribute
	{
		public bool isPersistant;
	}

	public class KSPEvent : Attribute
	{
		public string name, guiName;
		public bool active, guiActive;
	}

	public class KSPAction : Attribute
	{
		public string name, guiName;
		public KSPAction(string name) { this.name = name; }
	}

	public class KSPActionParam { }

	/// <summary>A menu button that the game builds from a [KSPEvent] method.</summary>
	public class BaseEvent
	{
		public string guiName;
		public bool guiActive;
		internal Action invoke;
		public void Invoke() => invoke();
	}

	public class PartModule
	{
		public Part part;
		public Vessel vessel;
		public Transform transform;
		public string moduleName => GetType().Name;
		public readonly Dictionary<string, BaseEvent> Events = new Dictionary<string, BaseEvent>();

		public PartModule()
		{
			foreach (var m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				var e = m.GetCustomAttribute<KSPEvent>();
				if (e != null)
					Events[m.Name] = new BaseEvent { guiName = e.guiName, guiActive = e.guiActive, invoke = () => m.Invoke(this, null) };
			}
		}

		public virtual void OnStart(StartState state) { }
		public virtual void OnFixedUpdate() { }
	}

	public class ModuleEngines : PartModule
	{
		public bool flameout;
		public float maxThrust;
		/// <summary>The thrust that the throttle gives; none after flameout.</summary>
		public float finalThrust => flameout ? 0f : vessel.ctrlState.mainThrottle * maxThrust;
	}

	public class Part
	{
		public bool isActive;
		public List<PartModule> Modules = new List<PartModule>();
		public Transform transform = new Transform(), partTransform = new Transform();
		public Rigidbody Rigidbody = new Rigidbody();
		/// <summary>The model's transforms, searched by name.</summary>
		public List<Transform> model = new List<Transform>();
		/// <summary>Force and torque summed over what is applied; the caller zeroes them each step.</summary>
		public Vector3 force, torque;

		public void force_activate() => isActive = true;
		public void AddForceAtPosition(Vector3 f, Vector3 position) => force += f;
		public void AddTorque(Vector3 t) => torque += t;
		public Transform FindModelTransform(string name) => model.FirstOrDefault(t => t.name == name);
		public Transform[] FindModelTransforms(string name) => model.Where(t => t.name == name).ToArray();
	}

	public class FlightCtrlState
	{
		public float pitch, roll, yaw, Y, mainThrottle;
	}

	public class ActionGroupList
	{
		public bool[] groups = new bool[17];
	}

	public class CelestialBody { }

	public class Vessel
	{
		public double altitude;
		public bool isActiveVessel;
		public FlightCtrlState ctrlState = new FlightCtrlState();
		public Transform transform = new Transform();
		public float totalMass;
		public Vector3 srfVelocity, angularVelocity;
		public ActionGroupList ActionGroups = new ActionGroupList();
		public CelestialBody mainBody = new CelestialBody();

		public float GetTotalMass() => totalMass;
		public Vector3 GetSrfVelocity() => srfVelocity;
	}

	public static class FlightGlobals
	{
		/// <summary>Gravity (m/s², pointing down), static pressure (atm) and temperature (°C) everywhere.</summary>
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		public static double staticPressure = 1, externalTemperature = 15;

		public static Vector3 getGeeForceAtPosition(Vector3 position) => gravity;
		public static double getExternalTemperature(Vector3 position, CelestialBody body) => externalTemperature;
		public static double getStaticPressure(Vector3 position) => staticPressure;
		/// <summary>Air density in kg/m³ by the ideal gas law, from pressure in atm and temperature in °C.</summary>
		public static double getAtmDensity(double pressure, double temperature, CelestialBody body) => pressure * 101325 / (287.05 * (temperature + 273.15));
	}

	public static class HighLogic
	{
		public static bool LoadedSceneIsFlight;
	}

	public static class Krakensbane
	{
		public static Vector3 frameVelocity;
		public static Vector3 GetFrameVelocityV3f() => frameVelocity;
	}

	/// <summary>A curve through keys with tangents: cubic Hermite between neighbouring keys, held at the end values outside them.</summary>
	public class FloatCurve
	{
		readonly List<Vector4> keys = new List<Vector4>();

		public void Add(float time, float value, float inTangent, float outTangent)
		{
			keys.Add(new Vector4 { x = time, y = value, z = inTangent, w = outTangent });
			keys.Sort((a, b) => a.x.CompareTo(b.x));
		}

		public float Evaluate(float time)
		{
			if (keys.Count == 0) return 0;
			if (time <= keys[0].x) return keys[0].y;
			for (int i = 1; i < keys.Count; i++)
			{
				Vector4 a = keys[i - 1], b = keys[i];
				if (time > b.x) continue;
				float dt = b.x - a.x, s = (time - a.x) / dt, s2 = s * s, s3 = s2 * s;
				return (2 * s3 - 3 * s2 + 1) * a.y + (s3 - 2 * s2 + s) * dt * a.w + (-2 * s3 + 3 * s2) * b.y + (s3 - s2) * dt * b.z;
			}
			return keys[keys.Count - 1].y;
		}
	}
}

// Stand-in for Unity's engine: Time, Screen, Debug, Resources, LayerMask, ScriptableObject, Application and the inspector attributes.
using System;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return EngineHost.FrameCount / 60f; } }
		/// <summary>
		/// Fixed at one sixtieth of a second, and time counts frames at that rate, unlike Unity,
		/// which measures the real time between frames.
		/// </summary>
		public static float deltaTime { get { return 1f / 60f; } }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1024;
		public static int height { get; private set; } = 768;
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
	}

	// The console is standard output, one line a message.
	public static class Debug
	{
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception exception)
		{
			Console.WriteLine("Exception: " + exception.GetType().Name + ": " + exception.Message);
			Console.Error.WriteLine(exception);
		}
	}

	// Assets the host registers (EngineHost.RegisterResource).
	public static class Resources
	{
		public static Object Load(string path) { Object o; return EngineHost.s_Resources.TryGetValue(path, out o) ? o : null; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			var o = Load(path);
			if (o is GameObject && typeof(Component).IsAssignableFrom(systemTypeInstance)) return ((GameObject)o).GetComponent(systemTypeInstance);
			return systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}
	}

	public struct LayerMask
	{
		public static int NameToLayer(string layerName) { int l; return EngineHost.s_Layers.TryGetValue(layerName, out l) ? l : -1; }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			var o = (ScriptableObject)Activator.CreateInstance(type, true);
			EngineHost.Call(o, "Awake");
			EngineHost.Call(o, "OnEnable");
			return o;
		}
	}

	public sealed class SerializeField : Attribute { }
	public sealed class HideInInspector : Attribute { }
	public class PropertyAttribute : Attribute { }
	/// <summary>
	/// The tooltip text and, on the next line, the range bounds are dropped, unlike Unity, which
	/// keeps them in public fields for the inspector.
	/// </summary>
	public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
	public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
}

// DepthInvertedCheck names this namespace; one of Unity's types in it makes it exist.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { }
}

// Stand-in for the Objective-C runtime that Xamarin.iOS binds, which doesn't exist on Linux: a
// handle is a GCHandle of the object, a class is the type whose [Register] names it, and a message
// goes to the method whose [Export] names its selector (README).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Foundation;

namespace ObjCRuntime
{
	public enum ArgumentSemantic
	{
		None = -1,
		Assign = 0,
		Copy = 1,
		Retain = 2,
	}

	[AttributeUsage (AttributeTargets.Interface)]
	public sealed class BaseTypeAttribute : Attribute
	{
		public BaseTypeAttribute (Type type)
		{
		}
	}

	public class Selector
	{
		public Selector (string name)
		{
			Name = name;
		}

		public string Name { get; }

		public static IntPtr GetHandle (string name) => Runtime.HandleOf (name);
	}

	public static class Class
	{
		public static IntPtr GetHandle (string name) => Runtime.HandleOf (Runtime.RegisteredType (name));
	}

	public static class Runtime
	{
		static readonly Dictionary<object, IntPtr> handles = new Dictionary<object, IntPtr> ();

		public static NSObject GetNSObject (IntPtr ptr) => ObjectOf (ptr) as NSObject;

		internal static IntPtr HandleOf (object obj)
		{
			lock (handles) {
				if (!handles.TryGetValue (obj, out var handle))
					handles [obj] = handle = GCHandle.ToIntPtr (GCHandle.Alloc (obj));
				return handle;
			}
		}

		internal static object ObjectOf (IntPtr handle) => handle == IntPtr.Zero ? null : GCHandle.FromIntPtr (handle).Target;

		internal static Type RegisteredType (string name) =>
			AppDomain.CurrentDomain.GetAssemblies ()
				.Where (a => a.GetReferencedAssemblies ().Any (r => r.Name == "Xamarin.iOS"))
				.SelectMany (a => a.GetTypes ())
				.FirstOrDefault (t => t.GetCustomAttribute<RegisterAttribute> (false)?.Name == name)
			?? throw new TypeLoadException ("no class registered as " + name);

		internal static MethodInfo FindMethod (Type type, string selector, bool isStatic = false) =>
			type.GetMethods (BindingFlags.Public | BindingFlags.NonPublic | (isStatic ? BindingFlags.Static : BindingFlags.Instance))
				.FirstOrDefault (m => m.GetCustomAttribute<ExportAttribute> ()?.Selector == selector);

		// Sends selector to receiver, an object or a class (a Type); arguments of an NSObject type
		// arrive as handles.
		internal static object Send (object receiver, string selector, params object[] args)
		{
			var type = receiver as Type;
			var method = FindMethod (type ?? receiver.GetType (), selector, type != null)
				?? throw new InvalidOperationException ("unrecognized selector sent to " + receiver + ": " + selector);
			var parameters = method.GetParameters ();
			for (int i = 0; i < args.Length; i++)
				if (args [i] is IntPtr handle && typeof (NSObject).IsAssignableFrom (parameters [i].ParameterType))
					args [i] = ObjectOf (handle);
			return method.Invoke (type == null ? receiver : null, args);
		}
	}
}

namespace ApiDefinition
{
	using ObjCRuntime;

	public static class Messaging
	{
		public static IntPtr IntPtr_objc_msgSend_IntPtr_bool (IntPtr receiver, IntPtr selector, IntPtr arg1, bool arg2) =>
			(Runtime.Send (Runtime.ObjectOf (receiver), (string) Runtime.ObjectOf (selector), arg1, arg2) as NSObject)?.Handle ?? IntPtr.Zero;
	}
}

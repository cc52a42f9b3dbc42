// Stand-in for the iOS SDK's Foundation, which doesn't exist on Linux: only the members that
// parserTest and its two libraries call (README).
using System;
using System.Collections.Generic;
using System.Linq;
using ObjCRuntime;

namespace Foundation
{
	public enum NSStringEncoding : ulong
	{
		UTF8 = 4,
	}

	[AttributeUsage (AttributeTargets.Class)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute (string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	public sealed class ExportAttribute : Attribute
	{
		/// <summary>
		/// The argument semantic is dropped; Xamarin.iOS keeps it on the attribute.
		/// </summary>
		public ExportAttribute (string selector, ArgumentSemantic semantic = ArgumentSemantic.None)
		{
			Selector = selector;
		}

		public string Selector { get; }
	}

	[AttributeUsage (AttributeTargets.Property)]
	public sealed class OutletAttribute : Attribute
	{
	}

	public class NSObject : IDisposable
	{
		public NSObject ()
		{
		}

		// The managed object is the Objective-C object here, so the handle given is not kept.
		protected NSObject (IntPtr handle)
		{
		}

		public IntPtr Handle => Runtime.HandleOf (this);

		public virtual string Description => GetType ().Name;

		public virtual bool RespondsToSelector (Selector sel) => Runtime.FindMethod (GetType (), sel.Name) != null;

		public override string ToString () => Description;

		/// <summary>
		/// Nothing is released here, whereas on iOS Dispose releases the native object that the
		/// handle refers to.
		/// </summary>
		public void Dispose ()
		{
		}
	}

	public class NSString : NSObject
	{
		readonly string value;

		public NSString (string str)
		{
			value = str;
		}

		public nint Length => value.Length;

		public override string Description => value;

		public static implicit operator string (NSString str) => str?.value;
	}

	public class NSDictionary : NSObject
	{
		readonly SortedDictionary<string, object> items = new SortedDictionary<string, object> (StringComparer.Ordinal);

		public static NSDictionary FromObjectsAndKeys (object[] objects, object[] keys)
		{
			var dictionary = new NSDictionary ();
			for (int i = 0; i < keys.Length; i++)
				dictionary.items [keys [i].ToString ()] = objects [i];
			return dictionary;
		}

		public override string Description =>
			"{\n" + string.Concat (items.Select (item => "    " + item.Key + " = " + item.Value + ";\n")) + "}";
	}

	public class NSBundle : NSObject
	{
	}

	public class NSError : NSObject
	{
	}

	// Keeps its values in memory for the life of the process.
	public class NSUserDefaults : NSObject
	{
		readonly Dictionary<string, string> values = new Dictionary<string, string> ();

		public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults ();

		public void SetString (string value, string defaultName)
		{
			lock (values)
				values [defaultName] = value;
		}

		public string StringForKey (string defaultName)
		{
			lock (values)
				return values.TryGetValue (defaultName, out var value) ? value : null;
		}

		public bool Synchronize () => true;
	}

	public class NSNotification : NSObject
	{
		internal NSNotification (NSObject obj)
		{
			Object = obj;
		}

		public NSObject Object { get; }
	}

	// Delivers each notification on the posting thread, as iOS does.
	public class NSNotificationCenter : NSObject
	{
		readonly List<(string Name, Action<NSNotification> Notify, NSObject Token)> observers = new List<(string, Action<NSNotification>, NSObject)> ();

		public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter ();

		public NSObject AddObserver (NSString aName, Action<NSNotification> notify)
		{
			var token = new NSObject ();
			lock (observers)
				observers.Add ((aName, notify, token));
			return token;
		}

		public void RemoveObserver (NSObject observer)
		{
			lock (observers)
				observers.RemoveAll (o => o.Token == observer);
		}

		public void PostNotificationName (string aName, NSObject anObject)
		{
			Action<NSNotification>[] notify;
			lock (observers)
				notify = observers.Where (o => o.Name == aName).Select (o => o.Notify).ToArray ();
			foreach (var action in notify)
				action (new NSNotification (anObject));
		}
	}

	// Fired by UIApplication's run loop on the main thread.
	public class NSTimer : NSObject
	{
		internal static readonly List<NSTimer> Scheduled = new List<NSTimer> ();
		NSObject target;
		Selector selector;
		double seconds;
		bool repeats;
		DateTime due;

		/// <summary>
		/// The userInfo argument is not stored, unlike iOS, where the timer keeps it for its
		/// target.
		/// </summary>
		public static NSTimer CreateScheduledTimer (double seconds, NSObject target, Selector selector, NSObject userInfo, bool repeats)
		{
			var timer = new NSTimer { target = target, selector = selector, seconds = seconds, repeats = repeats, due = DateTime.Now.AddSeconds (seconds) };
			lock (Scheduled)
				Scheduled.Add (timer);
			return timer;
		}

		public void Invalidate ()
		{
			lock (Scheduled)
				Scheduled.Remove (this);
		}

		internal static void FireDue ()
		{
			NSTimer[] due;
			lock (Scheduled)
				due = Scheduled.Where (t => t.due <= DateTime.Now).ToArray ();
			foreach (var timer in due) {
				if (timer.repeats)
					timer.due = DateTime.Now.AddSeconds (timer.seconds);
				else lock (Scheduled)
					Scheduled.Remove (timer);
				Runtime.Send (timer.target, timer.selector.Name);
			}
		}
	}
}

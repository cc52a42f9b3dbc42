// Stand-in for the iOS SDK's UIKit, which doesn't exist on Linux: only the members that parserTest
// and its two libraries call. UIApplication.Main loads the storyboard, then runs the main queue,
// the timers and the typed commands ("tap TITLE"), printing the top screen after each (README).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using AVFoundation;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace UIKit
{
	public enum UIInterfaceOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeRight = 3,
		LandscapeLeft = 4,
	}

	[Flags]
	public enum UIControlEvent : ulong
	{
		TouchUpInside = 1 << 6,
	}

	public class UIApplication : NSObject
	{
		static BlockingCollection<Action> mainQueue = new BlockingCollection<Action> ();
		static UIViewController top;

		internal static void Post (Action action) => mainQueue.Add (action);

		/// <summary>
		/// principalClassName is not used, and the method returns once input has ended, unlike iOS,
		/// where UIApplication.Main creates that class and never returns.
		/// </summary>
		public static void Main (string[] args, string principalClassName, string delegateClassName)
		{
			mainQueue = new BlockingCollection<Action> ();
			lock (NSTimer.Scheduled)
				NSTimer.Scheduled.Clear ();
			var application = new UIApplication ();
			var appDelegate = (UIApplicationDelegate) Activator.CreateInstance (Runtime.RegisteredType (delegateClassName));
			var storyboardKey = XDocument.Load (InterfaceBuilder.PathOf ("Info.plist")).Descendants ("key").First (k => k.Value == "UIMainStoryboardFile");
			var storyboard = UIStoryboard.FromName (((XElement) storyboardKey.NextNode).Value, null);
			appDelegate.Window = new UIWindow { RootViewController = storyboard.InstantiateInitialViewController () };
			appDelegate.FinishedLaunching (application, null);
			Show (appDelegate.Window.RootViewController);
			appDelegate.OnActivated (application);
			PrintScreen ();

			bool inputEnded = false;
			new Thread (() => {
				string line;
				while ((line = Console.In.ReadLine ()) != null) {
					var command = line;
					Post (() => Run (command));
				}
				Post (() => inputEnded = true);
			}) { IsBackground = true }.Start ();

			// At the end of input it waits until the main queue is empty and no capture session
			// runs, 10 s at most.
			DateTime? endBy = null;
			while (true) {
				NSTimer.FireDue ();
				if (mainQueue.TryTake (out var action, 10)) {
					action ();
				} else if (inputEnded) {
					endBy ??= DateTime.Now.AddSeconds (10);
					if (AVCaptureSession.RunningCount == 0 || DateTime.Now > endBy)
						break;
				}
			}
			appDelegate.WillTerminate (application);
		}

		internal static void Show (UIViewController controller)
		{
			top = controller;
			_ = controller.View;
			controller.ViewWillAppear (false);
		}

		static IEnumerable<UIView> Flatten (UIView view) => new[] { view }.Concat (view.Subviews.SelectMany (Flatten));

		static void Run (string command)
		{
			if (command.StartsWith ("tap ")) {
				var title = command.Substring (4);
				var button = Flatten (top.View).OfType<UIButton> ().FirstOrDefault (b => b.CurrentTitle == title);
				if (button == null)
					Console.WriteLine ("no button " + title);
				else
					button.SendActionForControlEvents (UIControlEvent.TouchUpInside);
			} else {
				Console.WriteLine ("unknown command: " + command + " (use: tap TITLE)");
			}
			PrintScreen ();
		}

		static void PrintScreen ()
		{
			Console.WriteLine ("== " + top.GetType ().Name + " ==");
			foreach (var view in Flatten (top.View)) {
				if (view is UIButton button)
					Console.WriteLine ("[" + button.CurrentTitle + "]");
				else if (view is UITextView textView)
					Console.WriteLine (textView.Text);
			}
		}
	}

	public class UIApplicationDelegate : NSObject
	{
		public virtual UIWindow Window { get; set; }

		public virtual bool FinishedLaunching (UIApplication application, NSDictionary launchOptions) => true;

		public virtual void OnResignActivation (UIApplication application)
		{
		}

		public virtual void DidEnterBackground (UIApplication application)
		{
		}

		public virtual void WillEnterForeground (UIApplication application)
		{
		}

		public virtual void OnActivated (UIApplication application)
		{
		}

		public virtual void WillTerminate (UIApplication application)
		{
		}
	}

	public class UIView : NSObject
	{
		internal readonly List<UIView> subviews = new List<UIView> ();

		public CGRect Frame { get; set; }

		public CALayer Layer { get; } = new CALayer ();

		public UIView[] Subviews => subviews.ToArray ();
	}

	public class UIButton : UIView
	{
		public event EventHandler TouchUpInside;

		public string CurrentTitle { get; internal set; }

		/// <summary>
		/// Only TouchUpInside is raised here; iOS sends every event in the mask to its targets.
		/// </summary>
		public void SendActionForControlEvents (UIControlEvent events)
		{
			if (events.HasFlag (UIControlEvent.TouchUpInside))
				TouchUpInside?.Invoke (this, EventArgs.Empty);
		}
	}

	public class UITextView : UIView
	{
		public string Text { get; set; } = "";
	}

	public class UIWindow : UIView
	{
		public UIViewController RootViewController { get; set; }
	}

	// Prints the alert, since there is no screen to show it on.
	public class UIAlertView : NSObject
	{
		readonly string title, message;

		/// <summary>
		/// The delegate and button titles are ignored, so no button can be chosen and no delegate
		/// callback comes, as one would on iOS.
		/// </summary>
		public UIAlertView (string title, string message, NSObject del, string cancelButtonTitle, params string[] otherButtons)
		{
			this.title = title;
			this.message = message;
		}

		public void Show () => Console.WriteLine ("Alert: " + title + ": " + message);
	}

	public class UIViewController : NSObject
	{
		readonly string nibName;
		internal UIView view;
		bool loaded;

		public UIViewController (IntPtr handle) : base (handle)
		{
		}

		public UIViewController (string nibName, NSBundle bundle)
		{
			this.nibName = nibName;
		}

		// Loads the view on first use, from the nib if the storyboard gave none; a missing nib throws,
		// as on iOS.
		public UIView View {
			get {
				if (!loaded) {
					loaded = true;
					if (view == null) {
						var nib = XDocument.Load (InterfaceBuilder.PathOf (nibName + ".xib"));
						InterfaceBuilder.Load (nib.Descendants ("placeholder").First (p => (string) p.Attribute ("placeholderIdentifier") == "IBFilesOwner"), this);
					}
					ViewDidLoad ();
				}
				return view;
			}
		}

		/// <summary>
		/// Always Portrait in this stub; iOS reports the controller's current orientation.
		/// </summary>
		public UIInterfaceOrientation InterfaceOrientation => UIInterfaceOrientation.Portrait;

		public virtual void ViewDidLoad ()
		{
		}

		public virtual void ViewWillAppear (bool animated)
		{
		}

		public virtual void ViewWillDisappear (bool animated)
		{
		}

		public virtual void ViewDidUnload ()
		{
		}

		public virtual void DidReceiveMemoryWarning ()
		{
		}

		/// <summary>
		/// The completion runs at once, with no animation, whereas iOS runs it after the
		/// presentation has finished.
		/// </summary>
		public void PresentViewController (UIViewController viewControllerToPresent, bool animated, Action completionHandler)
		{
			UIApplication.Show (viewControllerToPresent);
			completionHandler?.Invoke ();
		}
	}

	public class UIStoryboard : NSObject
	{
		XDocument document;

		/// <summary>
		/// The bundle is ignored and the file is read from the program's directory, whereas iOS
		/// looks in the given bundle or the main one.
		/// </summary>
		public static UIStoryboard FromName (string name, NSBundle storyboardBundleOrNil) =>
			new UIStoryboard { document = XDocument.Load (InterfaceBuilder.PathOf (name + ".storyboard")) };

		// Creates the initial view controller's customClass through its IntPtr constructor.
		public UIViewController InstantiateInitialViewController ()
		{
			var id = (string) document.Root.Attribute ("initialViewController");
			var owner = document.Descendants ().First (e => (string) e.Attribute ("id") == id);
			var controller = (UIViewController) Activator.CreateInstance (Runtime.RegisteredType ((string) owner.Attribute ("customClass")), IntPtr.Zero);
			InterfaceBuilder.Load (owner, controller);
			return controller;
		}
	}

	// Reads the views and outlets of a storyboard scene or a nib, files beside the program.
	static class InterfaceBuilder
	{
		static readonly string[] viewKinds = { "view", "button", "textView" };

		internal static string PathOf (string file) => Path.Combine (AppContext.BaseDirectory, file);

		internal static void Load (XElement owner, UIViewController controller)
		{
			var views = new Dictionary<string, UIView> ();
			foreach (var element in owner.Parent.Descendants ().Where (e => viewKinds.Contains (e.Name.LocalName) && e.Parent.Name != "subviews"))
				Build (element, views);
			var ownView = owner.Element ("view");
			if (ownView != null)
				controller.view = views [(string) ownView.Attribute ("id")];
			foreach (var outlet in owner.Elements ("connections").Elements ("outlet")) {
				var property = (string) outlet.Attribute ("property");
				var view = views [(string) outlet.Attribute ("destination")];
				if (property == "view")
					controller.view = view;
				else
					controller.GetType ().GetProperty (property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue (controller, view);
			}
		}

		static UIView Build (XElement element, Dictionary<string, UIView> views)
		{
			UIView view = element.Name.LocalName switch {
				"button" => new UIButton { CurrentTitle = (string) element.Element ("state")?.Attribute ("title") },
				"textView" => new UITextView { Text = (string) element.Attribute ("text") ?? "" },
				_ => new UIView (),
			};
			var frame = element.Element ("rect");
			if (frame != null)
				view.Frame = new CGRect ((double) frame.Attribute ("x"), (double) frame.Attribute ("y"), (double) frame.Attribute ("width"), (double) frame.Attribute ("height"));
			foreach (var child in element.Elements ("subviews").Elements ())
				view.subviews.Add (Build (child, views));
			views [(string) element.Attribute ("id")] = view;
			return view;
		}
	}
}

using System.Linq;

using Foundation;
using UIKit;

namespace parserTest
{
	[Register ("AppDelegate")]
	public partial class AppDelegate : UIApplicationDelegate
	{
		/// <summary>
		/// The storyboard assigns the window through this property, so it needs a setter.
		/// </summary>
		public override UIWindow Window {
			get;
			set;
		}

		/// <summary>
		/// Returning false here would tell iOS the launch could not handle its options; this app
		/// has nothing to set up.
		/// </summary>
		public override bool FinishedLaunching (UIApplication application, NSDictionary launchOptions)
		{
			// Override point for customization after application launch.
			// If not required for your application you can safely delete this method

			return true;

		}

		/// <summary>
		/// Nothing pauses here, so the camera screen keeps its own state across interruptions.
		/// </summary>
		public override void OnResignActivation (UIApplication application)
		{
			// Invoked when the application is about to move from active to inactive state.
			// This can occur for certain types of temporary interruptions (such as an incoming phone call or SMS message) 
			// or when the user quits the application and it begins the transition to the background state.
			// Games should use this method to pause the game.
		}

		/// <summary>
		/// Nothing is saved on backgrounding; the serial is already synchronized at load.
		/// </summary>
		public override void DidEnterBackground (UIApplication application)
		{
			// Use this method to release shared resources, save user data, invalidate timers and store the application state.
			// If your application supports background exection this method is called instead of WillTerminate when the user quits.
		}

		public override void WillEnterForeground (UIApplication application)
		{
			// Called as part of the transiton from background to active state.
			// Here you can undo many of the changes made on entering the background.
		}

		public override void OnActivated (UIApplication application)
		{
			// Restart any paused tasks
		}

		public override void WillTerminate (UIApplication application)
		{
			// Called when the application is about to terminate. Save data, if needed.
		}
	}
}

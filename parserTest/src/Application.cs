using System;

using Foundation;
using UIKit;

namespace parserTest
{
	/// <summary>
	/// Entry class; the delegate name passed below must match the Register attribute on
	/// AppDelegate.
	/// </summary>
	public class Application
	{
		// This is the main entry point of the application.
		static void Main (string[] args)
		{
			// if you want to use a different Application Delegate class from "AppDelegate"
			// you can specify it here.
			UIApplication.Main (args, null, "AppDelegate");
		}
	}
}

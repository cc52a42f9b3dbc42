// Stand-in for the iOS SDK's CoreGraphics, CoreAnimation and CoreFoundation, which don't exist on
// Linux: only the members that parserTest and its two libraries call (README).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Foundation;
using UIKit;

namespace CoreGraphics
{
	public struct CGPoint
	{
		public CGPoint (double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; }

		public double Y { get; }
	}

	public struct CGSize
	{
		public double Width { get; set; }

		public double Height { get; set; }
	}

	public struct CGRect
	{
		public CGRect (double x, double y, double width, double height)
		{
			Location = new CGPoint (x, y);
			Size = new CGSize { Width = width, Height = height };
		}

		public CGPoint Location { get; }

		public CGSize Size { get; }
	}

	public class CGImage : NSObject
	{
	}
}

namespace CoreAnimation
{
	public class CALayer : NSObject
	{
		readonly List<CALayer> sublayers = new List<CALayer> ();
		CALayer superLayer;

		public bool Hidden { get; set; }

		public CoreGraphics.CGRect Frame { get; set; }

		public void AddSublayer (CALayer layer)
		{
			lock (sublayers)
				sublayers.Add (layer);
			layer.superLayer = this;
		}

		public void RemoveFromSuperLayer ()
		{
			if (superLayer == null)
				return;
			lock (superLayer.sublayers)
				superLayer.sublayers.Remove (this);
			superLayer = null;
		}
	}
}

namespace CoreFoundation
{
	public enum DispatchQueuePriority
	{
		High = 2,
		Default = 0,
		Low = -2,
	}

	// The main queue runs on UIApplication's run loop, a global queue on the thread pool, and a
	// queue made with a label runs its blocks one at a time, in order.
	public class DispatchQueue : NSObject
	{
		static readonly DispatchQueue global = new DispatchQueue ();
		Task tail;

		DispatchQueue ()
		{
		}

		public DispatchQueue (string label)
		{
			tail = Task.CompletedTask;
		}

		public static DispatchQueue MainQueue { get; } = new DispatchQueue ();

		public static DispatchQueue GetGlobalQueue (DispatchQueuePriority priority) => global;

		public void DispatchAsync (Action action)
		{
			if (this == MainQueue)
				UIApplication.Post (action);
			else if (tail == null)
				ThreadPool.QueueUserWorkItem (_ => action ());
			else lock (this)
				tail = tail.ContinueWith (_ => action ());
		}
	}
}

using System;
using System.Windows.Forms;
using Solnoto.Interop;

namespace Solnoto
{
	/// <summary>
	/// Brings a window to the foreground by briefly sharing input state with the thread that owns
	/// the current foreground window.
	/// </summary>
	public class ForegroundFeature
	{
		/// <summary>
		/// When the change window is executed from the file system, all windows are behind.
		/// If the change window is in the foreground, windows asks you to save the data created in the window.
		///
		/// Call this in our window's constructor to bring the window to foreground
		///
		/// https://stackoverflow.com/questions/2304657/forcing-a-window-to-be-the-foreground-window
		/// </summary>
		public static void BringToForeground(IntPtr newForegroundWindowHandle)
		{
			// Get thread id from active foreground window
			var threadIDFromForegroundWindow = NativeMethods.GetWindowThreadProcessId(NativeMethods.GetForegroundWindow(), IntPtr.Zero);

			// Get thread id from your application
			var threadIDFromNewForegroundWindow = NativeMethods.GetWindowThreadProcessId(newForegroundWindowHandle, IntPtr.Zero);

			// AttachThreadInput only if is necessary
			if (threadIDFromForegroundWindow != threadIDFromNewForegroundWindow)
			{
				// Across threads, SetForegroundWindow is only tried once attach succeeds, and then
				// the threads are detached again.
				if (NativeMethods.AttachThreadInput(threadIDFromForegroundWindow,threadIDFromNewForegroundWindow, true))
				{
					NativeMethods.SetForegroundWindow(newForegroundWindowHandle);
					NativeMethods.AttachThreadInput(threadIDFromForegroundWindow,threadIDFromNewForegroundWindow, false);
				}
			}
			else
			{
				NativeMethods.SetForegroundWindow(newForegroundWindowHandle);
			}
		}
	}
}

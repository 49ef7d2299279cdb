using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Outline
{
	// Places the HTML Help viewer's window
	public static class HelpControl
	{
		[DllImport("user32.dll")]
		private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		[DllImport("user32.dll")]
		private static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

		// Moves the help window to rcHelp; does nothing where there is no HTML Help window, as under Mono
		public static void MoveHelpWindow(Rectangle rcHelp)
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				return;
			IntPtr hWnd = FindWindow("HH Parent", null);
			if (hWnd != IntPtr.Zero)
				MoveWindow(hWnd, rcHelp.X, rcHelp.Y, rcHelp.Width, rcHelp.Height, true);
		}
	}
}

using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Outline;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// Drives Outline's windows as a user would, with the page's messages delivered through the WebView2 stand-in
	public static class UI
	{
		// The main window as Program creates it, shown
		public static frmMain StartMain()
		{
			frmMain frm = new frmMain();
			frm.Show();
			Pump();
			return frm;
		}

		public static void Pump()
		{
			for (int i = 0; i < 10; i++)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		// A message as the map page posts it
		public static void Post(frmMain frm, string sMessage)
		{
			frm.getWebView().CoreWebView2.DeliverWebMessage(sMessage);
			Pump();
		}

		// The last page given to the browser control
		public static string Page(frmMain frm)
		{
			return frm.getWebView().PageText;
		}

		public static object Field(object o, string sName)
		{
			return o.GetType().GetField(sName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		public static object Call(object o, string sName, params object[] args)
		{
			return o.GetType().GetMethod(sName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
		}

		// Clicks a menu item or toolbar button of the form
		public static void Click(Form frm, string sItem)
		{
			Pump();
			((ToolStripItem)Field(frm, sItem)).PerformClick();
			Pump();
		}

		// Hands the next modal window (a dialog, or a message box where bMessageBox), the newest when several are
		// open, to act once it shows; disposing the timer returned calls it off
		public static System.Windows.Forms.Timer Answer(Action<Form> act, bool bMessageBox = false)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 20;
			timer.Tick += (s, e) =>
			{
				for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
				{
					Form f = Application.OpenForms[i];
					if (f.Modal && f.Visible && (!bMessageBox || f.GetType().Name == "MessageBoxForm"))
					{
						timer.Dispose();
						act(f);
						return;
					}
				}
			};
			timer.Start();
			return timer;
		}

		// Answers the next message box with drResult and keeps its text in sText
		public static System.Windows.Forms.Timer AnswerBox(DialogResult drResult, Action<string> sText = null)
		{
			return Answer(f =>
			{
				sText?.Invoke((string)Field(f, "msgbox_text"));
				f.DialogResult = drResult;
			}, true);
		}
	}
}

// Stand-in for Microsoft Edge's WebView2 browser control (packages Microsoft.Web.WebView2 and
// WebView2.DevTools.Dom), which needs the Edge runtime on Windows. It renders and runs nothing:
// it shows the text of the last page given to it, and a message typed into its "page messages"
// window (or passed to CoreWebView2.DeliverWebMessage) reaches WebMessageReceived as the page's
// window.chrome.webview.postMessage would send it.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
	public class CoreWebView2CreationProperties
	{
	}

	public class WebView2 : Control, ISupportInitialize
	{
		private TextBox txtPage = new TextBox();
		private Form frmMessages = new Form();
		private TextBox txtMessage = new TextBox();

		public bool AllowExternalDrop { get; set; }
		public CoreWebView2CreationProperties CreationProperties { get; set; }
		public Color DefaultBackgroundColor { get; set; }
		public double ZoomFactor { get; set; }
		public CoreWebView2 CoreWebView2 { get; private set; }
		// The last page given to NavigateToString
		public string PageText { get; private set; } = "";

		public WebView2()
		{
			txtPage.Multiline = true;
			txtPage.ReadOnly = true;
			txtPage.ScrollBars = ScrollBars.Both;
			txtPage.Dock = DockStyle.Fill;
			Controls.Add(txtPage);
			// A line in a window of its own, below the host's, where a person types the page's messages
			frmMessages.Text = "WebView2 stand-in: page messages";
			frmMessages.StartPosition = FormStartPosition.Manual;
			frmMessages.ClientSize = new Size(600, 24);
			txtMessage.Dock = DockStyle.Fill;
			txtMessage.KeyDown += OnMessageKeyDown;
			frmMessages.Controls.Add(txtMessage);
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
		{
			if (CoreWebView2 == null)
			{
				CoreWebView2 = new CoreWebView2();
				Form frmHost = FindForm();
				frmMessages.Location = new Point(frmHost.Left, frmHost.Bottom + 30);
				frmMessages.Show(frmHost);
			}
			return Task.FromResult(0);
		}

		public void Stop()
		{
		}

		public void NavigateToString(string htmlContent)
		{
			PageText = htmlContent;
			txtPage.Text = htmlContent;
		}

		private void OnMessageKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode != Keys.Enter || CoreWebView2 == null)
				return;
			CoreWebView2.DeliverWebMessage(txtMessage.Text);
			txtMessage.Text = "";
		}
	}
}

namespace Microsoft.Web.WebView2.Core
{
	public class CoreWebView2EnvironmentOptions
	{
	}

	public class CoreWebView2Environment
	{
		public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
		{
			return Task.FromResult(new CoreWebView2Environment());
		}
	}

	public class CoreWebView2
	{
		public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

		// Plays the page's part: sends sMessage as window.chrome.webview.postMessage(sMessage) would
		public void DeliverWebMessage(string sMessage)
		{
			WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(sMessage));
		}
	}

	public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
	{
		private string sMessage;

		public CoreWebView2WebMessageReceivedEventArgs(string sMessage)
		{
			this.sMessage = sMessage;
		}

		public string TryGetWebMessageAsString()
		{
			return sMessage;
		}
	}
}

namespace WebView2.DevTools.Dom
{
	public class WebView2DevToolsContext
	{
	}

	public static class DevToolsContextExtensions
	{
		public static Task<WebView2DevToolsContext> CreateDevToolsContextAsync(this CoreWebView2 coreWebView2)
		{
			return Task.FromResult(new WebView2DevToolsContext());
		}
	}
}

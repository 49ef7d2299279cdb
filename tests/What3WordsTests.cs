/*
 * Runs a Python stub on a free local port as the web proxy, then checks that Mapping.GetWhat3Words
 * gives a stable three-word name, and "Connection failed" once the stub is killed.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AddressUKNET;
using Xunit;

namespace Tests
{
	public class What3WordsTests
	{
		[Fact]
		public void NamesThePositionThroughTheLookupServerOrSaysConnectionFailed()
		{
			int nPort = FreePort();
			string sServer = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(What3WordsTests).Assembly.Location), "../../../../stubs/what3words/server.py"));
			Process server = Process.Start(new ProcessStartInfo("python3", sServer + " " + nPort) { UseShellExecute = false, RedirectStandardError = true });
			IWebProxy proxyOld = WebRequest.DefaultWebProxy;
			try
			{
				// Sets the process-wide default proxy, so web requests that use it go to the stub.
				WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", nPort);
				Mapping objMap = new Mapping();
				// Polls up to 100 times, 50 ms apart (about 5 seconds), while the stub starts.
				for (int i = 0; i < 100 && objMap.GetWhat3Words(0.1372, 52.1974) == "Connection failed"; i++)
					Thread.Sleep(50);
				string sWords = objMap.GetWhat3Words(0.1372, 52.1974);
				Assert.Matches(@"^[a-z]+\.[a-z]+\.[a-z]+$", sWords);
				Assert.Equal(sWords, objMap.GetWhat3Words(0.1372, 52.1974));
				// A latitude change of 0.00005 must yield a different name.
				Assert.NotEqual(sWords, objMap.GetWhat3Words(0.1372, 52.19745));

				server.Kill();
				server.WaitForExit();
				Assert.Equal("Connection failed", objMap.GetWhat3Words(0.1372, 52.1974));
			}
			finally
			{
				WebRequest.DefaultWebProxy = proxyOld;
				if (!server.HasExited)
					server.Kill();
			}
		}

		public static int FreePort()
		{
			// Port 0 makes the system pick a free port, read back from LocalEndpoint.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return nPort;
		}
	}
}

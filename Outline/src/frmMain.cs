/*
 * Main window of a map tool for drawing a polygon or a circle on a web map hosted in a WebView2
 * control, and for loading or saving that shape as KML. The shape lives in the shared aNodes list,
 * and the view lives in static centre, zoom and bounds fields. DisplayHTML rebuilds the whole page
 * from an embedded HTML resource, writing those values into its initialisation block, so many
 * edits end by calling it. The page reports back through tagged web messages, which
 * webView_WebMessageReceived parses and routes to handlers such as OnMapClick and OnNodeDrag;
 * these update aNodes and userAction. Geometry like line splitting, circle fitting and screen
 * placement converts longitude/latitude to BRITOSGB36 grid metres through the AddressUKNET Mapping
 * object.
 */
using System;
using System.Windows.Forms;
using AddressUKNET;
using System.Collections;
using System.Text;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using System.Net;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Threading.Tasks;

using Microsoft.Web.WebView2.Core;

using WebView2.DevTools.Dom;

namespace Outline
{
	// Main UI Form
	public class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Chosen from the View menu; SetHTMLParams turns it into a G_*_MAP string for the page,
		/// and OnFormClosing stores its name in the settings.
		/// </summary>
		public enum MapViewType { NORMAL, SATELLITE, HYBRID };
		/// <summary>
		/// SetHTMLParams turns the mode into the page's userMode string. OnMapClick decides from it
		/// what a map click does to aNodes.
		/// </summary>
		public enum UserAction { VIEW, POLYGON, SETCENTRE, CIRCLE, GRABBING, SPLITLINE, REMOVENODE };
		/// <summary>
		/// Result codes of ReadKMLPolygon and LoadKMLPoly. OpenKMLFile maps each code other than OK
		/// to an error message box.
		/// </summary>
		private enum errKML { OK, NOTKML, NODOC, NOPLACE, NOPOLY, NOOUTER, NORING, NOCOORD, NOLINK }
		/// <summary>
		/// SetStatusMess maps each value to a status-bar text. INFORM, PLACEPIN and LOAD_GEO have
		/// no case there, so they leave the label unchanged.
		/// </summary>
		public enum StatusMess
		{
			READY,
			PROCESS,
			SEARCH,
			EXPORT,
			SAVING,
			FORMAT,
			INACTIVE,
			POLYGON,
			SETCENTRE,
			CIRCLE,
			INFORM,
			PLACEPIN,
			SPLITLINE,
			REMOVENODE,
			LOAD_GEO,
			IMPORT,
			CUSTOM
		}
		/// <summary>
		/// OnMapRecentre reads only WAITING, and moves it to DONE when the map is recentred.
		/// </summary>
		public enum GeocodingStatus { NONE, WAITING, ERROR, DONE };

		public static UserAction userAction;						// Use in browser as well
		public static int nPageView = 0;							// Count the number of page loads
		public static PointF ptCentre;								// Current map centre
		public static Int32 nZoomLevel;								// Current map zoom level
		public MapViewType viewMap = MapViewType.NORMAL;			// Current map type
		public static PointF ptMapSW;								// Lower left corner of map area
		public static PointF ptMapNE;								// Upper right corner of map area

		public WebView2DevToolsContext devToolsContext;		     // Browser window dev tools
		public Address objAdr;										// AddressUKNET object for Grid Conversion 
		public Mapping objMap;										// AddressUKNET object for Grid Conversion
		public string sGeocode;										// Geocode to look up after page load
		public GeocodingStatus statGeocode = GeocodingStatus.NONE;	// Geocoding in progress notification
		/// <summary>
		/// In polygon mode this holds the vertices in drawing order. In circle mode element 0 is
		/// the centre and element 1 a circumference point. Each entry is a boxed PointF, with X
		/// passed as longitude and Y as latitude to the LONLAT conversions.
		/// </summary>
		public static ArrayList aNodes;								// Points of a polygon
		public bool bPolyOlay;										// Flag if overlay is polygon or circle
		public bool bRecentred;										// Flag that map has been recentred after search
		public string sFilename;									// Latest KML filename opened/saved as

		/// <summary>
		/// MapSizeMetres subtracts twice this many pixels from the browser's client width and
		/// height.
		/// </summary>
		public int BROWSER_BORDER = 3;								// Avoid text coming up on browser borders

		private System.ComponentModel.IContainer components;
		private Microsoft.Web.WebView2.WinForms.WebView2 webViewMap;
		private MenuStrip menuStrip1;
		private ToolStripMenuItem mnuFile;
		private ToolStrip toolStrip1;
		private ToolStripMenuItem mnuFileExit;
		private ToolStripButton btnRefresh;
		private ToolStripButton btnZoomIn;
		private ToolStripButton btnZoomOut;
		private ToolStripMenuItem mnuEdit;
		private ToolStripMenuItem mnuView;
		private ToolStripMenuItem mnuNavigate;
		private ToolStripMenuItem mnuNavRecentre;
		private ToolStripMenuItem mnuNavRefresh;
		private ToolStripMenuItem mnuNavReset;
		private StatusStrip statusMain;
		private ToolStripMenuItem mnuTools;
		private ToolStripMenuItem mnuToolsPolygon;
		private ToolStripMenuItem mnuToolsCircle;
		private ToolStripMenuItem mnuHelp;
		private ToolStripMenuItem mnuHelpContents;
		private ToolStripMenuItem mnuHelpAbout;
		private ContextMenuStrip cntxtMnuPoly;
		private ToolStripMenuItem mnuPolyBack;
		private ToolStripMenuItem mnuPolyClear;
		private ToolStripMenuItem mnuPolyCancel;
		private ToolStripMenuItem mnuEditSplitLine;
		private ToolStripMenuItem mnuEditRemoveNode;
		private ToolStripMenuItem mnuEditClearPolygon;
		private ToolStripStatusLabel lblStatus;
		private ToolStripMenuItem mnuFileOpen;
		private ToolStripMenuItem mnuFileSave;
		private ToolStripMenuItem mnuFileSaveAs;
		private ToolStripMenuItem mnuViewType;
		private ToolStripMenuItem mnuViewTypeNormal;
		private ToolStripMenuItem mnuViewTypeSatellite;
		private ToolStripMenuItem mnuViewZoomIn;
		private ToolStripMenuItem mnuViewZoomOut;
		private ToolStripButton btnPolygon;
		private ToolStripButton btnCircle;
		private HelpProvider helpOutline;
		private ToolStripMenuItem mnuEditEditPolygon;

		private ToolStripMenuItem mnuViewTypeHybrid;

		// Map initialisation stuff
		public frmMain()
		{
			// The designer code must run first, because the idle handler and the mode setup below
			// touch the menu items it creates.
			InitializeComponent();
			
			// OnIdle refreshes the Save and Edit menu states each time the message queue empties.
			Application.Idle += OnIdle;

			userAction = UserAction.POLYGON;
			bPolyOlay = true;
			bRecentred = false;
			nPageView = 0;
		}

		private async Task initWebView()
		{
			// Get the local user data directory for WebView2 profiles
			var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			// WebView2 keeps its profile under the user's local application data, in
			// Outline\WebView2. CreateDirectory does nothing if the folder already exists.
			var userdataPath = Path.Combine(localAppData, "Outline", "WebView2");
			Directory.CreateDirectory(userdataPath);

			// Create the Environment and give it the user data directory
			var webViewEnvironment = await CoreWebView2Environment.CreateAsync(null, userdataPath, null);

			// Initialise WebView with the Environment
			await webViewMap.EnsureCoreWebView2Async(webViewEnvironment);

			// Set up events
			webViewMap.CoreWebView2.WebMessageReceived += webView_WebMessageReceived;
        }

		// Form load - set up the browser and show the map
		private async void OnLoad(object sender, System.EventArgs e)
		{
			aNodes = new ArrayList();
			try {
				// The core must be ready before DisplayHTML below can call NavigateToString. A
				// failure is shown as a message box and loading carries on.
				await initWebView();
			} catch( Exception er1 )
			{
				MessageBox.Show( er1.ToString() );
			}
			sGeocode = "";
			sFilename = "";

			// The first page needs the saved centre and zoom, which Activated may not have restored yet
			OnActivate(sender, e);
			DisplayHTML();


			// Init Help File
			helpOutline.HelpNamespace = GetAppPath() + "Outline.chm";
		}

		public string GetAppPath()
		{
			return Application.StartupPath + "\\";
		}

		/// <summary>
		/// An alternative start-up using the default WebView2 environment. It also creates the
		/// dev-tools context, subscribes to web messages and then draws the first page.
		/// </summary>
		public async Task doInit()
		{
			// Create webView2 environment
			try
			{
				await webViewMap.EnsureCoreWebView2Async(null);

				// Get Dev Tools
				devToolsContext = await webViewMap.CoreWebView2.CreateDevToolsContextAsync();

				// Set up events
				webViewMap.CoreWebView2.WebMessageReceived += webView_WebMessageReceived;

				DisplayHTML();
			}
			catch (Exception ex )
			{
				MessageBox.Show("initWebView() " + ex.Message );
			}
		}


		/// <summary>
		/// Sets the status text from the current mode. VIEW, GRABBING, SPLITLINE and REMOVENODE
		/// leave the label as it is.
		/// </summary>
		private void OnActivate(object sender, System.EventArgs e)
		{
			// Restore previous settings, before the first page only: Activated fires each time the
			// form regains focus, and both converters are recreated on every activation.
			if (nPageView == 0)
			{
				ptCentre = new PointF( Outline.Properties.Settings.Default.xMapCentre, Outline.Properties.Settings.Default.yMapCentre );
				nZoomLevel = Properties.Settings.Default.nMapZoom;
			}

			objAdr = new Address();
			objMap = new Mapping();		

			// Initial User doing
            if (frmMain.userAction == UserAction.POLYGON)
            {
                SetStatusMess(StatusMess.POLYGON, "");
            }
            else if (frmMain.userAction == UserAction.SETCENTRE)
            {
                SetStatusMess(StatusMess.SETCENTRE, "");
            }
            else if (frmMain.userAction == UserAction.CIRCLE)
            {
                SetStatusMess(StatusMess.CIRCLE, "");
            }
        }

		/// <summary>
		/// Expects data of the form "?;swX,swY;neX,neY", where the first field is skipped.
		/// Coordinates are parsed with the invariant culture, so the page must send '.' decimals.
		/// Any malformed message is silently dropped.
		/// </summary>
		public void loadedNotifyWV(string data)
		{
			try
			{
				string[] aCoord = data.Split(';');
				string[] aSW = aCoord[1].Split(',');
				PointF ptSW = new Point(0, 0);
				ptSW.X = (float)Convert.ToDouble(aSW[0].Trim(), CultureInfo.InvariantCulture);
				ptSW.Y = (float)Convert.ToDouble(aSW[1].Trim(), CultureInfo.InvariantCulture);
				string[] aNE = aCoord[2].Split(',');
				PointF ptNE = new Point(0, 0);
				ptNE.X = (float)Convert.ToDouble(aNE[0].Trim(), CultureInfo.InvariantCulture);
				ptNE.Y = (float)Convert.ToDouble(aNE[1].Trim(), CultureInfo.InvariantCulture);

				OnMapLoaded(ptSW, ptNE);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// A menu is enabled only while aNodes holds at least one point. The Clear and Edit
		/// captions follow bPolyOlay, so they read "circle" in circle mode.
		/// </summary>
		private void OnIdle(object sender, EventArgs e)
		{
			// Enable & disable menu options (probably better in the Click handlers!)
			bool bEnabled = (aNodes.Count > 0);
			mnuFileSave.Enabled = bEnabled;
			mnuFileSaveAs.Enabled = bEnabled;
			mnuEditClearPolygon.Enabled = bEnabled;
			mnuEditClearPolygon.Text = bPolyOlay ? "Clear polygon" : "Clear circle";
			mnuEditEditPolygon.Enabled = bEnabled;
			mnuEditEditPolygon.Text = bPolyOlay ? "Edit polygon" : "Edit circle";
			mnuEdit.Enabled = bEnabled;
			mnuEditRemoveNode.Enabled = bEnabled;

		}

		// Map has been loaded (ptSW & ptNE represent the screen bounds)
		public void OnMapLoaded(PointF ptSW, PointF ptNE)
		{
			// These bounds are what LatLngToPixel and MapSizeMetres scale against.
			ptMapSW = ptSW;
			ptMapNE = ptNE;
        }

		public Microsoft.Web.WebView2.WinForms.WebView2 getWebView()
		{
			return this.webViewMap;
		}

		/// <summary>
		/// sFilename is a manifest resource name such as "Outline.Outline_GMap.htm", not a disk
		/// path. The whole resource is read into data and the method returns true.
		/// </summary>
		public bool GetEmbeddedData(string sFilename, ref byte[] data)
		{
			Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
			using (System.IO.Stream stream = thisExe.GetManifestResourceStream(sFilename))
			{
				int iSize = (int)stream.Length;
				data = new byte[iSize];
				stream.Read(data, 0, iSize);
			}

			return true;
		}

		// Display web map based on local HTM resource.
		// User input is passed as embedded web parameters
		public void DisplayHTML()
		{
			// Stopping and blanking the view first discards the old page before the rebuilt one is
			// loaded.
			webViewMap.Stop();
			webViewMap.NavigateToString("");

			// Render using the Web form
			nPageView++;
            // nPageView has just been incremented, so the page receives a count starting at 1.
            // OnActivate also relies on it no longer being 0 to stop restoring the saved centre
            // and zoom.
            byte[] data = new byte[1];
            GetEmbeddedData("Outline.Outline_GMap.htm", ref data);
            string htm_page = System.Text.Encoding.ASCII.GetString(data, 0, data.Length);
            // The resource is decoded as ASCII. If it does not start with '<', one leading
            // character is dropped before the markers are searched.
            if (htm_page[0] != '<')
                htm_page = htm_page.Substring(1);
            string sPage = SetHTMLParams(htm_page);
            webViewMap.NavigateToString(sPage);
        }

		// Add map settings to the HTML file
		public string SetHTMLParams(string sHTML)
		{
			// POLYGON and GRABBING both fall through to "polygon". REMOVENODE is sent as "merge"
			// and SPLITLINE as "split".
			string sUserMode = "polygon";
			if (frmMain.userAction == UserAction.VIEW)
			{
				sUserMode = "view";
			}
			else if (frmMain.userAction == UserAction.SETCENTRE )
			{
				sUserMode = "setcentre";
			}
			else if (frmMain.userAction == UserAction.CIRCLE)
			{
				sUserMode = "circle";
			}
			else if (frmMain.userAction == UserAction.SPLITLINE)
			{
				sUserMode = "split";
			}
			else if (frmMain.userAction == UserAction.REMOVENODE)
			{
				sUserMode = "merge";
			}

			string sViewMap = "G_NORMAL_MAP";
			if (viewMap == MapViewType.SATELLITE)
			{
				sViewMap = "G_SATELLITE_MAP";
			}
			else if (viewMap == MapViewType.HYBRID)
			{
				sViewMap = "G_HYBRID_MAP";
			}

			string sMarkCentre = "false";
			// The centre marker is requested only once after a recentre, and not while a geocode
			// lookup is pending. Clearing bRecentred here means the next DisplayHTML draws no
			// marker.
			if (bRecentred && sGeocode == "" )
			{
				sMarkCentre = "true";
				bRecentred = false;		// one-go feature
			}

			// The marker must match exactly, including the CRLF ending. If it is missing, an empty
			// string is returned and DisplayHTML navigates to an empty page.
			const string needle = "// Initialisation block\r\n";
			int iPos = sHTML.IndexOf(needle);
			if (iPos < 0)
				return "";
			iPos += needle.Length;

			int iEnd = sHTML.IndexOf("// End initialisation block");
			// This also rejects an end marker that appears before the start marker's line ends,
			// which would otherwise make Substring cut backwards.
			if (iEnd < iPos)
				return "";

			string sBegin = sHTML.Substring(0, iPos);
			string sEnd = sHTML.Substring(iEnd);
			// Everything between the two markers is replaced. For example, with page 3, zoom 15,
			// normal view, polygon mode and no nodes, this yields lines like var page=3; var nZoom
			// = 15; var sView = "G_NORMAL_MAP"; var userMode = "polygon"; var nodes = [];.
			string sInit = "var page=" + nPageView.ToString() + ";\r\n";
			sInit+= "var ptCentre = " + CGoogleMap.MakeGoogleLatLng(ptCentre) + ";\r\n";
			sInit+= "var nZoom = " + nZoomLevel.ToString() + ";\r\n";
			sInit+= "var sView = \"" + sViewMap + "\";\r\n";
			sInit+= "var bMarkCentre = " + sMarkCentre + ";\r\n";
			sInit+= "var userMode = \"" + sUserMode + "\";\r\n";
			if ( bPolyOlay)
				sInit += "var sOverlay = \"polygon\";\r\n";
			else
				sInit += "var sOverlay = \"circle\";\r\n";
			
			// In split and merge modes the markers are fixed, so clicks hit lines or nodes instead
			// of starting drags.
			bool bDraggable = !(sUserMode == "split" || sUserMode == "merge");
			sInit += MakePolygonDefinition( bDraggable );
			// The geocode text is pasted between quotes as it stands, so it must not contain a
			// double quote or a line break for the script to stay valid.
			sInit+= "var sGeocode = \"" + sGeocode + "\";\r\n";

			string sReplacedPage = sBegin + sInit + sEnd;

			return sReplacedPage;
		}

		// Output JavaScript poygon definition code given the set of nodes
		private string MakePolygonDefinition( bool bDraggable )
		{
			// Empty definition if no nodes
			if (aNodes == null)
				return "var nodes = [];\r\n";

			// Reasonable polygon vertices
			int nPoints = aNodes.Count;
			if (nPoints < 1)
				return "var nodes = [];\r\n";

			// Common text definition options
			string sOptions = "icon:icon_mark_image, draggable: " + (bDraggable?"true":"false") + ", visible: true";

			// Builds one google.maps.Marker per node, with a comma after every entry but the last.
			// For two nodes the output is "var nodes = [", two marker lines, then "];".
			StringBuilder sb = new StringBuilder( "var nodes = [\r\n" );
			for (int i = 0; i < nPoints; i++)
			{
				string sGoogleLatLng = CGoogleMap.MakeGoogleLatLng((PointF)aNodes[i]);
				string sTemp = "new google.maps.Marker({position: " + sGoogleLatLng + ", " + sOptions + " })" ;
				if (i < nPoints-1)
					sTemp += ",";
				sb.AppendLine(sTemp);
				// Pumps the message queue after each node, keeping the UI responsive while long
				// node lists are formatted.
				Application.DoEvents();
			}
			sb.AppendLine("];");

			return sb.ToString();
		}
		//-------------------------------------------------------------
		// Message coming from WebView javascript variables
		private void webView_WebMessageReceived(Object sender, CoreWebView2WebMessageReceivedEventArgs e)
		{
			// The page posts one string per event, made of a tag followed by ';'-separated fields.
			// The tag is stripped and the rest goes to the matching parser. Empty messages and
			// unknown tags are ignored, and any exception from a handler is swallowed.
			try
			{
				// CoreWebView2.PostWebMessageAsString(string)
				string strArgs = e.TryGetWebMessageAsString();
				string sData = "";
				if (strArgs == null || strArgs == "")
				{
					return;		// Message is empty
				}
				else if (strArgs.StartsWith("LOADED_NOTIFY"))
				{
					sData = strArgs.Replace("LOADED_NOTIFY", "").Trim();
					loadedNotifyWV(sData);
				}
				else if (strArgs.StartsWith("RECENTRE_NOTIFY"))
				{
					sData = strArgs.Replace("RECENTRE_NOTIFY", "").Trim();
					recentreNotifyWV(sData);
				}
				else if (strArgs.StartsWith("CLICKED_NOTIFY"))
				{
					sData = strArgs.Replace("CLICKED_NOTIFY", "").Trim();
					clickNotifyWV(sData);
				}
				else if (strArgs.StartsWith("RIGHTCLICK_NOTIFY"))
				{
					sData = strArgs.Replace("RIGHTCLICK_NOTIFY", "").Trim();
					rightclickNotifyWV(sData);
				}
				else if (strArgs.StartsWith("DRAG_NOTIFY"))
				{
					sData = strArgs.Replace("DRAG_NOTIFY", "").Trim();
					// Not used
				}
				else if (strArgs.StartsWith("NODEDRAG_NOTIFY"))
				{
					sData = strArgs.Replace("NODEDRAG_NOTIFY", "").Trim();
					nodedragNotifyWV(sData);
				}
				else if (strArgs.StartsWith("NODEDELETE_NOTIFY"))
				{
					sData = strArgs.Replace("NODEDELETE_NOTIFY", "").Trim();
					nodedeleteNotifyWV(sData);
				}

				else if (strArgs.StartsWith("MOUSEPOS_NOTIFY"))
				{
					sData = strArgs.Replace("MOUSEPOS_NOTIFY", "").Trim();
					// Not used
				}
				else if (strArgs.StartsWith("MOUSESCROLL_NOTIFY"))
				{
					sData = strArgs.Replace("MOUSESCROLL_NOTIFY", "").Trim();
					// Not used
				}
				else if (strArgs.StartsWith("KEYDOWN_NOTIFY"))
				{
					sData = strArgs.Replace("KEYDOWN_NOTIFY", "").Trim();
					// Not used
				}
				else if (strArgs.StartsWith("REVGEOCODE_NOTIFY"))
				{
					sData = strArgs.Replace("REVGEOCODE_NOTIFY", "").Trim();
					// Not used
				}
				else if (strArgs.StartsWith("ERRCODE_NOTIFY"))
				{
					sData = strArgs.Replace("ERRCODE_NOTIFY", "").Trim();
					// Not used
				}
			}
			catch (Exception)
			{
				
			}

		}

		/// <summary>
		/// Field 1 holds "x,y" of the click, which is parsed and passed to OnMapClick. Bad input is
		/// dropped silently.
		/// </summary>
		public void clickNotifyWV(string data)
		{
			try
			{
				string[] aCoord = data.Split(';');
				string[] aClick = aCoord[1].Split(',');
				PointF ptClick = new Point(0, 0);
				ptClick.X = (float)Convert.ToDouble(aClick[0].Trim(), CultureInfo.InvariantCulture);
				ptClick.Y = (float)Convert.ToDouble(aClick[1].Trim(), CultureInfo.InvariantCulture);

				OnMapClick(ptClick);
			}
			catch (Exception)
			{
				
			}
		}
        /// <summary>
        /// Same format as a left click. The point goes to OnMapRightClick to position the context
        /// menu.
        /// </summary>
        public void rightclickNotifyWV(string data)
        {
            try
            {
                string[] aCoord = data.Split(';');
                string[] aClick = aCoord[1].Split(',');
                PointF ptClick = new Point(0, 0);
                ptClick.X = (float)Convert.ToDouble(aClick[0].Trim(), CultureInfo.InvariantCulture);
                ptClick.Y = (float)Convert.ToDouble(aClick[1].Trim(), CultureInfo.InvariantCulture);

                OnMapRightClick( ptClick );
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Field 1 is the index of the node to delete. An index out of range throws and is
        /// swallowed, leaving the shape unchanged. After a delete the mode returns to POLYGON and
        /// the page is redrawn.
        /// </summary>
        public void nodedeleteNotifyWV(string data)
        {
            try
            {
                string[] aParams = data.Split(';');
                int nDeleteNode = Convert.ToInt32(aParams[1].Trim());
                aNodes.RemoveAt(nDeleteNode);
                userAction = UserAction.POLYGON;
                DisplayHTML();
            }
            catch (Exception)
            {

            }
        }


        // User is clicking on polygon corners
        public void OnMapClick(PointF pt)
		{			
			// VIEW and REMOVENODE have no case, so a click in those modes changes nothing here.
			switch (userAction)
			{
				// Adds the point to aNodes without redrawing. The page presumably draws it itself,
				// and the next DisplayHTML rebuilds the markers from aNodes.
				case UserAction.POLYGON:
					// Add a polygon node
					aNodes.Add(pt);
					break;
				// Both nodes start at the click, a circle of zero radius. The next click, in
				// CIRCLE mode, moves node 1 to the circumference.
				case UserAction.SETCENTRE:
					// Put a circle centre
					aNodes.Clear();
					aNodes.Add(pt);
					aNodes.Add(pt);

					userAction = UserAction.CIRCLE;
					SetStatusMess(StatusMess.CIRCLE, "");
					DisplayHTML();
					break;
				// Alternates back to SETCENTRE, so a third click starts a new circle by clearing
				// aNodes.
				case UserAction.CIRCLE:
					// Adjust circle circumference
					aNodes[1] = pt;

					userAction = UserAction.SETCENTRE;
					SetStatusMess(StatusMess.SETCENTRE, "");
					DisplayHTML();
					break;
				// A split is a single action; afterwards the mode returns to adding polygon nodes.
				case UserAction.SPLITLINE:
					SplitLine(pt);
					userAction = UserAction.POLYGON;
					DisplayHTML();
					break;
				case UserAction.GRABBING:
					// Do nothing
					break;
			}
		}

		// Put recent file into settings. Most recent first
		public void UpdateRecentFiles(string sFilename)
		{
			// The list is a comma-separated string kept in the in-memory settings. OnFormClosing's
			// Save writes it out.
			if (sFilename == "")
				return;
			string sRecent = Properties.Settings.Default.sRecentFiles;
			if (sRecent != "")
			{
				// Keeps the new name first, plus those among the first four old entries that
				// differ from it. For example, "a,b,c,d,e" updated with "c" gives "c,a,b,d".
				string[] aRecents = sRecent.Split(',');

				// Put filename at the top of the list
				sRecent = sFilename;
				for (int i = 0; i < Math.Min(aRecents.Length, 4); i++)
				{
					if (aRecents[i] != sFilename)
						sRecent += ("," + aRecents[i]);
				}
			}
			else
				sRecent = sFilename;

			Outline.Properties.Settings.Default.sRecentFiles = sRecent;
		}

		// Re-centre map notification from Google
		public void recentreNotifyWV(string data)
		{
			try
			{
				// Expects "?;cx,cy,zoom;swX,swY;neX,neY". Field 1 carries the centre and the
				// integer zoom, and fields 2 and 3 the visible bounds.
				string[] aCoord = data.Split(';');
				string[] aCentre = aCoord[1].Split(',');
				// This local hides the static ptCentre; the field itself is updated in
				// OnMapRecentre.
				PointF ptCentre = new Point(0, 0);
				ptCentre.X = (float)Convert.ToDouble(aCentre[0].Trim(), CultureInfo.InvariantCulture);
				ptCentre.Y = (float)Convert.ToDouble(aCentre[1].Trim(), CultureInfo.InvariantCulture);

				Int32 nZoom = Convert.ToInt32(aCentre[2].Trim());

				PointF ptSW = new PointF(0, 0);
				string[] aSW = aCoord[2].Split(',');
				ptSW.X = (float)Convert.ToDouble(aSW[0].Trim(), CultureInfo.InvariantCulture);
				ptSW.Y = (float)Convert.ToDouble(aSW[1].Trim(), CultureInfo.InvariantCulture);

				PointF ptNE = new PointF(0, 0);
				string[] aNE = aCoord[3].Split(',');
				ptNE.X = (float)Convert.ToDouble(aNE[0].Trim(), CultureInfo.InvariantCulture);
				ptNE.Y = (float)Convert.ToDouble(aNE[1].Trim(), CultureInfo.InvariantCulture);

				OnMapRecentre(ptCentre, nZoom, ptSW, ptNE);
			}
			catch (Exception)
			{
			}
		}

		// User has dragged one of the polygon node markers
		public void nodedragNotifyWV(string data)
		{
			try
			{
				// Expects "?;index;x,y": the index of the dragged marker in aNodes and its new
				// position.
				string[] aDrag = data.Split(';');
				Int32 nNode = Convert.ToInt32(aDrag[1].Trim());
				string[] aNode = aDrag[2].Split(',');
				PointF ptNode = new Point(0, 0);
				ptNode.X = (float)Convert.ToDouble(aNode[0].Trim(), CultureInfo.InvariantCulture);
				ptNode.Y = (float)Convert.ToDouble(aNode[1].Trim(), CultureInfo.InvariantCulture);

				OnNodeDrag(nNode, ptNode);
			}
			catch (Exception)
			{
			}
		}

		// User has dragged one of the polygon node markers
		public void OnNodeDrag(Int32 nNode, PointF pt)
		{
			// The index comes from the page's marker order, which matches aNodes because
			// MakePolygonDefinition writes the markers in list order. An index out of range throws
			// into nodedragNotifyWV's catch.
			aNodes[nNode] = pt;
		}


		// Info coming from map model
		public void OnMapRecentre(PointF pt, Int32 nZoom, PointF ptSW, PointF ptNE)
		{
			// Raise app variables
			ptCentre = pt;
			// Keeping these in step with the page lets later DisplayHTML calls reproduce the view
			// the user has panned or zoomed to.
			nZoomLevel = nZoom;
			ptMapSW = ptSW;
			ptMapNE = ptNE;

			// Stop any geocoding search currently in progress
			if (statGeocode == GeocodingStatus.WAITING)
			{
				// A pending search is abandoned. Its result is discarded, and sGeocode is emptied
				// so the next page does not repeat the lookup.
				statGeocode = GeocodingStatus.DONE;		// lose the previous search results
				sGeocode = "";
			}
		}

		/// <summary>
		/// Inserts a node on the polygon edge nearest the click, provided the click lies within
		/// about 10 pixels of the edge and its perpendicular foot falls strictly between the edge's
		/// ends. Distances are measured in BRITOSGB36 grid metres.
		/// </summary>
		private void SplitLine(PointF pt)
		{
			Mapping objMap = new AddressUKNET.Mapping();

			// Convert polygon marker points to metres
			int nWidth = getWebView().ClientSize.Width;
			double nWidthMetres = MapSizeMetres().Width;
			// factor is pixels per metre. For example, 800 px over 4000 m gives 0.2, so the
			// 10-pixel threshold below becomes 50 m.
			double factor = nWidth / nWidthMetres;

			double xmetres = 0, ymetres = 0;
			objMap.GeoRefConvert((int)Mapping.CoordRefSystem.LONLAT, pt.X, pt.Y, (int)Mapping.CoordRefSystem.BRITOSGB36, ref xmetres, ref ymetres);
			PointF ptSplit = new PointF((float)xmetres, (float)ymetres);

			// Work out closest line
			double dMinDist = 10.0 / factor;	// seems about right - 10 pixels
			double dMinFact = 0;
			int nMinNode = -1;
			// Starting from the last node makes edge i run from node i-1 to node i, with edge 0
			// closing the ring from the last node back to the first.
			PointF ptLast = (PointF)aNodes[aNodes.Count - 1];
			objMap.GeoRefConvert((int)Mapping.CoordRefSystem.LONLAT, ptLast.X, ptLast.Y, (int)Mapping.CoordRefSystem.BRITOSGB36, ref xmetres, ref ymetres);
			PointF ptOld = new PointF((float)xmetres, (float)ymetres);

			for (int i = 0; i < aNodes.Count; i++)
			{
				PointF ptTemp = (PointF)aNodes[i];
				objMap.GeoRefConvert((int)Mapping.CoordRefSystem.LONLAT, ptTemp.X, ptTemp.Y, (int)Mapping.CoordRefSystem.BRITOSGB36, ref xmetres, ref ymetres);
				PointF ptNew = new PointF((float)xmetres, (float)ymetres);

				double dist, fact;
				// Only edges whose perpendicular foot lies inside the segment count. The nearest
				// such edge below the threshold wins.
				if (PtToLineDistance(ptSplit, ptOld, ptNew, out dist, out fact))
				{
					if (dist < dMinDist)
					{
						dMinDist = dist;
						dMinFact = fact;
						nMinNode = i;
					}
				}
				ptOld = ptNew;
			}

			if (nMinNode >= 0)
			{
				// ptOld is one end of line, ptNew other
				int nPrev = nMinNode == 0 ? aNodes.Count - 1 : nMinNode - 1;
				// nPrev wraps to the last node for edge 0, mirroring the loop above.
				PointF pt1 = (PointF)aNodes[nPrev];
				PointF pt2 = (PointF)aNodes[nMinNode];

				PointF ptLongLat = new PointF();
				// The fraction along the edge is measured in grid metres but applied linearly to
				// longitude/latitude. For example, fact 0.5 gives the midpoint of the two node
				// coordinates.
				ptLongLat.X = (float)(pt1.X + (pt2.X - pt1.X) * dMinFact);
				ptLongLat.Y = (float)(pt1.Y + (pt2.Y - pt1.Y) * dMinFact);

				// Insert new node
				aNodes.Add(new PointF());
				// Shifts nodes up one place to open index nMinNode. For nodes A,B,C split on edge
				// A-B (nMinNode 1), the list becomes A,P,B,C. A split on edge 0 puts P first,
				// between C and A in the ring.
				for (int i = aNodes.Count - 1; i > nMinNode; i--)
					aNodes[i] = aNodes[i - 1];
				aNodes[nMinNode] = ptLongLat;
			}
		}

		// Distance from a point to a straight line segment
		public bool PtToLineDistance(PointF pt, PointF p1, PointF p2, out double dist, out double factor)
		{
			// factor is the position of pt's foot along p1-p2, where 0 is p1 and 1 is p2. dist is
			// the distance from pt to the infinite line. For example, p1=(0,0), p2=(10,0) and
			// pt=(4,3) give factor 0.4 and dist 3, and the method returns true.
			dist = 0;
			double x1 = p1.X - pt.X;
			double y1 = p1.Y - pt.Y;
			double x2 = p2.X - p1.X;
			double y2 = p2.Y - p1.Y;

			double len2 = x2 * x2 + y2 * y2;
			// If p1 equals p2, len2 is 0 and factor is NaN, so both comparisons below fail and the
			// method returns false.
			factor = -(x1 * x2 + y1 * y2) / len2;

			double xk = x1 + factor * x2;
			double yk = y1 + factor * y2;
			dist = Math.Sqrt(xk * xk + yk * yk);

			// The endpoints are excluded, so a click level with a vertex does not count for either
			// edge.
			return factor > 0 && factor < 1;
		}

		// Map size in metres
		public SizeF MapSizeMetres()
		{
			// Get map sides
			double xWest = CGoogleMap.EarthDist(ptMapSW.X, ptCentre.Y, ptMapNE.X, ptCentre.Y);
			// Width is measured along the centre's latitude between the west and east edges, and
			// height along the centre's longitude between the south and north edges.
			double yNorth = CGoogleMap.EarthDist(ptCentre.X, ptMapSW.Y, ptCentre.X, ptMapNE.Y);

			// Convert to British National Grid metres
			int nBrowserBorder = BROWSER_BORDER * 2;// Number of pixels to subtract from the browser size
			// square_x and square_y are the distance covered by one pixel of the browser, less its
			// borders on both sides.
			double square_x = xWest / (getWebView().ClientSize.Width - nBrowserBorder);
			double square_y = yNorth / (getWebView().ClientSize.Height - nBrowserBorder);
	
            // Removes the border pixels' share. For example, 8060 m over 800 px gives 8060/794 ≈
            // 10.15 m per pixel, and 8060 - 6*10.15 ≈ 7999 m.
            xWest -= square_x * nBrowserBorder;
			yNorth -= square_y * nBrowserBorder;

			return new SizeF((float)xWest, (float)yNorth);
		}

		// Convert geographic position to screen location
		public Point LatLngToPixel(PointF ptLngLat)
		{
			// Points outside the last reported map bounds return (0,0) rather than an off-screen
			// position.
			Point pt = new Point(0, 0);

			// Sanity common sense
			if ( ptLngLat.X < ptMapSW.X || ptLngLat.Y < ptMapSW.Y
				|| ptLngLat.X > ptMapNE.X || ptLngLat.Y > ptMapNE.Y)
			{
				return pt;
			}

			// Convert portion of Britain to OSGB36
			double xWest = 0, xEast = 0;
			double yNorth = 0, ySouth = 0;

			// The visible corners are converted to grid metres, so the mapping below is linear in
			// grid space, not in degrees.
			objMap.GeoRefConvert( (int)Mapping.CoordRefSystem.LONLAT, ptMapSW.X, ptMapSW.Y, (int)Mapping.CoordRefSystem.BRITOSGB36, ref xWest, ref ySouth);

			objMap.GeoRefConvert((int)Mapping.CoordRefSystem.LONLAT, ptMapNE.X, ptMapNE.Y, (int)Mapping.CoordRefSystem.BRITOSGB36, ref xEast, ref yNorth);

			double xPosic = 0;
			double yPosic = 0;
			objMap.GeoRefConvert((int)Mapping.CoordRefSystem.LONLAT, ptLngLat.X, ptLngLat.Y, (int)Mapping.CoordRefSystem.BRITOSGB36, ref xPosic, ref yPosic);

			// The horizontal share of the grid width is scaled to the control width. A point
			// halfway between west and east maps to Width/2.
			pt.X = (int)(((xPosic - xWest) / (xEast - xWest)) * webViewMap.ClientSize.Width);
			// Screen y grows downward, so the distance is measured from the north edge.
			pt.Y = (int)(((yNorth - yPosic) / (yNorth - ySouth)) * webViewMap.ClientSize.Height);
			return pt;
		}

		// Return TRUE for points within the bounding box of Britain
		public bool PtInBritain(PointF pt)
		{
			bool bLand = false;

			// The bounds are longitude -12 to 3 and latitude 49 to 70. NodeCentre and
			// NodeFitCircle use this test to reject shapes.
			if (pt.X >= -12 && pt.X <= 3 && pt.Y >= 49 && pt.Y <= 70)
			{
				bLand = true;
			}
			return bLand;
		}

		// Return TRUE for points within the bounding box of Ireland
		public bool PtInIreland(PointF pt)
		{
			bool bLand = false;

			// The bounds are longitude -11 to -5.3 and latitude 51 to 56.
			if (pt.X >= -11 && pt.X <= -5.3 && pt.Y >= 51 && pt.Y <= 56)
			{
				bLand = true;
			}
			return bLand;
		}

		// Lookup OS tile
		public Point OSTileOrigin(string sTile)
		{
			// The three arrays are parallel: the code at index i has its grid origin at
			// (xOrigin[i], yOrigin[i]). For example, "SV" at index 0 maps to (0,0).
			string[] sCodes = {	"SV", "SW", "SX", "SY", "SZ", "TV", "SR", "SS", "ST", "SU", "TQ", "TR",
								"SM", "SN", "SO", "SP", "TL", "TM", "SH", "SJ", "SK", "TF", "TG", "SA",
								"SB", "SC", "SD", "SE", "TA", "NV", "NW", "NX", "NY", "NZ", "NR", "NS",
								"NT", "NU", "NL", "NM", "NN", "NO", "NF", "NG", "NH", "NJ", "NK", "NA",
								"NB", "NC", "ND", "HY", "HZ", "HT", "HU", "HP"
								};
			int[] xOrigin = {	0,100000,200000,300000,400000,500000,100000,200000,300000,400000,500000,600000,
								100000,200000,300000,400000,500000,600000,200000,300000,400000,500000,600000, 0,
								100000,200000,300000,400000,500000,0,100000,200000,300000,400000,100000,200000,
								300000,400000,0,100000,200000,300000,0,100000,200000,300000,400000,0,
								100000,200000,300000,300000,400000,300000,400000,400000};
			int[] yOrigin = {	0,0,0,0,0,0,100000,100000,100000,100000,100000,100000,
								200000,200000,200000,200000,200000,200000,300000,300000,300000,300000,300000, 400000,
								400000,400000,400000,400000,400000,500000,500000,500000,500000,500000,600000,600000,
								600000,600000,700000,700000,700000,700000,800000,800000,800000,800000,800000,900000,
								900000,900000,900000,1000000,1000000,1100000,1100000,1200000 };
			// (-1,-1) is the not-found result, which OSGridRef checks by testing for negative
			// coordinates.
			Point ptOrigin = new Point(-1, -1);
			if (sTile.Length != 2)
				return ptOrigin;

			// Find code
			int nTileNum = -1;
			// Matching is case-insensitive because the input is upper-cased before the search.
			sTile = sTile.ToUpper();
			for (int i = 0; i < sCodes.Length; i++)
			{
				if (sTile == sCodes[i])
				{
					nTileNum = i;
					break;
				}
			}
			if ( nTileNum < 0)
				return ptOrigin;

			ptOrigin = new Point(xOrigin[nTileNum], yOrigin[nTileNum]);
			return ptOrigin;
		}

		// Parse an OSGB grid reference. Return map position
		public bool OSGridRef(string sText, ref PointF ptMapRef)
		{
			// Need at least 2 letters and 2 figures (100 metre precision)
			if (sText.Length < 4)
				return false;

			// Precision is in pairs of digits
			int precision = sText.Length - 2;

			//  grid references are listed with the east reference first followed by the north reference.
			switch (precision)
			{
				// Only 2, 4, 6, 8 or 10 digits are accepted, half for easting and half for
				// northing.
				case 2:
				case 4:
				case 6:
				case 8:
				case 10:	break;
				default:	return false;
			}

			// The first two characters are the tile letters. The digits split evenly, easting
			// first.
			string sTile = sText.Substring(0, 2);
			string sEast = sText.Substring(2, precision/2);
			string sNorth = sText.Substring(2 + precision/2);

			// Unknown tile letters fail here, before any digits are parsed.
			Point ptOrigin = OSTileOrigin(sTile);
			if (ptOrigin.X < 0 || ptOrigin.Y < 0)
				return false;

			int nEast = 0;
			int nNorth = 0;
			try {
				nEast = Convert.ToInt32(sEast);
				nNorth = Convert.ToInt32(sNorth);
			}
			catch {
				return false;
			}

			// Scale to metres
			switch (precision)
			{
				// Each precision is scaled to whole metres. The 10-digit form is already in
				// metres, so it falls through unscaled.
				case 2:		nEast *= 10000;
							nNorth *= 10000;
							break;
				case 4:		nEast *= 1000;
							nNorth *= 1000;
							break;
				case 6:		nEast *= 100;
							nNorth *= 100;
							break;
				case 8:		nEast *= 10;
							nNorth *= 10;
							break;
			}

			// Convert OSGB36 metres to longitude/latitude
			double nXpos = 0;
			double nYpos = 0;
			// This conversion uses objAdr, which OnActivate creates. The method therefore needs
			// the form to have been activated at least once.
			objAdr.GeoRefConvert((int)Mapping.CoordRefSystem.BRITOSGB36, ptOrigin.X + nEast, ptOrigin.Y + nNorth, (int)Mapping.CoordRefSystem.LONLAT, ref nXpos, ref nYpos);

			// Found result
			ptMapRef = new PointF((float)nXpos, (float)nYpos);
			return true;
		}

		//-------------------------------------------------------------
		// Map control events
		// Zoom event
		private void ZoomIn_Click(object sender, System.EventArgs e)
		{
			// Neither zoom button bounds the level here; only SetMapType caps it.
			nZoomLevel++;
			DisplayHTML();
		}

		// Zoom event
		private void ZoomOut_Click(object sender, System.EventArgs e)
		{
			nZoomLevel--;
			DisplayHTML();
		}
		// Update from GMap about its current zoom setting
		public void OnMapZoom(int nZoom)
		{
			// Updates the level and redraws the page at the new zoom.
			nZoomLevel = nZoom;
			DisplayHTML();
		}

		// New centre set (without changing the zoom level)
		public void SetCentre(PointF ptNewCentre, bool bRedraw)
		{
			// With bRedraw false, the new centre only takes effect at the next DisplayHTML.
			ptCentre = ptNewCentre;
			if (bRedraw)
				DisplayHTML();
		}

		/// <summary>
		/// Persists the view so OnActivate can restore it on the next start. The Save call also
		/// writes the recent-files list kept by UpdateRecentFiles.
		/// </summary>
		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			// Save the current map settings
			Properties.Settings.Default.xMapCentre = ptCentre.X;
			Properties.Settings.Default.yMapCentre = ptCentre.Y;
			Properties.Settings.Default.nMapZoom = nZoomLevel;
			string sMapView = "NORMAL";
			if (viewMap == MapViewType.SATELLITE)
				sMapView = "SATELLITE";
			if (viewMap == MapViewType.HYBRID)
				sMapView = "HYBRID";
			Properties.Settings.Default.sMapView = sMapView;

			Properties.Settings.Default.Save();
		}

        private void mnuFileExit_Click(object sender, EventArgs e)
        {
			Close();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
			DisplayHTML();
        }

        // Go to location
        private void OnGoTo_Click(object sender, EventArgs e)
        {
			// The dialog receives this form, presumably to act on the map through its public
			// methods.
			dlgGoTo GoDlg = new dlgGoTo(this);
			GoDlg.ShowDialog();
		}

		/// <summary>
		/// The polygon menu is offered only in polygon mode and only when at least one node exists.
		/// </summary>
		public void OnMapRightClick( PointF pt )
		{
            if (userAction == UserAction.POLYGON)
            {
                // Show the polygon context menu
                if (aNodes == null)
                    return;
                int nPoints = aNodes.Count;
                if (nPoints < 1)
                    return;
                // If the click falls outside the last reported bounds, LatLngToPixel returns
                // (0,0), so the menu opens at the view's top-left corner.
                Point ptScreen = LatLngToPixel(pt);

                cntxtMnuPoly.Show(getWebView(), ptScreen.X, ptScreen.Y);
            }
        }

		// Polygon context menu selection
		private void cntxtMnuPoly_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			ContextMnuSelect( e.ClickedItem.Text );
		}

		/// <summary>
		/// Matches the clicked item by its caption, so renaming Back, Clear or Cancel in the
		/// designer breaks this switch.
		/// </summary>
		public void ContextMnuSelect( string sOption )
		{
			if (aNodes == null)
				return;
			int nPoints = aNodes.Count;
			if (nPoints < 1)
				return;
			switch( sOption )
			{
				case "Back":	// Delete last node
								// Removing the only node is done through ClearPolygon, which
								// clears the list and redraws. Otherwise just the last node is
								// removed before the redraw.
								if ( nPoints == 1)
									ClearPolygon(false);
								else
								{
									aNodes.RemoveAt(nPoints - 1);
									DisplayHTML();
								}
								break;
				case "Clear":	// Delete all nodes
								ClearPolygon(false);
								break;
				case "Cancel":	// Nothing!
				default:
								break;
			}
		}

		/// <summary>
		/// ClearPolygon(true) asks before discarding any existing shape. If the user declines,
		/// nothing changes. Otherwise circle mode starts awaiting a centre click.
		/// </summary>
		private void OnToolsCircle(object sender, EventArgs e)
		{
			// Warn if erasing existing polygon
			if (!ClearPolygon(true))
				return;

			// Start adding a circle
			bPolyOlay = false;
			SetUserAction(UserAction.SETCENTRE);
			SetStatusMess(StatusMess.SETCENTRE, "");

			mnuToolsPolygon.Checked = false;
			mnuToolsCircle.Checked = true;
			OnInform();
		}

        /// <summary>
        /// A polygon being extended is kept; only a circle is offered for clearing when switching.
        /// </summary>
        private void OnToolsPolygon(object sender, EventArgs e)
        {
			// Start defining a polygon
			if ( !bPolyOlay)
			{
				// Warn if erasing existing polygon
				if (!ClearPolygon(true))
					return;
			}

			bPolyOlay = true;
            SetUserAction(UserAction.POLYGON);
            SetStatusMess(StatusMess.POLYGON, "");

			mnuToolsPolygon.Checked = true;
			mnuToolsCircle.Checked = false;

			OnInform();
		}

		/// <summary>
		/// Sets the status text for the current mode and redraws the page so it receives the new
		/// userMode.
		/// </summary>
		public void OnInform()
        {
			// Selected when polygon or circle selected
			if (frmMain.userAction == UserAction.POLYGON)
			{
				SetStatusMess(StatusMess.POLYGON, "");
			}
			else if (frmMain.userAction == UserAction.SETCENTRE)
			{
				SetStatusMess(StatusMess.SETCENTRE, "");
			}
			else if (frmMain.userAction == UserAction.CIRCLE)
			{
				SetStatusMess(StatusMess.CIRCLE, "");
			}
			else
			{
				// Error state
				SetStatusMess(StatusMess.INFORM, "");
			}
			DisplayHTML();
		}

		// Get user state
		public UserAction GetUserAction()
		{
			return userAction;
		}

		// Set user state
		public void SetUserAction(UserAction uAct)
		{
			userAction = uAct;
		}

		// Tools - Split Line
		private void OnSplitLine(object sender, EventArgs e)
		{
			// Split polygon line where user clicks
			SetUserAction(UserAction.SPLITLINE);
			// The page is rebuilt so the markers become fixed and the page runs in split mode.
			SetStatusMess(StatusMess.SPLITLINE, "");
			DisplayHTML();
		}

		private void OnClearPolygon(object sender, EventArgs e)
		{
			ClearPolygon(false);
		}

		private void OnRemoveNode(object sender, EventArgs e)
		{
			// The redraw sends userMode "merge" to the page. Deleting a node then comes back as
			// NODEDELETE_NOTIFY.
			SetStatusMess(StatusMess.REMOVENODE, "");
			SetUserAction(UserAction.REMOVENODE);
			DisplayHTML();
		}

		/// <summary>
		/// Returns false only when a warning was asked for, nodes exist and the user does not
		/// answer Yes. Otherwise it clears aNodes, redraws and returns true.
		/// </summary>
		public bool ClearPolygon(bool bWarn)
		{
			if (bWarn && (aNodes != null && aNodes.Count > 0))
			{
				DialogResult drOption = MessageBox.Show("Existing " + (bPolyOlay?"polygon":"circle") + " must be cleared - OK?", "Outline", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				if (drOption != DialogResult.Yes)
					return false;
			}

			aNodes.Clear();
			DisplayHTML();
			return true;
		}

		// Open a kml file
		private void OnFileOpen(object sender, EventArgs e)
		{
			// Warn if erasing existing polygon
			if (!ClearPolygon(true))
				return;

			// The existing shape has already been cleared or the user agreed to lose it, so a
			// failed open leaves an empty map.
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "kml file (*.kml)|*.kml|All files(*.*)|*.*";

			if (dlg.ShowDialog() == DialogResult.OK)
			{
				// Read the data file. A rejected file leaves nothing loaded and is not saved over.
				if (OpenKMLFile(dlg.FileName))
					sFilename = dlg.FileName;
				else
					ClearPolygon(false);
			}
		}

		#region StatusBar Message Notifications
		/// <summary>
		/// sCustom is used only for CUSTOM.
		/// </summary>
		public void SetStatusMess(StatusMess statusMess, string sCustom)
		{
			switch (statusMess)
			{
				case StatusMess.READY:
					lblStatus.Text = "Ready";
					break;
				case StatusMess.PROCESS:
					lblStatus.Text = "Processing...";
					break;
				case StatusMess.SEARCH:
					lblStatus.Text = "Searching...";
					break;
				case StatusMess.IMPORT:
					lblStatus.Text = "Importing...";
					break;
				case StatusMess.EXPORT:
					lblStatus.Text = "Exporting...";
					break;
				case StatusMess.SAVING:
					lblStatus.Text = "Saving file...";
					break;
				case StatusMess.FORMAT:
					lblStatus.Text = "Formating...";
					break;
				case StatusMess.INACTIVE:
					lblStatus.Text = "Inactive";
					break;
				case StatusMess.POLYGON:
					lblStatus.Text = "Click on points to define a polygon";
					break;
				case StatusMess.SETCENTRE:
					lblStatus.Text = "Click on circle centre";
					break;
				case StatusMess.CIRCLE:
					lblStatus.Text = "Click on circle circumference";
					break;
				case StatusMess.SPLITLINE:
					lblStatus.Text = "Click on polygon line to split it";
					break;
				case StatusMess.REMOVENODE:
					lblStatus.Text = "Click on node to remove it";
					break;
				case StatusMess.CUSTOM:
					lblStatus.Text = sCustom;
					break;
				default:
					break;
			}
		}
		#endregion


		// Extract nodes from a well formed kml file
		public bool OpenKMLFile(string sFilename)
		{
			// Runs in order: parse the XML, find the coordinates text, turn it into aNodes, check
			// the mean point lies inside the Britain box, then rebuild a circle if the Document
			// Name marks one. The first failure shows a message and returns false. Validation
			// failures can leave aNodes partly filled, which OnFileOpen then clears.
			XPathDocument xpDoc = null;

			try
			{
				// Read the data file
				xpDoc = new XPathDocument(sFilename);
			}
			catch (Exception e1)
			{
				MessageBox.Show(e1.Message, "Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Collect the polygon nodes
			string sNodes;
			bool bCircle;
			errKML errRes = errKML.OK;
			// A NetworkLink whose download fails still returns OK with empty sNodes. ParseNodes
			// then yields 0 and the file is reported as an invalid polygon.
			errRes = ReadKMLPolygon(xpDoc, out sNodes, out bCircle);
			if (errRes == errKML.OK)
			{
				// Flattern to nodes
				if (ParseNodes(sNodes, ';') < 3)
				{
					MessageBox.Show("Polygon is invalid", "Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
				// The map is recentred on the mean of the nodes, so the loaded shape comes into
				// view on the redraw below.
				PointF pt = new PointF();
				// Find its centre
				if (NodeCentre( aNodes, out pt ) == 0)
				{
					ptCentre = pt;
				}
				else
				{
					MessageBox.Show("Polygon is not over UK", "Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}

				// Either Circle centre and radius points found
				if (bCircle)
				{
					// Find the original centre and radius points
					PointF ptCCentre, ptCircum;
					// The 41 saved vertices are reduced back to a centre and one circumference
					// point. This puts the shape in the two-node form that OnMapClick and
					// ExportKML use for circles.
					NodeFitCircle(out ptCCentre, out ptCircum);
					// Start define the circle on the map from hereon..
					aNodes.Clear();
					aNodes.Add(ptCCentre);
					aNodes.Add(ptCircum);
					bPolyOlay = false;
					userAction = UserAction.SETCENTRE;
				}
				else
				{
					// Let the user look at a polygon
					bPolyOlay = true;
					userAction = UserAction.POLYGON;
				}
				DisplayHTML();
				// The recent list is updated only after a successful load.
				UpdateRecentFiles(sFilename);

				return true;
			}

			// Error diagnostic
			switch (errRes)
			{
				case errKML.NOTKML:
									MessageBox.Show("Not a KML file", "Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
									break;
				case errKML.NODOC:
									MessageBox.Show("File has no Document", "Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
									break;
				case errKML.NOPLACE:
									MessageBox.Show("File has no Placemark", "Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
									break;
				case errKML.NOPOLY:
				case errKML.NOOUTER:
				case errKML.NORING:
				case errKML.NOCOORD:
									MessageBox.Show("Polygon not defined", "Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
									break;
				case errKML.NOLINK:
									MessageBox.Show("Remote file error", "Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
									break;
			}
			return false;
		}


		// Parse a KML file to find the polygon
		// kml\Document\Placemark\MultiGeometry\Polygon[1]\outerBoundaryIs\LinearRing\coordinates
		// Returns a space-separated string of comma-separated coordinates
		private errKML ReadKMLPolygon( XPathDocument doc, out string sNodes, out bool bCircle )
		{
			// The outputs start empty, so each early return yields no nodes and no circle flag.
			sNodes = "";
			bCircle = false;

			errKML errRes = errKML.OK;
			XPathNavigator nav = doc.CreateNavigator();

			// Position to <kml>
			nav.MoveToRoot();
			nav.MoveToFirstChild();
			// Skips leading comments so the first real top-level node is tested for <kml>.
			do {} while( nav.NodeType == XPathNodeType.Comment && nav.MoveToNext() );

			// The root name check ignores case, but the later tag searches match case exactly.
			if ( string.Compare(nav.Name,"kml",true) != 0 )
			{
				// KML doc MUST contain <kml> at its root
				return errKML.NOTKML;
			}

			// Seek first <Document>. Takes first <Placemark>
			if ( SeekTag(ref nav, "Document") )
			{
				// The copy keeps the <Document> position. Searching for Name moves nav, so the
				// search for Placemark restarts from the copy.
				XPathNavigator navDoc = nav.CreateNavigator();

				// Look for circle flag in the name
                if (SeekTag(ref nav, "Name"))
                {
					// The circle flag is exactly the Name text that ExportKML writes for a circle.
					// Any other text, or a missing Name, means polygon.
					bCircle = (nav.InnerXml == "AddressList circle");
                }

				nav = navDoc;

				if ( SeekTag(ref nav, "Placemark") )
				{
					errRes = LoadKMLPoly(ref nav, out sNodes);
				}
				else if ( SeekTag(ref nav, "NetworkLink") )
				{
					// The linked file is parsed and searched as a whole new KML document, through
					// a recursive call.
					XPathDocument newDoc = LoadLinkXPathDoc( ref nav );
					if ( newDoc != null)
					{
						return ReadKMLPolygon(newDoc, out sNodes, out bCircle);
					}
				}
				else
					errRes = errKML.NOPOLY;
			}
			else
				errRes = errKML.NODOC;

			return errRes;
		}

		/// <summary>
		/// When no child matches, nav stays on the last child, or is left unchanged if there were
		/// no children. Callers therefore use MoveToParent to get back.
		/// </summary>
		private bool FindChild( ref XPathNavigator nav, string sName)
		{
			// Search for first occurance of child 'sName'
			// Leaves cursor on the named child
			if ( ! nav.MoveToFirstChild() )
				return false;

			do
			{
				if ( nav.Name == sName )
					return true;
			} while ( nav.MoveToNext() );
			return false;
		}

		/// <summary>
		/// Walks the current node, its descendants and then its following siblings, stopping on the
		/// first element whose name matches exactly. A failed recursive search moves back to the
		/// parent before trying the next sibling.
		/// </summary>
		private bool SeekTag(ref XPathNavigator nav, string sName)
		{
			// Depth-first search of elements called 'sName'
			do
			{
				if (nav.Name == sName )
					return true;

				// A node with text content counts as having children, so its text node is visited
				// and not matched.
				if (nav.HasChildren)
				{
					nav.MoveToFirstChild();
					if (SeekTag(ref nav, sName))
					{
						return true;
					}
					nav.MoveToParent();
				}
				else if ( nav.Name == "NetworkLink" )
				{
					// Retrieve remote network file
					LoadLinkXPathDoc(ref nav);
					// A childless NetworkLink ends the scan of its sibling level with false, and
					// the caller resumes at the parent.
					return false;
				}
			} while ( nav.MoveToNext() );
			return false;
		}

		// Build node definitions from KML

		// Placemark\Polygon[i]\outerBoundaryIs\LinearRing\coordinates
		// Placemark\MultiGeometry\Polygon[1]\outerBoundaryIs\LinearRing\coordinates
		private errKML LoadKMLPoly( ref XPathNavigator nav, out string sNodes )
		{
			// Handles both layouts in the comments above. With <MultiGeometry> present, only its
			// first <Polygon> is read, after a warning.
			errKML errRes = errKML.OK;
			sNodes = "";

			// Multi-element KML containing <MultiGeometry>
            if (FindChild(ref nav, "MultiGeometry"))
			{
				// Results in a warning if <MultiGeometry> contains more than 1 <Polygon>
                MessageBox.Show("Multi-element file.\r\nFirst polygon only will be taken.", "Open", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
			else
				nav.MoveToParent();		// Reposition onto the <Placemark> again

			// Either find a <Polygon>.
            if (FindChild(ref nav, "Polygon"))
            {
				// Circles are mapped onto polygons with this nesting present
				// <Polygon>\<outerBoundaryIs>\<LinearRing>\<coordinates>
                if (FindChild(ref nav, "outerBoundaryIs"))
                {
                    // Each missing level of the Polygon path sets its own code. OpenKMLFile
                    // reports these four codes with the same "Polygon not defined" text.
                    if (FindChild(ref nav, "LinearRing"))
                    {
						// <coordinates>
                        if (FindChild(ref nav, "coordinates"))
                        {
							// Finally - get the coordinates
							errRes = LoadCoordinates(ref nav, out sNodes);
                        }
                        else errRes = errKML.NOCOORD;
                    }
                    else errRes = errKML.NORING;
                }
                else errRes = errKML.NOOUTER;
            }
			// Or alternatively, find a <LineString>
            else
            {
				// Polygons and their outlines are mapped onto LineString constructs
				// <Polygon>\<outerBoundaryIs>\<LineString>\<coordinates>
                nav.MoveToParent();
                // The failed Polygon search left nav on a child, so MoveToParent returns it to the
                // container before LineString is tried.
                if (FindChild(ref nav, "LineString"))
                {
                    if (FindChild(ref nav, "coordinates"))
                    {
						// Finally - get the coordinates
						errRes = LoadCoordinates(ref nav, out sNodes);
                    }
                    else errRes = errKML.NOCOORD;
                }
                else errRes = errKML.NOPOLY;
            }
			return errRes;
		}

		/// <summary>
		/// Turns the coordinates text into a ';'-separated list for ParseNodes. One coordinate
		/// tuple per line is assumed if the text contains newlines; otherwise tuples are taken as
		/// space-separated.
		/// </summary>
		private errKML LoadCoordinates(ref XPathNavigator nav, out string sNodes)
		{
			errKML errRes = errKML.OK;
			sNodes = "";

			// Get text element of the line of KML coordinates
			sNodes = nav.InnerXml;
            // Trimming first stops a leading or trailing newline from becoming an empty first or
            // last entry.
            sNodes = sNodes.Trim(new char[] { ' ', '\t', '\n', '\r' });
            sNodes = sNodes.Replace('\r', ' ');
            // ExportKML writes "x,y\r\nx,y". The CRs become spaces and the newlines ';', giving
            // "x,y ;x,y". ParseNodes trims each entry. Single-line text such as "1.5,52.1,0
            // 1.6,52.2,0" becomes "1.5,52.1,0;1.6,52.2,0".
            if (sNodes.IndexOf('\n') >= 0)
            {
                sNodes = sNodes.Replace('\n', ';');
            }
            else
            {
                sNodes = sNodes.Replace(' ', ';');
            }

			return errRes;
		}

		// Load file from url on <NetworkLink>\<Link>\<href>
		XPathDocument LoadLinkXPathDoc(ref XPathNavigator nav)
		{
			// Follows <Link>\<href> below the current node. It returns null if either element is
			// missing, the download fails or the text is not XML.
			XPathDocument newDoc = null;

            if (FindChild(ref nav, "Link"))
            {
                if (FindChild(ref nav, "href"))
                {
					// InnerXml keeps entities escaped, so '&amp;' in the href is turned back into
					// '&' before the request.
					string sLink = nav.InnerXml.Replace( "&amp;", "&");

					// DownloadWebPage returns an empty string for any failure, including a non-OK
					// status.
					string sFile = DownloadWebPage(sLink);
					if (sFile != "")
					{
						StringReader readerXML = new StringReader(sFile);
						try
						{
							// Parsing errors leave newDoc null, which ReadKMLPolygon treats as no
							// document.
							newDoc = new XPathDocument(readerXML);
						}
						catch (XmlException)
						{
						}
					}
                }
            }
			return newDoc;
		}

		// Downloads the webpage in specified url and copies into a string. If failed an empty string is returned
		public static String DownloadWebPage(string sURL)
		{
			// Any exception from creating the request, connecting or reading is swallowed, and the
			// empty string is returned.
			String htmlStr = string.Empty;
			try
			{// Try to download the webpage
				using (HttpWebResponse webResponse = (HttpWebResponse)((HttpWebRequest)HttpWebRequest.Create(sURL)).GetResponse())
				{
					// Only a 200 OK response is read. Other statuses return the empty string.
					if (webResponse.StatusCode == HttpStatusCode.OK)
					{
						StreamReader strReader = new StreamReader(webResponse.GetResponseStream(), false);
						htmlStr = strReader.ReadToEnd();
						strReader.Close();
					}
				}

			}
			catch (Exception)
			{
				// Do nothing
			}
			return htmlStr;
		}

		// Convert polygon nodes string to PointF ArrayList for drawing on map
		// "<coordinates>"+ sNodes + "</coordinates>"
		private int ParseNodes( string sNodes, char cSeparator )
		{
			// A string without a single separator is treated as no polygon. A one-node list
			// therefore also returns 0 with aNodes cleared.
			if ( sNodes == null || sNodes == "" || sNodes.IndexOf(cSeparator) < 0 )
			{
				// Error - Not enough nodes
				aNodes.Clear();
				return 0;
			}

			// Expecting a string of("nnn.9nnnnnnnn, nn.9nnnnnnnnn,nn.9nnn")
			string[] aNodeText = sNodes.Split(cSeparator);

			// Count the number of defined points
			int nNodeCount = 0;
			// Counts the entries that hold a comma after their first character.
			for (int i = 0; i < aNodeText.Length; i++)
			{
				if (aNodeText[i].IndexOf(',') > 0)
					nNodeCount++;
			}

			// Convert node text to co-ords
			aNodes.Clear();
			for (int i = 0; i < aNodeText.Length; i++)
			{
				string[] aSADR = aNodeText[i].Trim().Split(',');
				// Entries with fewer than two comma-separated values, such as the empty one in
				// "1,2;;3,4", are skipped. A third value, such as altitude, is ignored.
				if (aSADR.GetUpperBound(0) < 1)
					continue;

				PointF pt = new Point(0, 0);
				try
				{
					// Parsed with the invariant culture, to match the '.' decimals that ExportKML
					// writes.
					pt.X = (float)Convert.ToDouble(aSADR[0], CultureInfo.InvariantCulture);
					pt.Y = (float)Convert.ToDouble(aSADR[1], CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					// A value that is not a number makes the polygon invalid
					aNodes.Clear();
					return 0;
				}
				aNodes.Add(pt);
			}

			return aNodes.Count;
		}

		// Calculate average of defined polygon points i.e. the "centre of mass"
		private int NodeCentre(ArrayList aPoints, out PointF pt)
		{
			// Returns 0 for success, 1 for no points and 2 when the mean lies outside the Britain
			// box. pt holds the mean in both 0 and 2.
			pt = new PointF(0,0);
			if (aPoints == null)
				return 1;
			int nCount = aPoints.Count;
			if (nCount < 1)
				return 1;

			pt = (PointF)aPoints[0];		// Always 1 node at least
			for (int i = 1; i < nCount; i++)
			{
				PointF ptTemp = (PointF)aPoints[i];
				pt.X += ptTemp.X;
				pt.Y += ptTemp.Y;
			}
			// A plain average of the vertices. For example, (0,52) and (2,54) give (1,53), which
			// passes the box test.
			pt.X = pt.X / nCount;   // float = float/int
			pt.Y = pt.Y / nCount;

			if (! PtInBritain(pt))
				return 2;

			return 0;
		}

		// Implied circle parameters from KML file
		// Must be over Britain to be valid
		private int NodeFitCircle(out PointF ptCCentre, out PointF ptCircum)
		{
			// Needs at least three nodes and returns 1 otherwise. It returns 2 if the fitted
			// centre is outside the Britain box, and 0 on success.
			ptCCentre = new PointF(0, 0);
			ptCircum = new PointF(0, 0);

			if (aNodes == null)
				return 1;
			int nCount = aNodes.Count;
			if (nCount < 3)
				return 1;

			// Translate points to grid NEs
			Point[] aGridPts = LongLatArrayToGrid(aNodes);

			// Use the first two points to guess the centre
			Point ptFirstA = aGridPts[0];

			// Find point furthest from first point
			Point ptFirstB = ptFirstA;
			// Finds the node farthest from node 0, taken as diametrically opposite. For a circle
			// written by CircleToPolygon, that is vertex 20 of 40, at 180 degrees from vertex 0.
			double dDist2 = 0;
			for (int i = 1; i < nCount; i++)
			{
				double xs = (ptFirstA.X - aGridPts[i].X);
				double ys = (ptFirstA.Y - aGridPts[i].Y);
				double dist = xs * xs + ys * ys;
				if (dist > dDist2)
				{
					ptFirstB = aGridPts[i];
					dDist2 = dist;
				}
			}

			// Centre on first two points
			double xc = (ptFirstA.X + ptFirstB.X) / 2.0;
			// The midpoint of the two is the centre. For example, grid points (0,0) and (200,0)
			// give (100,0).
			double yc = (ptFirstA.Y + ptFirstB.Y) / 2.0;

			double xLong = 0, yLat = 0;
			Mapping objMap = new Mapping();
			objMap.GeoRefConvert((int)Mapping.CoordRefSystem.BRITOSGB36, xc, yc, (int)Mapping.CoordRefSystem.LONLAT, ref xLong, ref yLat);
			ptCCentre.X = (float)xLong;
			ptCCentre.Y = (float)yLat;
			// Node 0 is used as the circumference point, since CircleToPolygon starts its vertex
			// list there.
			ptCircum = (PointF)aNodes[0];

			if (!PtInBritain(ptCCentre))
				return 2;

			return 0;
		}

		/// <summary>
		/// Converts each longitude/latitude point to BRITOSGB36 grid metres, truncated to whole
		/// metres.
		/// </summary>
		public static Point[] LongLatArrayToGrid(ArrayList aLongLat)
		{
			int nCount = aLongLat.Count;
			Point[] aGridRef = new Point[nCount];
			Mapping objMap = new Mapping();

			for (int i = 0; i < nCount; i++)
			{
				PointF pt = (PointF)aLongLat[i];

				double xeast = 0, ynorth = 0;
				objMap.GeoRefConvert((int)Mapping.CoordRefSystem.LONLAT, pt.X, pt.Y, (int)Mapping.CoordRefSystem.BRITOSGB36, ref xeast, ref ynorth);
				// Casting to int drops the fractional metres, so round trips through this method
				// can shift points by up to a metre.
				aGridRef[i].X = (int)xeast;
				aGridRef[i].Y = (int)ynorth;
			}
			return aGridRef;
		}

		// Save a kml file
		private void OnSave(object sender, EventArgs e)
		{
			// Save reuses the last filename unless none exists yet. Save As always asks, because
			// both menu items share this handler and it checks the sender.
			if (sFilename != "" && sender != mnuFileSaveAs)
			{
				// Overwrite the current file
				ExportKML(sFilename);
			}
			else
			{
				// Or ask for a new filename
				SaveFileDialog dlg = new SaveFileDialog();
				dlg.Filter = "kml file (*.kml)|*.kml|All files(*.*)|*.*";
				dlg.Title = "Polygon file";

				if (dlg.ShowDialog() == DialogResult.OK)
				{
					sFilename = dlg.FileName;
					// Only a newly named file that was written is added to the recent list here.
					if (ExportKML(sFilename))
						UpdateRecentFiles(sFilename);
				}
			}
		}

		// Save a KML file
		// Content is a Polygon
		public bool ExportKML(string sFilename)
		{
			// Export circle as a 40 sided polygon. A polygon is written as its nodes, however few. A
			// circle's nodes 0 and 1 are taken as the circle centre and a circumference point.
			bool bPolygon = bPolyOlay;

			// Output nodes as coordinate pairs
			XmlDocument xmlDoc = new XmlDocument();
			XmlNode nodeRoot, nodeDoc, nodePlaceMark, nodeStyle, nodePolyStyle, nodePolyColor, nodeLineStyle, nodeLineColor, nodePolygon, nodeOuter, nodeRing, nodeCoords;

			// Builds kml\Document\Name plus Placemark\Style and
			// Polygon\outerBoundaryIs\LinearRing\coordinates. This is the layout that
			// ReadKMLPolygon and LoadKMLPoly read back.
			XmlDeclaration nodedecXML = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null); 
			xmlDoc.AppendChild(nodedecXML);
			nodeRoot = xmlDoc.CreateElement("kml");
			XmlAttribute xmlAtt = xmlDoc.CreateAttribute("xmlns");
			xmlAtt.InnerText = "http://earth.google.com/kml/2.1";
			nodeRoot.Attributes.Append(xmlAtt);
			xmlDoc.AppendChild(nodeRoot);

			nodeDoc = xmlDoc.CreateElement("Document");
			nodeRoot.AppendChild(nodeDoc);
			XmlNode nodeName = xmlDoc.CreateElement("Name");
			// This Name text is what ReadKMLPolygon checks to rebuild a circle on load.
			nodeName.InnerText = bPolygon ? "AddressList polygon" : "AddressList circle";
			nodeDoc.AppendChild(nodeName);

			nodePlaceMark = xmlDoc.CreateElement("Placemark");

			nodeStyle = xmlDoc.CreateElement("Style");
			nodePolyStyle = xmlDoc.CreateElement("PolyStyle");
			nodePolyColor = xmlDoc.CreateElement("color");
			nodePolyColor.InnerText = "775b56a6";
			nodePolyStyle.AppendChild(nodePolyColor);
			nodeLineStyle = xmlDoc.CreateElement("LineStyle");
			nodeLineColor = xmlDoc.CreateElement("color");
			nodeLineColor.InnerText = "ff000000";
			nodeLineStyle.AppendChild(nodeLineColor);
			nodeStyle.AppendChild(nodePolyStyle);
			nodeStyle.AppendChild(nodeLineStyle);
			nodePlaceMark.AppendChild(nodeStyle);

			nodePolygon = xmlDoc.CreateElement("Polygon");
			nodeOuter = xmlDoc.CreateElement("outerBoundaryIs");
			nodeRing = xmlDoc.CreateElement("LinearRing");
			nodeCoords = xmlDoc.CreateElement("coordinates");
			// Holds the vertices to write: the polygon's nodes as they are, or the 41 points of
			// the circle's outline.
			PointF[] aNodes2;

			// Point list for polygons
			if ( bPolygon )
			{
				// The boxed PointF entries of aNodes are copied into a typed array.
				aNodes2 = new PointF[aNodes.Count];
				aNodes.CopyTo(aNodes2);
			}
			else
			{
				// Convert circle to a 40-sided polygon
				if (!CircleToPolygon((PointF)aNodes[0], (PointF)aNodes[1], out aNodes2 ))
				{
					MessageBox.Show("Circle is invalid", "Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
			}

			// Point list for Polygon
			string sNodes = "\r\n";
			// Writes one "x,y" pair per line, after a leading CRLF, with invariant-culture
			// numbers. LoadCoordinates reads this back by splitting on newlines.
			for (int i = 0; i < aNodes2.Length; i++)
			{
				double dx = aNodes2[i].X;
				double dy = aNodes2[i].Y;
				sNodes += (dx.ToString(CultureInfo.InvariantCulture) + "," + dy.ToString(CultureInfo.InvariantCulture));
				if (i < aNodes2.Length-1)
					sNodes += "\r\n";
			}

			// Setting InnerText escapes any markup characters, so the coordinates are stored as
			// plain text.
			nodeCoords.InnerText = sNodes;
			nodeRing.AppendChild(nodeCoords);
			nodeOuter.AppendChild(nodeRing);
			nodePolygon.AppendChild(nodeOuter);
			nodePlaceMark.AppendChild(nodePolygon);

			// Attach placemark
			nodeDoc.AppendChild(nodePlaceMark);
			// Attach to Document
			nodeRoot.AppendChild(nodeDoc);

			// bRes is true only if the file was written. OnSave adds the name to the recent list
			// only in that case.
			bool bRes = false;
			try
			{
				// Save to file
				xmlDoc.Save(sFilename);
				bRes = true;
			}
			catch (Exception e1)
			{
				MessageBox.Show(e1.Message, "Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
				bRes = false;
			}

			return bRes;
		}

		// Make an n-sided polygon to fit inside the circle. (longish!)
		private bool CircleToPolygon(PointF ptCCentre, PointF ptCircum, out PointF[] lstNodes)
		{
			// Returns false for a zero-radius circle. Otherwise it fills 41 points, where point 40
			// repeats point 0 to close the ring.
			lstNodes = null;

			// Nil circle?
			if (ptCCentre.X == ptCircum.X && ptCCentre.Y == ptCircum.Y)
				return false;

			// Map centre in grid coordinates
			Mapping objMap = new Mapping();
			double xC = 0, yC = 0;
			double xEdge = 0, yEdge = 0;
			objMap.GeoRefConvert((int)Mapping.CoordRefSystem.LONLAT, ptCCentre.X, ptCCentre.Y, (int)Mapping.CoordRefSystem.BRITOSGB36, ref xC, ref yC);
			objMap.GeoRefConvert((int)Mapping.CoordRefSystem.LONLAT, ptCircum.X, ptCircum.Y, (int)Mapping.CoordRefSystem.BRITOSGB36, ref xEdge, ref yEdge);

			// Find radius
			double dR = Math.Sqrt((xEdge - xC) * (xEdge - xC) + (yEdge - yC) * (yEdge - yC));

			// 40 side polygon (just to see how far this can be done)
			const int nSides = 40;
			// The vertices are computed in grid metres, so the circle is round in BRITOSGB36
			// space.
			lstNodes = new PointF[nSides + 1];
			lstNodes[0] = new PointF((float)xEdge, (float)yEdge);
			lstNodes[nSides] = lstNodes[0];
			// The start angle is that of the circumference point, so vertex 0 is the user's own
			// point.
			double dAngle = Math.Atan2(yEdge - yC, xEdge - xC);

			// Work out polygon vertices
			for (int i = 1; i < nSides; i++)
			{
				// Each step is 9 degrees (2π/40). Vertex 10, for example, sits 90 degrees round
				// from the circumference point.
				double dAng = dAngle + 2 * Math.PI * i / nSides;
				double xx = xC + dR * Math.Cos(dAng);
				double yy = yC + dR * Math.Sin(dAng);
				lstNodes[i] = new PointF((float)xx, (float)yy);
			}

			// Convert to long-lat for KML file
			for (int i = 0; i < nSides + 1; i++)
			{
				// Reuses xEdge and yEdge as output buffers for each conversion back to
				// longitude/latitude.
				objMap.GeoRefConvert((int)Mapping.CoordRefSystem.BRITOSGB36, lstNodes[i].X, lstNodes[i].Y, (int)Mapping.CoordRefSystem.LONLAT, ref xEdge, ref yEdge);
				lstNodes[i] = new PointF((float)xEdge, (float)yEdge);
			}
			return true;
		}

		// View selection
		private void OnViewNormal(object sender, EventArgs e)
		{
			// Only the chosen view item is checked, and SetMapType applies the view and redraws.
			mnuViewTypeNormal.Checked = true;
			mnuViewTypeSatellite.Checked = false;
			mnuViewTypeHybrid.Checked = false;
			SetMapType("NORMAL");
		}

		// View selection
		private void OnViewSatellite(object sender, EventArgs e)
		{
			mnuViewTypeNormal.Checked = false;
			mnuViewTypeSatellite.Checked = true;
			mnuViewTypeHybrid.Checked = false;
			SetMapType("SATELLITE");
		}

		// View selection
		private void OnViewHybrid(object sender, EventArgs e)
		{
			mnuViewTypeNormal.Checked = false;
			mnuViewTypeSatellite.Checked = false;
			mnuViewTypeHybrid.Checked = true;
			SetMapType("HYBRID");
		}

		// Normalise zoom level
		public void SetMapType( string sMapView )
		{
			// Any name other than SATELLITE or HYBRID means NORMAL.
			viewMap = MapViewType.NORMAL;
			if (sMapView == "SATELLITE")
				viewMap = MapViewType.SATELLITE;
			else if( sMapView == "HYBRID")
				viewMap = MapViewType.HYBRID;

			// Caps the zoom at 20 for the satellite and hybrid views and at 17 for the normal
			// view. Every path ends with a single DisplayHTML.
			if ( viewMap == MapViewType.SATELLITE || viewMap == MapViewType.HYBRID )
			{
				if ( nZoomLevel > 20 )
				{
					nZoomLevel = 20;
					DisplayHTML();
					return;
				}
			}

			if (viewMap == MapViewType.NORMAL )
			{
				if (nZoomLevel > 17)
				{
					nZoomLevel = 17;
					DisplayHTML();
					return;
				}
			}
			DisplayHTML();
		}

		// Reset - return to the default location
		private void OnReset(object sender, EventArgs e)
		{
			// Goes back to a fixed centre and zoom 15. The view type and the shape are kept.
			ptCentre.X = (float)0.131237;
			ptCentre.Y = (float)52.202545;
			nZoomLevel = 15;
			DisplayHTML();
		}

		// Help - About
		private void OnAbout( object sender, EventArgs e)
		{
			// The dialog is modal, and focus returns to the map form after it closes.
			frmAbout AboutDlg = new frmAbout();
			AboutDlg.ShowDialog();
			AboutDlg.Dispose();
			Focus();
		}

		// Help
		private void OnHelp(object sender, EventArgs e)
		{
			// The help window is opened first. The move is queued with BeginInvoke so it runs
			// after ShowHelp returns, placing an 800 by 600 window at the form's location.
			Help.ShowHelp(this, helpOutline.HelpNamespace);		// "Outline.chm"
			// Moves the <Help> window over the form
			BeginInvoke((MethodInvoker)delegate {
				HelpControl.MoveHelpWindow(new Rectangle(this.Location.X,this.Location.Y,800,600));
			});
		}
		

		// Show Polygon Editing Dialog
		private void OnEditPolygon(object sender, EventArgs e)
		{
			// The dialog receives this form, the shape type and the node list.
			DlgPolyEdit dlgEdit = new DlgPolyEdit(this);
			// Accumlate lines back to array
			dlgEdit.bPolyOlay = bPolyOlay;
			dlgEdit.aNodes = aNodes;
			// The map is redrawn only when the dialog is confirmed with OK.
			if (dlgEdit.ShowDialog() == DialogResult.OK)
			{
				DisplayHTML();
			}
			dlgEdit.Dispose();
			Focus();
		}

		/// <summary>
		/// The inverse of LongLatArrayToGrid: BRITOSGB36 grid points back to longitude/latitude.
		/// </summary>
		private PointF[] GridArrayToLongLat( Point[] aGridRef)
		{
			int nCount = aGridRef.Length;
			PointF[] aLongLat = new PointF[nCount];
			Mapping objMap = new Mapping();

			for (int i = 0; i < nCount; i++)
			{
				PointF pt = aGridRef[i];

				double xlong = 0, ylat = 0;
				objMap.GeoRefConvert((int)Mapping.CoordRefSystem.BRITOSGB36, pt.X, pt.Y, (int)Mapping.CoordRefSystem.LONLAT, ref xlong, ref ylat);
				aLongLat[i].X = (float)xlong;
				aLongLat[i].Y = (float)ylat;
			}
			return aLongLat;
		}

		/// <summary>
		/// Disposes the designer's component container, which holds the context menu, before the
		/// base form cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. Save and Save As share OnSave, and the toolbar buttons reuse the menu
		/// handlers. The form's Load, Activated and FormClosing events are wired to OnLoad,
		/// OnActivate and OnFormClosing.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
			this.webViewMap = new Microsoft.Web.WebView2.WinForms.WebView2();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.mnuFile = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuFileOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuFileSave = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuFileSaveAs = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuFileExit = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuEditSplitLine = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuEditRemoveNode = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuEditClearPolygon = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuEditEditPolygon = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuView = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuViewType = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuViewTypeNormal = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuViewTypeSatellite = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuViewTypeHybrid = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuViewZoomIn = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuViewZoomOut = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuNavigate = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuNavRecentre = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuNavRefresh = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuNavReset = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuTools = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuToolsPolygon = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuToolsCircle = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuHelp = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuHelpContents = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuHelpAbout = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.btnPolygon = new System.Windows.Forms.ToolStripButton();
			this.btnCircle = new System.Windows.Forms.ToolStripButton();
			this.btnRefresh = new System.Windows.Forms.ToolStripButton();
			this.btnZoomIn = new System.Windows.Forms.ToolStripButton();
			this.btnZoomOut = new System.Windows.Forms.ToolStripButton();
			this.statusMain = new System.Windows.Forms.StatusStrip();
			this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
			this.cntxtMnuPoly = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.mnuPolyBack = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuPolyClear = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuPolyCancel = new System.Windows.Forms.ToolStripMenuItem();
			this.helpOutline = new System.Windows.Forms.HelpProvider();
			((System.ComponentModel.ISupportInitialize)(this.webViewMap)).BeginInit();
			this.menuStrip1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.statusMain.SuspendLayout();
			this.cntxtMnuPoly.SuspendLayout();
			this.SuspendLayout();
			// 
			// webViewMap
			// 
			this.webViewMap.AllowExternalDrop = true;
			this.webViewMap.CreationProperties = null;
			this.webViewMap.DefaultBackgroundColor = System.Drawing.Color.White;
			this.webViewMap.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webViewMap.Location = new System.Drawing.Point(0, 24);
			this.webViewMap.Name = "webViewMap";
			this.webViewMap.Size = new System.Drawing.Size(800, 428);
			this.webViewMap.TabIndex = 0;
			this.webViewMap.ZoomFactor = 1D;
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuFile,
			this.mnuEdit,
			this.mnuView,
			this.mnuNavigate,
			this.mnuTools,
			this.mnuHelp});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(800, 24);
			this.menuStrip1.TabIndex = 1;
			this.menuStrip1.Text = "mnuMain";
			// 
			// mnuFile
			// 
			this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuFileOpen,
			this.mnuFileSave,
			this.mnuFileSaveAs,
			this.mnuFileExit});
			this.mnuFile.Name = "mnuFile";
			this.mnuFile.Size = new System.Drawing.Size(37, 20);
			this.mnuFile.Text = "&File";
			// 
			// mnuFileOpen
			// 
			this.mnuFileOpen.Name = "mnuFileOpen";
			this.mnuFileOpen.Size = new System.Drawing.Size(114, 22);
			this.mnuFileOpen.Text = "Open";
			this.mnuFileOpen.Click += new System.EventHandler(this.OnFileOpen);
			// 
			// mnuFileSave
			// 
			this.mnuFileSave.Name = "mnuFileSave";
			this.mnuFileSave.Size = new System.Drawing.Size(114, 22);
			this.mnuFileSave.Text = "Save";
			this.mnuFileSave.Click += new System.EventHandler(this.OnSave);
			// 
			// mnuFileSaveAs
			// 
			this.mnuFileSaveAs.Name = "mnuFileSaveAs";
			this.mnuFileSaveAs.Size = new System.Drawing.Size(114, 22);
			this.mnuFileSaveAs.Text = "Save As";
			this.mnuFileSaveAs.Click += new System.EventHandler(this.OnSave);
			// 
			// mnuFileExit
			// 
			this.mnuFileExit.Name = "mnuFileExit";
			this.mnuFileExit.Size = new System.Drawing.Size(114, 22);
			this.mnuFileExit.Text = "E&xit";
			this.mnuFileExit.Click += new System.EventHandler(this.mnuFileExit_Click);
			// 
			// mnuEdit
			// 
			this.mnuEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuEditSplitLine,
			this.mnuEditRemoveNode,
			this.mnuEditClearPolygon,
			this.mnuEditEditPolygon});
			this.mnuEdit.Name = "mnuEdit";
			this.mnuEdit.Size = new System.Drawing.Size(39, 20);
			this.mnuEdit.Text = "&Edit";
			// 
			// mnuEditSplitLine
			// 
			this.mnuEditSplitLine.Name = "mnuEditSplitLine";
			this.mnuEditSplitLine.Size = new System.Drawing.Size(152, 22);
			this.mnuEditSplitLine.Text = "Split Line";
			this.mnuEditSplitLine.Click += new System.EventHandler(this.OnSplitLine);
			// 
			// mnuEditRemoveNode
			// 
			this.mnuEditRemoveNode.Name = "mnuEditRemoveNode";
			this.mnuEditRemoveNode.Size = new System.Drawing.Size(152, 22);
			this.mnuEditRemoveNode.Text = "Remove vertex";
			this.mnuEditRemoveNode.Click += new System.EventHandler(this.OnRemoveNode);
			// 
			// mnuEditClearPolygon
			// 
			this.mnuEditClearPolygon.Name = "mnuEditClearPolygon";
			this.mnuEditClearPolygon.Size = new System.Drawing.Size(152, 22);
			this.mnuEditClearPolygon.Text = "Clear polygon";
			this.mnuEditClearPolygon.Click += new System.EventHandler(this.OnClearPolygon);
			// 
			// mnuEditEditPolygon
			// 
			this.mnuEditEditPolygon.Name = "mnuEditEditPolygon";
			this.mnuEditEditPolygon.Size = new System.Drawing.Size(152, 22);
			this.mnuEditEditPolygon.Text = "Edit polygon";
			this.mnuEditEditPolygon.Click += new System.EventHandler(this.OnEditPolygon);
			// 
			// mnuView
			// 
			this.mnuView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuViewType,
			this.mnuViewZoomIn,
			this.mnuViewZoomOut});
			this.mnuView.Name = "mnuView";
			this.mnuView.Size = new System.Drawing.Size(44, 20);
			this.mnuView.Text = "View";
			// 
			// mnuViewType
			// 
			this.mnuViewType.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuViewTypeNormal,
			this.mnuViewTypeSatellite,
			this.mnuViewTypeHybrid});
			this.mnuViewType.Name = "mnuViewType";
			this.mnuViewType.Size = new System.Drawing.Size(129, 22);
			this.mnuViewType.Text = "Type";
			// 
			// mnuViewTypeNormal
			// 
			this.mnuViewTypeNormal.Checked = true;
			this.mnuViewTypeNormal.CheckState = System.Windows.Forms.CheckState.Checked;
			this.mnuViewTypeNormal.Name = "mnuViewTypeNormal";
			this.mnuViewTypeNormal.Size = new System.Drawing.Size(115, 22);
			this.mnuViewTypeNormal.Text = "Normal";
			this.mnuViewTypeNormal.Click += new System.EventHandler(this.OnViewNormal);
			// 
			// mnuViewTypeSatellite
			// 
			this.mnuViewTypeSatellite.Name = "mnuViewTypeSatellite";
			this.mnuViewTypeSatellite.Size = new System.Drawing.Size(115, 22);
			this.mnuViewTypeSatellite.Text = "Satellite";
			this.mnuViewTypeSatellite.Click += new System.EventHandler(this.OnViewSatellite);
			// 
			// mnuViewTypeHybrid
			// 
			this.mnuViewTypeHybrid.Name = "mnuViewTypeHybrid";
			this.mnuViewTypeHybrid.Size = new System.Drawing.Size(115, 22);
			this.mnuViewTypeHybrid.Text = "Hybrid";
			this.mnuViewTypeHybrid.Click += new System.EventHandler(this.OnViewHybrid);
			// 
			// mnuViewZoomIn
			// 
			this.mnuViewZoomIn.Name = "mnuViewZoomIn";
			this.mnuViewZoomIn.Size = new System.Drawing.Size(129, 22);
			this.mnuViewZoomIn.Text = "Zoom In";
			this.mnuViewZoomIn.Click += new System.EventHandler(this.ZoomIn_Click);
			// 
			// mnuViewZoomOut
			// 
			this.mnuViewZoomOut.Name = "mnuViewZoomOut";
			this.mnuViewZoomOut.Size = new System.Drawing.Size(129, 22);
			this.mnuViewZoomOut.Text = "Zoom Out";
			this.mnuViewZoomOut.Click += new System.EventHandler(this.ZoomOut_Click);
			// 
			// mnuNavigate
			// 
			this.mnuNavigate.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuNavRecentre,
			this.mnuNavRefresh,
			this.mnuNavReset});
			this.mnuNavigate.Name = "mnuNavigate";
			this.mnuNavigate.Size = new System.Drawing.Size(66, 20);
			this.mnuNavigate.Text = "Navigate";
			// 
			// mnuNavRecentre
			// 
			this.mnuNavRecentre.Name = "mnuNavRecentre";
			this.mnuNavRecentre.Size = new System.Drawing.Size(120, 22);
			this.mnuNavRecentre.Text = "Recentre";
			this.mnuNavRecentre.Click += new System.EventHandler(this.OnGoTo_Click);
			// 
			// mnuNavRefresh
			// 
			this.mnuNavRefresh.Name = "mnuNavRefresh";
			this.mnuNavRefresh.Size = new System.Drawing.Size(120, 22);
			this.mnuNavRefresh.Text = "Refresh";
			this.mnuNavRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// mnuNavReset
			// 
			this.mnuNavReset.Name = "mnuNavReset";
			this.mnuNavReset.Size = new System.Drawing.Size(120, 22);
			this.mnuNavReset.Text = "Reset";
			this.mnuNavReset.Click += new System.EventHandler(this.OnReset);
			// 
			// mnuTools
			// 
			this.mnuTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuToolsPolygon,
			this.mnuToolsCircle});
			this.mnuTools.Name = "mnuTools";
			this.mnuTools.Size = new System.Drawing.Size(46, 20);
			this.mnuTools.Text = "Tools";
			// 
			// mnuToolsPolygon
			// 
			this.mnuToolsPolygon.Checked = true;
			this.mnuToolsPolygon.CheckState = System.Windows.Forms.CheckState.Checked;
			this.mnuToolsPolygon.Name = "mnuToolsPolygon";
			this.mnuToolsPolygon.Size = new System.Drawing.Size(118, 22);
			this.mnuToolsPolygon.Text = "Polygon";
			this.mnuToolsPolygon.Click += new System.EventHandler(this.OnToolsPolygon);
			// 
			// mnuToolsCircle
			// 
			this.mnuToolsCircle.Name = "mnuToolsCircle";
			this.mnuToolsCircle.Size = new System.Drawing.Size(118, 22);
			this.mnuToolsCircle.Text = "Circle";
			this.mnuToolsCircle.Click += new System.EventHandler(this.OnToolsCircle);
			// 
			// mnuHelp
			// 
			this.mnuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuHelpContents,
			this.mnuHelpAbout});
			this.mnuHelp.Name = "mnuHelp";
			this.mnuHelp.Size = new System.Drawing.Size(44, 20);
			this.mnuHelp.Text = "Help";
			// 
			// mnuHelpContents
			// 
			this.mnuHelpContents.Name = "mnuHelpContents";
			this.mnuHelpContents.Size = new System.Drawing.Size(122, 22);
			this.mnuHelpContents.Text = "Contents";
			this.mnuHelpContents.Click += new System.EventHandler(this.OnHelp);
			// 
			// mnuHelpAbout
			// 
			this.mnuHelpAbout.Name = "mnuHelpAbout";
			this.mnuHelpAbout.Size = new System.Drawing.Size(122, 22);
			this.mnuHelpAbout.Text = "About";
			this.mnuHelpAbout.Click += new System.EventHandler(this.OnAbout);
			// 
			// toolStrip1
			// 
			this.toolStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.btnPolygon,
			this.btnCircle,
			this.btnRefresh,
			this.btnZoomIn,
			this.btnZoomOut});
			this.toolStrip1.Location = new System.Drawing.Point(0, 24);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(800, 39);
			this.toolStrip1.TabIndex = 2;
			this.toolStrip1.Text = "toolStripMain";
			// 
			// btnPolygon
			// 
			this.btnPolygon.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnPolygon.Image = ((System.Drawing.Image)(resources.GetObject("btnPolygon.Image")));
			this.btnPolygon.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnPolygon.Name = "btnPolygon";
			this.btnPolygon.Size = new System.Drawing.Size(36, 36);
			this.btnPolygon.Text = "Polygon";
			this.btnPolygon.Click += new System.EventHandler(this.OnToolsPolygon);
			// 
			// btnCircle
			// 
			this.btnCircle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnCircle.Image = ((System.Drawing.Image)(resources.GetObject("btnCircle.Image")));
			this.btnCircle.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnCircle.Name = "btnCircle";
			this.btnCircle.Size = new System.Drawing.Size(36, 36);
			this.btnCircle.Text = "Circle";
			this.btnCircle.Click += new System.EventHandler(this.OnToolsCircle);
			// 
			// btnRefresh
			// 
			this.btnRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnRefresh.Image = global::Outline.Properties.Resources.btnRefresh;
			this.btnRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Size = new System.Drawing.Size(36, 36);
			this.btnRefresh.Text = "Refresh";
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// btnZoomIn
			// 
			this.btnZoomIn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnZoomIn.Image = global::Outline.Properties.Resources.btnZoomIn;
			this.btnZoomIn.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnZoomIn.Name = "btnZoomIn";
			this.btnZoomIn.Size = new System.Drawing.Size(36, 36);
			this.btnZoomIn.Text = "Zoom In";
			this.btnZoomIn.Click += new System.EventHandler(this.ZoomIn_Click);
			// 
			// btnZoomOut
			// 
			this.btnZoomOut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnZoomOut.Image = global::Outline.Properties.Resources.btnZoomOut;
			this.btnZoomOut.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnZoomOut.Name = "btnZoomOut";
			this.btnZoomOut.Size = new System.Drawing.Size(36, 36);
			this.btnZoomOut.Text = "Zoom Out";
			this.btnZoomOut.Click += new System.EventHandler(this.ZoomOut_Click);
			// 
			// statusMain
			// 
			this.statusMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.lblStatus});
			this.statusMain.Location = new System.Drawing.Point(0, 430);
			this.statusMain.Name = "statusMain";
			this.statusMain.Size = new System.Drawing.Size(800, 22);
			this.statusMain.TabIndex = 3;
			this.statusMain.Text = "statusStrip1";
			// 
			// lblStatus
			// 
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(39, 17);
			this.lblStatus.Text = "Ready";
			this.lblStatus.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			// 
			// cntxtMnuPoly
			// 
			this.cntxtMnuPoly.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mnuPolyBack,
			this.mnuPolyClear,
			this.mnuPolyCancel});
			this.cntxtMnuPoly.Name = "cntxtMnuPoly";
			this.cntxtMnuPoly.Size = new System.Drawing.Size(111, 70);
			this.cntxtMnuPoly.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cntxtMnuPoly_ItemClicked);
			// 
			// mnuPolyBack
			// 
			this.mnuPolyBack.Name = "mnuPolyBack";
			this.mnuPolyBack.Size = new System.Drawing.Size(110, 22);
			this.mnuPolyBack.Text = "Back";
			// 
			// mnuPolyClear
			// 
			this.mnuPolyClear.Name = "mnuPolyClear";
			this.mnuPolyClear.Size = new System.Drawing.Size(110, 22);
			this.mnuPolyClear.Text = "Clear";
			// 
			// mnuPolyCancel
			// 
			this.mnuPolyCancel.Name = "mnuPolyCancel";
			this.mnuPolyCancel.Size = new System.Drawing.Size(110, 22);
			this.mnuPolyCancel.Text = "Cancel";
			// 
			// frmMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(800, 452);
			this.Controls.Add(this.statusMain);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.webViewMap);
			this.Controls.Add(this.menuStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "frmMain";
			this.Text = "Outline";
			this.Activated += new System.EventHandler(this.OnActivate);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.Load += new System.EventHandler(this.OnLoad);
			((System.ComponentModel.ISupportInitialize)(this.webViewMap)).EndInit();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.statusMain.ResumeLayout(false);
			this.statusMain.PerformLayout();
			this.cntxtMnuPoly.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	} // End class frmMain
}   // End namespace Outline

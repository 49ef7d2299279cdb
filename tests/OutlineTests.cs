/*
 * xUnit tests that drive the Outline main window, frmMain, and its dialogs through menus, buttons
 * and the text messages its map page sends. They then check the node list frmMain.aNodes, the
 * status bar and the page text the window builds. Points are longitude then latitude, as in the
 * messages, while the page writes latitude first; LatLng and Marker rebuild that text from float
 * values in the invariant culture. Grid references go through Mapping, with code 1 for OSGB36 and
 * 5 for WGS84. The tests share static state, aNodes, nZoomLevel and the saved Settings, and most
 * dispose their window at the end.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AddressUKNET;
using Outline;
using Outline.Properties;
using Xunit;

namespace Tests
{
	public class OutlineTests
	{
		private static string LatLng(double x, double y)
		{
			// Each value is rounded to float before formatting, so the text matches points held as
			// PointF or as float settings.
			return "new google.maps.LatLng(" + ((float)y).ToString(CultureInfo.InvariantCulture) + "," + ((float)x).ToString(CultureInfo.InvariantCulture) + ")";
		}

		private static string Marker(double x, double y)
		{
			// This is only the start of a marker's text, so it matches whatever options follow the
			// icon.
			return "new google.maps.Marker({position: " + LatLng(x, y) + ", icon:icon_mark_image";
		}

		private static string Status(frmMain frm)
		{
			return ((ToolStripStatusLabel)UI.Field(frm, "lblStatus")).Text;
		}

		// The page's centre for an OSGB easting and northing
		private static string GridLatLng(int e, int n)
		{
			double x = 0, y = 0;
			new Mapping().GeoRefConvert(1, e, n, 5, ref x, ref y);
			return LatLng(x, y);
		}

		private static void Click(frmMain frm, double x, double y)
		{
			// The click's co-ordinates follow the semicolon as longitude,latitude, with a decimal
			// point.
			UI.Post(frm, "CLICKED_NOTIFY 1;" + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture));
		}

		// The main window with a polygon of three nodes drawn by map clicks
		private static frmMain StartWithTriangle()
		{
			frmMain frm = UI.StartMain();
			// Three clicks in polygon mode add three nodes in click order.
			Click(frm, 0.13, 52.2);
			Click(frm, 0.14, 52.21);
			Click(frm, 0.15, 52.2);
			return frm;
		}

		[Fact]
		public void StartShowsTheMapAtTheSavedCentreAndFollowsItsMoves()
		{
			float x = Settings.Default.xMapCentre, y = Settings.Default.yMapCentre;
			int nZoom = Settings.Default.nMapZoom;
			frmMain frm = UI.StartMain();
			// The centre and zoom are read from the settings before the window starts, so the page
			// must show the saved view.
			Assert.Contains("var ptCentre = " + LatLng(x, y) + ";", UI.Page(frm));
			Assert.Contains("var nZoom = " + nZoom + ";", UI.Page(frm));
			Assert.Equal("Click on points to define a polygon", Status(frm));

			// A recentre message carries the centre and zoom, then two more points. The test
			// activates the window and refreshes it before checking the page.
			UI.Post(frm, "RECENTRE_NOTIFY 1;-1.5,53.4,12;-1.6,53.3;-1.4,53.5");
			// The window regains focus, as when a dialog closes
			UI.Call(frm, "OnActivated", EventArgs.Empty);
			UI.Click(frm, "btnRefresh");
			Assert.Contains("var ptCentre = " + LatLng(-1.5, 53.4) + ";", UI.Page(frm));
			Assert.Contains("var nZoom = 12;", UI.Page(frm));
			frm.Dispose();
		}

		[Fact]
		public void ClicksDrawAPolygonThatDragAndBackChange()
		{
			// The page's numbers have a decimal point under a culture with a decimal comma too
			CultureInfo ciOld = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			frmMain frm = StartWithTriangle();
			Assert.Equal(3, frmMain.aNodes.Count);
			// A drag message names the node index and its new position. Node 1 is the middle
			// click.
			UI.Post(frm, "NODEDRAG_NOTIFY 1;1;0.145,52.215");
			Assert.Equal(new PointF(0.145f, 52.215f), frmMain.aNodes[1]);

			// A right click on the last node shows the polygon menu. Choosing Back drops the last
			// node added, leaving the first node and the dragged one.
			UI.Post(frm, "RIGHTCLICK_NOTIFY 1;0.15,52.2");
			ContextMenuStrip menu = (ContextMenuStrip)UI.Field(frm, "cntxtMnuPoly");
			Assert.True(menu.Visible);
			UI.Call(menu, "OnItemClicked", new ToolStripItemClickedEventArgs((ToolStripItem)UI.Field(frm, "mnuPolyBack")));
			Assert.Equal(2, frmMain.aNodes.Count);
			string sPage = UI.Page(frm);
			Assert.Contains(Marker(0.13, 52.2), sPage);
			Assert.Contains(Marker(0.145, 52.215), sPage);
			Assert.DoesNotContain(Marker(0.15, 52.2), sPage);
			Assert.Contains("var sOverlay = \"polygon\";", sPage);
			Assert.Contains("var userMode = \"polygon\";", sPage);
			// None of the page's own initialisation is left
			Assert.DoesNotContain("var page = 0;", sPage);
			Assert.DoesNotContain("var nodes = [];", sPage);
			frm.Dispose();
			Thread.CurrentThread.CurrentCulture = ciOld;
		}

		[Fact]
		public void CircleAsksBeforeClearingThenTakesACentreAndACircumference()
		{
			frmMain frm = UI.StartMain();
			Click(frm, 0.13, 52.2);
			string sAsk = "";
			UI.AnswerBox(DialogResult.Yes, s => sAsk = s);
			// Picking the circle tool while nodes exist asks first. Here the question is answered
			// Yes and its text is kept.
			UI.Click(frm, "mnuToolsCircle");
			Assert.Equal("Existing polygon must be cleared - OK?", sAsk);
			Assert.Empty(frmMain.aNodes);
			Assert.Equal("Click on circle centre", Status(frm));

			// The first click sets the centre and the second a point on the circumference. Both
			// are kept as the two nodes, and the marker is placed on the circumference.
			Click(frm, 0.13, 52.2);
			Assert.Equal("Click on circle circumference", Status(frm));
			Click(frm, 0.14, 52.2);
			Assert.Equal(new object[] { new PointF(0.13f, 52.2f), new PointF(0.14f, 52.2f) }, frmMain.aNodes.ToArray());
			Assert.Contains("var sOverlay = \"circle\";", UI.Page(frm));
			Assert.Contains(Marker(0.14, 52.2), UI.Page(frm));
			frm.Dispose();
		}

		[Fact]
		public void EditMenuSplitsALineRemovesAVertexAndClears()
		{
			frmMain frm = UI.StartMain();
			UI.Post(frm, "LOADED_NOTIFY 1;0.10,52.18;0.16,52.22");
			// Four clicks make a square from 0.12 to 0.14 east and 52.19 to 52.21 north.
			Click(frm, 0.12, 52.19);
			Click(frm, 0.14, 52.19);
			Click(frm, 0.14, 52.21);
			Click(frm, 0.12, 52.21);

			UI.Click(frm, "mnuEditSplitLine");
			Assert.Equal("Click on polygon line to split it", Status(frm));
			Assert.Contains("var userMode = \"split\";", UI.Page(frm));
			// A click halfway along the first side, between nodes 0 and 1, inserts a node at index
			// 1 and moves the old node 1 to index 2. The mode then returns to polygon.
			Click(frm, 0.13, 52.19);
			Assert.Equal(5, frmMain.aNodes.Count);
			PointF pt = (PointF)frmMain.aNodes[1];
			Assert.InRange(pt.X, 0.1299, 0.1301);
			Assert.InRange(pt.Y, 52.1899, 52.1901);
			Assert.Equal(new PointF(0.14f, 52.19f), frmMain.aNodes[2]);
			Assert.Equal(frmMain.UserAction.POLYGON, frmMain.userAction);

			UI.Click(frm, "mnuEditRemoveNode");
			Assert.Contains("var userMode = \"merge\";", UI.Page(frm));
			// In merge mode the page reports a node to delete by its index. Deleting the inserted
			// node 1 brings 0.14,52.19 back to index 1.
			UI.Post(frm, "NODEDELETE_NOTIFY 1;1");
			Assert.Equal(4, frmMain.aNodes.Count);
			Assert.Equal(new PointF(0.14f, 52.19f), frmMain.aNodes[1]);

			UI.Click(frm, "mnuEditClearPolygon");
			Assert.Empty(frmMain.aNodes);
			frm.Dispose();
		}

		[Fact]
		public void EditDialogShowsGridReferencesAndWritesBackCheckedEdits()
		{
			frmMain frm = StartWithTriangle();
			Mapping objMap = new Mapping();
			double e = 0, n = 0;
			// This is the first node's grid reference, to compare with the dialog's first row once
			// rounded to whole metres.
			objMap.GeoRefConvert(5, 0.13f, 52.2f, 1, ref e, ref n);
			int nEasting = 0, nNorthing = 0, nKept = 0;
			string sRefused = "";
			UI.Answer(f =>
			{
				// In the edit dialog, column 1 is the easting and column 2 the northing, one row
				// per node.
				DataGridView grd = (DataGridView)UI.Field(f, "grdNodes");
				nEasting = (int)grd[1, 0].Value;
				nNorthing = (int)grd[2, 0].Value;
				// Moves node 0 100 m north. Then it tries an easting of 1500000 on node 1, which
				// the grid refuses with a message while keeping the old value.
				Edit(grd, 2, 0, (nNorthing + 100).ToString());
				UI.AnswerBox(DialogResult.OK, s => sRefused = s);
				Edit(grd, 1, 1, "1500000");
				nKept = (int)grd[1, 1].Value;
				((Button)UI.Field(f, "btnOK")).PerformClick();
			});
			UI.Click(frm, "mnuEditEditPolygon");
			// The grid shows each value rounded half up to whole metres, as (int)(e + 0.5).
			Assert.Equal((int)(e + 0.5), nEasting);
			Assert.Equal((int)(n + 0.5), nNorthing);
			Assert.Equal("Value must be a grid co-ordinate", sRefused);
			Assert.NotEqual(1500000, nKept);
			PointF pt = (PointF)frmMain.aNodes[0];
			objMap.GeoRefConvert(5, pt.X, pt.Y, 1, ref e, ref n);
			// After OK, converting node 0 back gives a northing 100 higher, within a metre to
			// allow for rounding.
			Assert.InRange(n, nNorthing + 99, nNorthing + 101);
			Assert.Contains(Marker(pt.X, pt.Y), UI.Page(frm));

			// A circle shows as centre and radius
			frmMain.aNodes[0] = (PointF)frmMain.aNodes[1];
			frmMain.aNodes.RemoveAt(2);
			frm.bPolyOlay = false;
			PointF ptCentre = (PointF)frmMain.aNodes[0], ptCircum = (PointF)frmMain.aNodes[1];
			double ce = 0, cn = 0;
			objMap.GeoRefConvert(5, ptCentre.X, ptCentre.Y, 1, ref ce, ref cn);
			objMap.GeoRefConvert(5, ptCircum.X, ptCircum.Y, 1, ref e, ref n);
			string[] aShown = null;
			UI.Answer(f =>
			{
				aShown = new[] { f.Text, ((TextBox)UI.Field(f, "edtCentreX")).Text, ((TextBox)UI.Field(f, "edtCentreY")).Text, ((TextBox)UI.Field(f, "edtRadius")).Text };
				((Button)UI.Field(f, "btnOK")).PerformClick();
			});
			UI.Click(frm, "mnuEditEditPolygon");
			Assert.Equal("Circle Editing", aShown[0]);
			Assert.Equal(((int)(ce + 0.5)).ToString(), aShown[1]);
			Assert.Equal(((int)(cn + 0.5)).ToString(), aShown[2]);
			// The radius is the straight-line distance in grid metres from centre to
			// circumference. The whole number shown may be up to 2 below or 1 above it.
			double dRadius = Math.Sqrt((e - ce) * (e - ce) + (n - cn) * (n - cn));
			Assert.InRange(int.Parse(aShown[3]), dRadius - 2, dRadius + 1);
			frm.Dispose();
		}

		private static void Edit(DataGridView grd, int iCol, int iRow, string sValue)
		{
			// CurrentCell is set first, so that BeginEdit opens an editor on that cell. EndEdit
			// then commits the text through the grid's validation.
			grd.CurrentCell = grd[iCol, iRow];
			grd.BeginEdit(true);
			grd.EditingControl.Text = sValue;
			grd.EndEdit();
		}

		[Fact]
		public void SavesAPolygonAndACircleAndOpensThemBack()
		{
			frmMain frm = StartWithTriangle();
			object[] aDrawn = frmMain.aNodes.ToArray();
			// Save writes to sFilename without asking for a name.
			frm.sFilename = Path.Combine(AddressTests.TempFolder(), "polygon.kml");
			UI.Click(frm, "mnuFileSave");
			// Nodes are written one to a line as longitude,latitude. Each float is widened to
			// double, which gives the long digits: 0.13f becomes 0.129999995231628.
			Assert.Contains("<coordinates>\r\n0.129999995231628,52.2000007629395\r\n", File.ReadAllText(frm.sFilename));
			frmMain.aNodes.Clear();
			// Opening the file restores the same nodes and puts the file first in the recent-files
			// setting.
			Assert.True(frm.OpenKMLFile(frm.sFilename));
			Assert.Equal(aDrawn, frmMain.aNodes.ToArray());
			Assert.StartsWith(frm.sFilename + ",", Settings.Default.sRecentFiles + ",");

			// Save As asks for a new name
			string sTitle = "";
			// The Save As dialog is cancelled once its title has been read.
			UI.Answer(f =>
			{
				sTitle = f.Text;
				f.DialogResult = DialogResult.Cancel;
			});
			UI.Click(frm, "mnuFileSaveAs");
			Assert.Equal("Polygon file", sTitle);

			// A file that can't be written is reported
			string sWarning = "";
			// The folder doesn't exist, so writing fails and the warning names the path.
			frm.sFilename = Path.Combine(AddressTests.TempFolder(), "missing", "polygon.kml");
			UI.AnswerBox(DialogResult.OK, s => sWarning = s);
			UI.Click(frm, "mnuFileSave");
			Assert.Contains("missing", sWarning);

			// A polygon of two nodes is still a polygon
			frmMain.aNodes.RemoveAt(2);
			string sTwo = Path.Combine(AddressTests.TempFolder(), "two.kml");
			Assert.True(frm.ExportKML(sTwo));
			Assert.Contains("AddressList polygon", File.ReadAllText(sTwo));
			// The ring holds just the two nodes; the first point isn't repeated at the end.
			Assert.Equal(2, RingOf(sTwo).Length);

			// A circle is saved as a closed 41-point ring, and opens as a circle again
			frm.bPolyOlay = false;
			string sCircle = Path.Combine(AddressTests.TempFolder(), "circle.kml");
			// The circle's 41 lines are its outline points, with the first repeated last. Opening
			// the file reads that ring back as a circle and recovers its centre to within 0.0001
			// degrees.
			Assert.True(frm.ExportKML(sCircle));
			string[] aRing = RingOf(sCircle);
			Assert.Equal(41, aRing.Length);
			Assert.Equal(aRing[0], aRing[40]);
			Assert.True(frm.OpenKMLFile(sCircle));
			Assert.False(frm.bPolyOlay);
			Assert.Equal(2, frmMain.aNodes.Count);
			Assert.InRange(((PointF)frmMain.aNodes[0]).X, 0.1299, 0.1301);
			Assert.InRange(((PointF)frmMain.aNodes[0]).Y, 52.1999, 52.2001);

			// A circle whose circumference is still at its centre is refused
			frmMain.aNodes[1] = frmMain.aNodes[0];
			UI.AnswerBox(DialogResult.OK, s => sWarning = s);
			Assert.False(frm.ExportKML(sCircle));
			Assert.Equal("Circle is invalid", sWarning);
			frm.Dispose();
		}

		private static string[] RingOf(string sFile)
		{
			string sKml = File.ReadAllText(sFile);
			// 13 is the length of the <coordinates> tag. The text between the two tags is split on
			// CRLF.
			int iStart = sKml.IndexOf("<coordinates>") + 13;
			return sKml.Substring(iStart, sKml.IndexOf("</coordinates>") - iStart).Trim().Split(new[] { "\r\n" }, StringSplitOptions.None);
		}

		private static string Kml(string sBody)
		{
			string sFile = Path.Combine(AddressTests.TempFolder(), "test.kml");
			File.WriteAllText(sFile, "<?xml version=\"1.0\"?><kml xmlns=\"http://earth.google.com/kml/2.1\">" + sBody + "</kml>");
			return sFile;
		}

		/// <summary>
		/// A triangle whose ring is written as longitude,latitude,altitude triples separated by
		/// spaces.
		/// </summary>
		private const string POLYGON = "<Polygon><outerBoundaryIs><LinearRing><coordinates>0.1,52.1,0 0.2,52.2,0 0.3,52.1,0</coordinates></LinearRing></outerBoundaryIs></Polygon>";

		[Fact]
		public void OpensOtherKindsOfKmlAndRefusesBadFiles()
		{
			frmMain frm = UI.StartMain();
			// A line string opens as a four-node polygon.
			Assert.True(frm.OpenKMLFile(Kml("<Document><Placemark><LineString><coordinates>0.1,52.1 0.2,52.2 0.3,52.1 0.4,52.2</coordinates></LineString></Placemark></Document>")));
			Assert.Equal(4, frmMain.aNodes.Count);
			Assert.True(frm.bPolyOlay);

			string sWarning = "";
			UI.AnswerBox(DialogResult.OK, s => sWarning = s);
			// Two polygons in one file give a warning, and the first polygon opens; its first
			// point is 0.1,52.1.
			Assert.True(frm.OpenKMLFile(Kml("<Document><Placemark><MultiGeometry>" + POLYGON + POLYGON.Replace("0.1,", "0.5,") + "</MultiGeometry></Placemark></Document>")));
			Assert.StartsWith("Multi-element file.", sWarning);
			Assert.Equal(new PointF(0.1f, 52.1f), frmMain.aNodes[0]);

			// A NetworkLink to a KML file served here
			HttpListener listener = new HttpListener();
			string sUrl = "http://127.0.0.1:" + What3WordsTests.FreePort() + "/";
			listener.Prefixes.Add(sUrl);
			listener.Start();
			// The server thread answers one request with the polygon's second point moved to 0.25,
			// so finding that point shows the link was followed.
			Thread server = new Thread(() =>
			{
				HttpListenerContext ctx = listener.GetContext();
				byte[] body = Encoding.UTF8.GetBytes("<kml><Document><Placemark>" + POLYGON.Replace("0.2,", "0.25,") + "</Placemark></Document></kml>");
				ctx.Response.OutputStream.Write(body, 0, body.Length);
				ctx.Response.Close();
			});
			server.Start();
			Assert.True(frm.OpenKMLFile(Kml("<Document><NetworkLink><Link><href>" + sUrl + "outline.kml</href></Link></NetworkLink></Document>")));
			// Join waits until that one request has been answered, and only then is the listener
			// stopped.
			server.Join();
			listener.Stop();
			Assert.Equal(new PointF(0.25f, 52.2f), frmMain.aNodes[1]);

			// Each bad file gives false and its own warning: no Document, a Point instead of a
			// polygon, and latitudes moved to 42 degrees.
			foreach (string[] aBad in new[] {
				new[] { "<Placemark>" + POLYGON + "</Placemark>", "File has no Document" },
				new[] { "<Document><Placemark><Point><coordinates>0.1,52.1</coordinates></Point></Placemark></Document>", "Polygon not defined" },
				new[] { "<Document><Placemark>" + POLYGON.Replace(",52.", ",42.") + "</Placemark></Document>", "Polygon is not over UK" } })
			{
				UI.AnswerBox(DialogResult.OK, s => sWarning = s);
				Assert.False(frm.OpenKMLFile(Kml(aBad[0])));
				Assert.Equal(aBad[1], sWarning);
			}
			string sNotKml = Path.Combine(AddressTests.TempFolder(), "not.kml");
			// A file whose root element isn't kml.
			File.WriteAllText(sNotKml, "<gpx><trk/></gpx>");
			UI.AnswerBox(DialogResult.OK, s => sWarning = s);
			Assert.False(frm.OpenKMLFile(sNotKml));
			Assert.Equal("Not a KML file", sWarning);
			frm.Dispose();
		}

		[Fact]
		public void MapTypesCapTheZoomAndNavigateZoomsAndResets()
		{
			frmMain frm = UI.StartMain();
			// From zoom 22, the satellite and hybrid views cap the zoom at 20. Switching back to
			// normal then gives 17.
			frmMain.nZoomLevel = 22;
			UI.Click(frm, "mnuViewTypeSatellite");
			Assert.Contains("var sView = \"G_SATELLITE_MAP\";", UI.Page(frm));
			Assert.Contains("var nZoom = 20;", UI.Page(frm));
			frmMain.nZoomLevel = 22;
			UI.Click(frm, "mnuViewTypeHybrid");
			Assert.Contains("var sView = \"G_HYBRID_MAP\";", UI.Page(frm));
			Assert.Contains("var nZoom = 20;", UI.Page(frm));
			UI.Click(frm, "mnuViewTypeNormal");
			Assert.Contains("var sView = \"G_NORMAL_MAP\";", UI.Page(frm));
			Assert.Contains("var nZoom = 17;", UI.Page(frm));

			// Zoom in and zoom out each change the zoom by one.
			UI.Click(frm, "btnZoomIn");
			Assert.Contains("var nZoom = 18;", UI.Page(frm));
			UI.Click(frm, "mnuViewZoomOut");
			Assert.Contains("var nZoom = 17;", UI.Page(frm));
			UI.Click(frm, "mnuNavReset");
			Assert.Contains("var ptCentre = " + LatLng(0.131237, 52.202545) + ";", UI.Page(frm));
			Assert.Contains("var nZoom = 15;", UI.Page(frm));
			frm.Dispose();
		}

		[Fact]
		public void RecentreGoesToAPostcodeATileAndAGridReferenceAndEmptyTextCancels()
		{
			frmMain frm = UI.StartMain();
			// The texts are a postcode in lower case, a four-figure grid reference of a 1 km
			// square, an easting,northing pair and a longitude,latitude pair. Each must centre the
			// page on its place and mark that centre.
			foreach (string[] aPlace in new[] {
				new[] { "cb1 3aa", GridLatLng(546170, 257620) },
				new[] { "TL4657", GridLatLng(546000, 257000) },
				new[] { "546500, 257700", GridLatLng(546500, 257700) },
				new[] { "0.131, 52.2", LatLng(0.131, 52.2) } })
			{
				GoTo(frm, aPlace[0]);
				Assert.Contains("var ptCentre = " + aPlace[1] + ";", UI.Page(frm));
				Assert.Contains("var bMarkCentre = true;", UI.Page(frm));
			}
			string sPage = UI.Page(frm);
			// Empty text cancels. The page text is then the very same string object, so nothing
			// was rebuilt.
			Assert.Equal(DialogResult.Cancel, GoTo(frm, ""));
			Assert.Same(sPage, UI.Page(frm));
			frm.Dispose();
		}

		private static DialogResult GoTo(frmMain frm, string sText)
		{
			DialogResult dr = DialogResult.None;
			UI.Answer(f =>
			{
				((TextBox)UI.Field(f, "txtPlace")).Text = sText;
				// FormClosed records how the dialog ended, because the result is only read after
				// the menu click returns.
				f.FormClosed += (s, e) => dr = f.DialogResult;
				// Text that nothing recognises waits for the geocoder, which can't be reached here
				System.Windows.Forms.Timer noResponse = UI.AnswerBox(DialogResult.OK);
				((Button)UI.Field(f, "btnOK")).PerformClick();
				noResponse.Dispose();
				// If the dialog is still open, as when nothing recognised the text, it is closed
				// so that the menu click can return.
				if (f.Visible)
					f.Close();
			});
			UI.Click(frm, "mnuNavRecentre");
			return dr;
		}

		[Fact]
		public void HelpShowsOutlineChmAndAboutShowsTheBox()
		{
			string sFolder = AddressTests.TempFolder();
			string sViewer = Path.Combine(sFolder, "viewer"), sShown = Path.Combine(sFolder, "shown");
			// A shell script that writes its arguments to the shown file is made executable and
			// set as MONO_HELP_VIEWER. It records which file the help command opens.
			File.WriteAllText(sViewer, "#!/bin/sh\necho \"$@\" > " + sShown + "\n");
			System.Diagnostics.Process.Start("chmod", "+x " + sViewer).WaitForExit();
			Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", sViewer);
			frmMain frm = UI.StartMain();
			UI.Click(frm, "mnuHelpContents");
			// The viewer runs as a separate process, so events are pumped up to 100 times until
			// its output appears.
			for (int i = 0; i < 100 && !File.Exists(sShown); i++)
				UI.Pump();
			string sHelp = ((HelpProvider)UI.Field(frm, "helpOutline")).HelpNamespace;
			Assert.EndsWith("Outline.chm", sHelp);
			// The viewer must have been given the help namespace's path, with forward slashes.
			Assert.Equal(sHelp.Replace('\\', '/'), File.ReadAllText(sShown).Trim());
			// Outline.chm must sit beside the frmMain assembly.
			Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(typeof(frmMain).Assembly.Location), "Outline.chm")));

			string sCaption = "";
			UI.Answer(f =>
			{
				sCaption = f.Text;
				f.Close();
			});
			UI.Click(frm, "mnuHelpAbout");
			Assert.Equal("About Outline", sCaption);
			frm.Dispose();
		}

		[Fact]
		public void ExitSavesTheViewAndTheNextStartRestoresIt()
		{
			frmMain frm = UI.StartMain();
			// Moves the view to -2.5,54.1 at zoom 11, chooses satellite and adds a recent file.
			// Exit saves all of these, and Reload reads the settings back.
			UI.Post(frm, "RECENTRE_NOTIFY 1;-2.5,54.1,11;-2.6,54;-2.4,54.2");
			UI.Click(frm, "mnuViewTypeSatellite");
			frm.UpdateRecentFiles("outline-test.kml");
			UI.Click(frm, "mnuFileExit");
			Settings.Default.Reload();
			Assert.Equal(new object[] { -2.5f, 54.1f, 11, "SATELLITE" },
				new object[] { Settings.Default.xMapCentre, Settings.Default.yMapCentre, Settings.Default.nMapZoom, Settings.Default.sMapView });
			Assert.StartsWith("outline-test.kml", Settings.Default.sRecentFiles);

			// A new window starts at the saved centre and zoom.
			frm = UI.StartMain();
			Assert.Contains("var ptCentre = " + LatLng(-2.5, 54.1) + ";", UI.Page(frm));
			Assert.Contains("var nZoom = 11;", UI.Page(frm));
			frm.Dispose();
		}

		[Fact]
		public void GridReferencesRecentFilesAndDistancesFollowTheirRules()
		{
			frmMain frm = UI.StartMain();
			PointF pt = new PointF();
			// Each reference is grid letters followed by 2, 4, 6, 8 or 10 digits, half for the
			// easting and half for the northing, scaled to metres within the 100 km square. So
			// TL46 gives 540000,260000 and TL465577 gives 546500,257700.
			foreach (string[] aRef in new[] { new[] { "TL46", "540000", "260000" }, new[] { "TL4657", "546000", "257000" }, new[] { "TL465577", "546500", "257700" },
				new[] { "tl46505770", "546500", "257700" }, new[] { "TL4650057700", "546500", "257700" }, new[] { "SV0101", "1000", "1000" } })
			{
				Assert.True(frm.OSGridRef(aRef[0], ref pt));
				Assert.Equal(GridLatLng(int.Parse(aRef[1]), int.Parse(aRef[2])), LatLng(pt.X, pt.Y));
			}
			// Refused: the unknown letters XX, an odd number of digits, and no digits at all.
			Assert.False(frm.OSGridRef("XX1234", ref pt));
			Assert.False(frm.OSGridRef("TL465", ref pt));
			Assert.False(frm.OSGridRef("TL46577", ref pt));
			Assert.False(frm.OSGridRef("TL", ref pt));

			double dist, factor;
			// Point 5,3 lies 3 from the segment from 0,0 to 10,0, at factor 0.5 along it. Point
			// 15,3 lies beyond the segment's end, so the call gives false.
			Assert.True(frm.PtToLineDistance(new PointF(5, 3), new PointF(0, 0), new PointF(10, 0), out dist, out factor));
			Assert.Equal(new[] { 3.0, 0.5 }, new[] { dist, factor });
			Assert.False(frm.PtToLineDistance(new PointF(15, 3), new PointF(0, 0), new PointF(10, 0), out dist, out factor));

			// A file already in the list moves to the front, and the list is cut to four entries,
			// so e drops out. An empty name leaves the list unchanged.
			Settings.Default.sRecentFiles = "a,b,c,d,e";
			frm.UpdateRecentFiles("c");
			Assert.Equal("c,a,b,d", Settings.Default.sRecentFiles);
			frm.UpdateRecentFiles("");
			Assert.Equal("c,a,b,d", Settings.Default.sRecentFiles);

			System.Collections.ArrayList aPoints = new System.Collections.ArrayList { new PointF(2.2f, 48.8f), new PointF(2.4f, 48.9f) };
			// The second argument is the out slot that the call fills.
			object[] args = { aPoints, null };
			Assert.Equal(2, UI.Call(frm, "NodeCentre", args));

			dlgGoTo dlg = new dlgGoTo(frm);
			// IsLongLat returns 0 for longitude,latitude pairs it accepts, including -8,54. It
			// returns 1 for pairs at 20 east or 40 north, and 2 for text that isn't two numbers.
			foreach (object[] aText in new[] { new object[] { "0.131, 52.2", 0 }, new object[] { "-8, 54", 0 }, new object[] { "20, 52.2", 1 }, new object[] { "0.1, 40", 1 }, new object[] { "a, b", 2 }, new object[] { "1,2,3", 2 } })
				Assert.Equal(aText[1], UI.Call(dlg, "IsLongLat", aText[0], pt));
			dlg.Dispose();
			frm.Dispose();
		}
	}
}

/*
 * Dialog that reads a typed location and recentres the parent map on it. OnOK_Click tries, in
 * order, a longitude/latitude pair inside Britain or Ireland, an easting/northing pair, an OS grid
 * tile and a postcode, all yielding longitude in X and latitude in Y; the first that succeeds goes
 * to the parent's SetCentre. Other text is handed to the parent's geocoder through sGeocode and
 * statGeocode, and the dialog polls until the parent changes that status or five seconds pass.
 * Empty input cancels.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using AddressUKNET;

namespace Outline
{
	public class dlgGoTo : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox txtPlace;
		private System.Windows.Forms.Label lblLine1;
		private System.Windows.Forms.Label lblLine2;
		private System.Windows.Forms.Label lblLine3;
		private System.Windows.Forms.Label lblLine4;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private btnCustom btnOK;
		private btnCustom btnCancel;
		public PointF ptPlace; // map point for this reference or postcode
		/// <summary>
		/// Raw text of txtPlace, set when OK is pressed and read by PostcodeRef.
		/// </summary>
		public string strPlace; // checked postcode, place name or map reference

		/// <summary>
		/// Supplies objAdr, the Britain/Ireland bounds checks, grid tile parsing and the geocoding
		/// state this dialog drives.
		/// </summary>
		public frmMain frmParent;

		public dlgGoTo(frmMain frm)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			frmParent = frm;

			//
			// Custom initialization
			//
			btnOK.SetImages(Outline.Properties.Resources.btnOK, Outline.Properties.Resources.btnOK);
			btnCancel.SetImages(Outline.Properties.Resources.btnCancel, Outline.Properties.Resources.btnCancel);

			strPlace = "";      
			txtPlace.Focus();
		}
		private bool IsGridReference(string sText, ref PointF ptOSGrid)
		{
			// See if it is in the format "number, number".
			// If so, assume it's a reference based on BNG units and convert it to a map point
			if(sText.IndexOf(",") < 0)
				return false;
			string[] saParts = sText.Split(',');
			// A comma is already known to be present, so passing this test leaves exactly two
			// parts.
			if(saParts.GetUpperBound(0) > 1)
			{
				// More than two parts
				return false;
			}
			string sFirst = saParts[0].Trim();
			string sSecond = saParts[1].Trim();
			try
			{
				// Fractions are truncated, so "546500.7" becomes easting 546500; non-numeric text
				// throws and is caught below as a failed match.
				int E = (int)Convert.ToDouble(sFirst);
				int N = (int)Convert.ToDouble(sSecond);
				double X = 0.0;
				double Y = 0.0;
				// Converts from OSGB36 to the same longitude/latitude form that IsLongLat
				// produces, so the caller handles every format alike.
				frmParent.objAdr.GeoRefConvert((int)Mapping.CoordRefSystem.BRITOSGB36, E, N, (int)Mapping.CoordRefSystem.LONLAT, ref X, ref Y);
				ptOSGrid = new PointF((float)X, (float)Y);
			}
			catch
			{
				return false;
			}
			return true;
		}
		private bool IsOSGridTile(string sText, ref PointF ptMapRef)
		{
			// Check whether it looks like an OS grid tile reference e.g the TL in TL4957.
			return frmParent.OSGridRef(sText, ref ptMapRef);
		}
		/// <summary>
		/// Returns 0 for a pair inside Britain or Ireland, 1 for a numeric pair the bounds checks
		/// reject, and 2 when the text is not two numbers; the caller accepts only 0.
		/// </summary>
		private int IsLongLat(string sText, ref PointF ptLngLat)
		{
			// Check if the string represents a pair of long/lat values.
			if(sText.IndexOf(",") < 0)
				return 2;
			string[] saParts = sText.Split(',');
			if(saParts.Length != 2)
				return 2;
			string sFirst = saParts[0].Trim();
			string sSecond = saParts[1].Trim();
			try
			{
				double dLongitude = Convert.ToDouble(sFirst);
				double dLatitude = Convert.ToDouble(sSecond);
				ptLngLat = new PointF((float)dLongitude, (float)dLatitude);
			}
			catch
			{
				return 2;
			}
			// A pair such as "546500, 257700" parses here but, if both bounds checks reject it,
			// returns 1 and falls through to IsGridReference.
			if(frmParent.PtInBritain(ptLngLat) || frmParent.PtInIreland(ptLngLat))
				return 0;
			return 1;  // String was parsed as valid lat/long but values are outside bounds of Britain or Ireland.
		}

		private void OnOK_Click(object sender, System.EventArgs e)
		{
			// See what was entered.
			PointF ptMapRef = new PointF();

			strPlace = txtPlace.Text;
			if(strPlace == "")
			{
				DialogResult = DialogResult.Cancel;
				Close();
				return;
			}
			// Try long/lat or map reference formats.
			if(IsLongLat(strPlace, ref ptMapRef) == 0 || IsGridReference(strPlace, ref ptMapRef) || IsOSGridTile(strPlace, ref ptMapRef) || PostcodeRef(ref ptMapRef) == 3)
			{
				frmParent.bRecentred = true;
				frmParent.SetCentre(ptMapRef, true);
				DialogResult = DialogResult.OK;
				Close();
				return;
			}
			// Not a grid reference, see if it is a postcode or a place name,
			// using the Google geocoder.
			frmParent.sGeocode = strPlace;
			// The parent must move statGeocode off WAITING while DoEvents pumps messages, or the
			// loop ends only through the timeout.
			frmParent.statGeocode = frmMain.GeocodingStatus.WAITING;
			frmParent.DisplayHTML();
			// Wait here for document to complete and required tags with map reference to be present.
			Cursor = Cursors.WaitCursor;
			DateTime dTimeStarted = System.DateTime.Now;
			while(frmParent.statGeocode == frmMain.GeocodingStatus.WAITING)
			{
				if(DateTime.Now.Subtract(dTimeStarted).TotalSeconds > 5.0)
				{
					// Give up.
					Cursor = Cursors.Default;
					MessageBox.Show("No response from GoogleMaps", "Mapping", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					frmParent.statGeocode = frmMain.GeocodingStatus.NONE;
					// After a timeout the dialog stays open so the entry can be edited.
					return;
				}
				Application.DoEvents();
			}
			Cursor = Cursors.Default;
			// Any status other than DONE leaves the dialog open without recentring.
			if(frmParent.statGeocode == frmMain.GeocodingStatus.DONE)
			{
				frmParent.bRecentred = true;
				DialogResult = DialogResult.OK;
				frmParent.DisplayHTML();
				Close();
			}
		}
		/// <summary>
		/// Returns 0 when the text cannot be formatted as a postcode (no message shown), 1 for an
		/// unknown postcode, 2 when it has no grid reference, 3 on success and 4 when conversion
		/// fails.
		/// </summary>
		private int PostcodeRef(ref PointF ptPostcode)
		{
			int iError = 0;
			ptPostcode.X = 0.0f;
			ptPostcode.Y = 0.0f;

			// Formats and check postcode
			string sPostcode = ""; // required format
			if(frmParent.objAdr.FormatPostcode(strPlace, ref sPostcode))
			{
				int iReply = frmParent.objAdr.SeekPostcode(sPostcode);
				if(iReply == 0)
				{
					int e = 0;
					int n = 0;
					string pc = "";
					frmParent.objAdr.GetGridReference(sPostcode, ref e, ref n, ref pc);
					// A zero easting or northing is taken to mean no grid reference is stored.
					if(e != 0 && n != 0)
					{
						// Coding of northern Ireland is BT
						int iTerritory = sPostcode.StartsWith("BT") ? 2 : 1;
						double xm = 0.0;
						double ym = 0.0;
						Mapping objMap = new Mapping();
						if(objMap.GeoRefConvert(iTerritory, e, n, (int)Mapping.CoordRefSystem.LONLAT, ref xm, ref ym))
						{
							ptPostcode.X = (float)xm;
							ptPostcode.Y = (float)ym;
							iError = 3;
						}
						else
						{
							MessageBox.Show("Failure in map reference conversion", "System Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
							iError = 4;
						}
					}
					else
					{
						MessageBox.Show("No map reference available for " + sPostcode, "Mapping", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						iError = 2;  // No map reference available
					}
				}
				else
				{
					MessageBox.Show("Unknown postcode " + sPostcode, "Mapping", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					iError = 1; // Not known
				}
			}
			return iError;
		}

		private void OnCancel_Click(object sender, System.EventArgs e)
		{		
		}	
		
	
		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// Only OK's Click is wired; Cancel closes a modal dialog through its DialogResult.
		/// </summary>
		private void InitializeComponent()
		{
            this.txtPlace = new System.Windows.Forms.TextBox();
            this.lblLine1 = new System.Windows.Forms.Label();
            this.lblLine2 = new System.Windows.Forms.Label();
            this.lblLine3 = new System.Windows.Forms.Label();
            this.lblLine4 = new System.Windows.Forms.Label();
            this.btnOK = new Outline.btnCustom();
            this.btnCancel = new Outline.btnCustom();
            this.SuspendLayout();
            // 
            // txtPlace
            // 
            this.txtPlace.Location = new System.Drawing.Point(22, 95);
            this.txtPlace.Name = "txtPlace";
            this.txtPlace.Size = new System.Drawing.Size(292, 23);
            this.txtPlace.TabIndex = 0;
            // 
            // lblLine1
            // 
            this.lblLine1.AutoSize = true;
            this.lblLine1.Location = new System.Drawing.Point(22, 21);
            this.lblLine1.Name = "lblLine1";
            this.lblLine1.Size = new System.Drawing.Size(169, 15);
            this.lblLine1.TabIndex = 1;
            this.lblLine1.Text = "Enter a postcode, e.g. CB1 3AA";
            // 
            // lblLine2
            // 
            this.lblLine2.AutoSize = true;
            this.lblLine2.Location = new System.Drawing.Point(22, 36);
            this.lblLine2.Name = "lblLine2";
            this.lblLine2.Size = new System.Drawing.Size(178, 15);
            this.lblLine2.TabIndex = 2;
            this.lblLine2.Text = "or a place name, e.g. Cambridge";
            // 
            // lblLine3
            // 
            this.lblLine3.AutoSize = true;
            this.lblLine3.Location = new System.Drawing.Point(22, 51);
            this.lblLine3.Name = "lblLine3";
            this.lblLine3.Size = new System.Drawing.Size(235, 15);
            this.lblLine3.TabIndex = 3;
            this.lblLine3.Text = "or a street name, e.g. Mill Road, Cambridge";
            // 
            // lblLine4
            // 
            this.lblLine4.AutoSize = true;
            this.lblLine4.Location = new System.Drawing.Point(22, 66);
            this.lblLine4.Name = "lblLine4";
            this.lblLine4.Size = new System.Drawing.Size(292, 15);
            this.lblLine4.TabIndex = 4;
            this.lblLine4.Text = "or an O/S grid reference, e.g. 546500, 257700 or TL4657";
            // 
            // btnOK
            // 
            this.btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.btnOK.Location = new System.Drawing.Point(77, 148);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(71, 33);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.OnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(182, 148);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 33);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // dlgGoTo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(339, 205);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblLine4);
            this.Controls.Add(this.lblLine3);
            this.Controls.Add(this.lblLine2);
            this.Controls.Add(this.lblLine1);
            this.Controls.Add(this.txtPlace);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "dlgGoTo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GoTo";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}

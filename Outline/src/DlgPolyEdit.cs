/*
 * Lets the user edit an outline's nodes in one of two modes: as a polygon, in a grid of
 * whole-number Easting/Northing values, or as a circle, given by a centre and a radius. OnLoad
 * converts each lon/lat PointF in aNodes to OSGB36 grid coordinates through the Mapping object,
 * rounding to whole units. OnOK converts the edited values back and writes them into aNodes in
 * place. The caller must set aNodes and bPolyOlay before the form loads. The edit handlers set
 * bChanged only for accepted edits; OnOK writes back only when it is set, and OnFormClosing asks
 * for confirmation before discarding it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Outline
{
    public class DlgPolyEdit : Form
    {
        public frmMain frmParent;
        public bool bPolyOlay;
        /// <summary>
        /// Holds PointF values in lon/lat order. In polygon mode there is one per node; in circle
        /// mode [0] is the centre and [1] is a point on the circumference. OnOK replaces the
        /// elements of this same list, so the caller sees the edits.
        /// </summary>
        public ArrayList aNodes;

        /// <summary>
        /// Bearing in radians from the centre to the circumference point, measured in grid
        /// coordinates. FormatCircleData sets it, and OnOK reuses it so that a new radius moves the
        /// point along the same bearing.
        /// </summary>
        private double angCircumPt;

        /// <summary>
        /// Set only by an edit that passes validation. It gates the write-back in OnOK and the
        /// warning in OnFormClosing.
        /// </summary>
        private bool bChanged;

        private AddressUKNET.Mapping Map;

        /// <summary>
        /// Cell value captured by OnBeginEdit, and restored by OnEndEdit when the new value is
        /// rejected.
        /// </summary>
        private int nOldCellValue;
        /// <summary>
        /// Text box contents at Enter, used by ValidateInteger to skip unchanged boxes and to
        /// restore rejected input.
        /// </summary>
        private string sOldText;

        private System.ComponentModel.IContainer components;

        private DataGridView grdNodes;

        private btnCustom btnOK;

        private btnCustom btnCancel;
        private Label lblCentre;
        private Label lblRadius;
        private TextBox edtCentreX;
        private TextBox edtCentreY;
        private TextBox edtRadius;
        private DataGridViewTextBoxColumn cID;
        private DataGridViewTextBoxColumn cEasting;
        private DataGridViewTextBoxColumn cNorthing;
        private Label lblUnits;

        public DlgPolyEdit(frmMain frm)
        {
            this.frmParent = frm;
            this.InitializeComponent();
            // re-centre form on parent
            StartPosition = FormStartPosition.CenterParent;
        }

        private void OnLoad(object sender, EventArgs e)
        {
            // set dialog button images
            this.btnOK.SetImages(Properties.Resources.btnOK, null);
            this.btnCancel.SetImages(Properties.Resources.btnCancel, null);

            // create temporary Mapping object to handle conversions
            this.Map = new AddressUKNET.Mapping();

            // populate the grid
            if (aNodes != null)
            {
                if (bPolyOlay)
                {
                    // polygonal overlay 
                    int nPts = aNodes.Count;
                    // Adds nPts empty rows, which the loop then fills by index.
                    grdNodes.Rows.Add(nPts);
                    // populate the grid
                    for (int i = 0; i < nPts; i++)
                    {
                        // Node numbers shown to the user start at 1.
                        grdNodes[0, i].Value = (i + 1);
                        // convert grid co-ords from real to GB
                        double x = 0;
                        double y = 0;
                        this.Map.GeoRefConvert((int)AddressUKNET.Mapping.CoordRefSystem.LONLAT, ((PointF)aNodes[i]).X, ((PointF)aNodes[i]).Y, (int)AddressUKNET.Mapping.CoordRefSystem.BRITOSGB36, ref x, ref y);
                        // Adding 0.5 before truncating rounds a positive value to the nearest
                        // unit, e.g. 412345.6 becomes 412346.1 and then 412346.
                        grdNodes[1, i].Value = (int)(x + 0.5);
                        grdNodes[2, i].Value = (int)(y + 0.5);
                    }
                    this.angCircumPt = 0;
                    // Makes a selected node number look unselected, so only the coordinate cells
                    // appear highlighted.
                    cID.DefaultCellStyle.SelectionBackColor = Color.White;
                    cID.DefaultCellStyle.SelectionForeColor = Color.Black;
                }
                else
                {
                    // circular overlay
                    this.Text = "Circle Editing";
                    // The circle editor uses the text boxes that FormatCircleData makes visible
                    // instead of the grid.
                    grdNodes.Visible = false;
                    this.FormatCircleData();
                }
            }
            // Filling the grid and text boxes in code raises no edit events, so this starts the
            // dialog with nothing to save.
            this.bChanged = false;
        }

        // convert working data from polygon to centre/radius form
        private void FormatCircleData()
        {
            // Needs at least two entries in aNodes, with the centre first and the circumference
            // point second. Both are rounded to grid units before the radius is derived.
            this.Map = new AddressUKNET.Mapping();

            // make controls visible
            lblCentre.Visible = true;
            lblRadius.Visible = true;
            lblUnits.Visible = true;
            edtCentreX.Visible = true;
            edtCentreY.Visible = true;
            edtRadius.Visible = true;

            double x = 0;
            double y = 0;
            // centre point: convert from 'real' to GB
            PointF pt = (PointF)this.aNodes[0];
            this.Map.GeoRefConvert((int)AddressUKNET.Mapping.CoordRefSystem.LONLAT, pt.X, pt.Y, (int)AddressUKNET.Mapping.CoordRefSystem.BRITOSGB36, ref x, ref y);
            int ptX = (int)(x + 0.5);
            int ptY = (int)(y + 0.5);

            // circumference point: convert from 'real' to GB
            pt = (PointF)this.aNodes[1];
            this.Map.GeoRefConvert((int)AddressUKNET.Mapping.CoordRefSystem.LONLAT, pt.X, pt.Y, (int)AddressUKNET.Mapping.CoordRefSystem.BRITOSGB36, ref x, ref y);
            int cirX = (int)(x + 0.5);
            int cirY = (int)(y + 0.5);

            // compute radius and attitude
            double deltaX = cirX - ptX;
            double deltaY = cirY - ptY;
            // The radius is the grid distance, truncated to an int; e.g. deltas of 300 and 400
            // give 500, and the Atan2 angle is then about 0.6435 radians.
            int radius = (int)Math.Sqrt((deltaX * deltaX) + (deltaY * deltaY));
            // attitude of 'centre' point 
            this.angCircumPt = Math.Atan2(deltaY, deltaX);

            // put data in controls
            this.edtCentreX.Text = ptX.ToString();
            this.edtCentreY.Text = ptY.ToString();
            this.edtRadius.Text = radius.ToString();

            // set focus to radius, which takes it when the form shows
            this.ActiveControl = this.edtRadius;
            // Puts the caret after the radius digits with nothing selected.
            this.edtRadius.SelectionStart = this.edtRadius.Text.Length;
            this.edtRadius.SelectionLength = 0;
        }

        private void OnOK(object sender, EventArgs e)
        {
            // copy data from the form to the parent window
            if (this.bChanged)
            {
                if (this.aNodes != null)
                {
                    if (this.bPolyOlay)
                    {
                        // polygon version
                        int nPts = this.aNodes.Count;
                        // Each row is read back through GetCellValue, converted from OSGB36 to
                        // lon/lat, and narrowed to float for the PointF.
                        for (int ix = 0; ix < nPts; ix++)
                        {
                            // create apropriately formatted 
                            double x1 = this.GetCellValue(ix, 1);
                            double y1 = this.GetCellValue(ix, 2);
                            // convert from working format to location data
                            double x2 = 0;
                            double y2 = 0;
                            // convert grid co-ords from OSGB to 'real'
                            this.Map.GeoRefConvert((int)AddressUKNET.Mapping.CoordRefSystem.BRITOSGB36, x1, y1, (int)AddressUKNET.Mapping.CoordRefSystem.LONLAT, ref x2, ref y2);
                            this.aNodes[ix] = new PointF((float)x2, (float)y2);
                        }
                    }
                    else
                    {
                        // circle version
                        // centre point
                        int ptX = Convert.ToInt32(this.edtCentreX.Text);
                        int ptY = Convert.ToInt32(this.edtCentreY.Text);
                        // ValidateInteger has rejected any text that is not a positive int, so
                        // these conversions receive the values it accepted.
                        int radius = Convert.ToInt32(this.edtRadius.Text);
                        // convert from working format to location data
                        double x2 = 0;
                        double y2 = 0;
                        // convert centre point to 'real'
                        this.Map.GeoRefConvert((int)AddressUKNET.Mapping.CoordRefSystem.BRITOSGB36, ptX, ptY, (int)AddressUKNET.Mapping.CoordRefSystem.LONLAT, ref x2, ref y2);
                        PointF ptCentre = new PointF((float)x2, (float)y2);
                        // compute circumference point 
                        int cirX = (int)(ptX + Math.Cos(angCircumPt) * radius + 0.5);
                        int cirY = (int)(ptY + Math.Sin(angCircumPt) * radius + 0.5);
                        this.Map.GeoRefConvert((int)AddressUKNET.Mapping.CoordRefSystem.BRITOSGB36, cirX, cirY, (int)AddressUKNET.Mapping.CoordRefSystem.LONLAT, ref x2, ref y2);
                        PointF ptCircum = new PointF((float)x2, (float)y2);
                        // return to outline object
                        this.aNodes[0] = ptCentre;
                        this.aNodes[1] = ptCircum;
                    }
                }
                // Cleared so that the closing check finds nothing pending when Close runs.
                this.bChanged = false;
            }
            this.Close();
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // OK writes the changes back; under Mono its button closes the form before OnOK runs.
            if (this.bChanged && this.DialogResult != DialogResult.OK)
            {
                // Yes lets the close go ahead and discards the edits; any other answer cancels the
                // close and keeps the dialog open.
                DialogResult resp = MessageBox.Show("Your changes will be lost - OK?", "AddressList", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (resp != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Remembers the value before the edit, so OnEndEdit can tell whether it changed and can
        /// put it back.
        /// </summary>
        private void OnBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            int iCol = e.ColumnIndex;
            int iRow = e.RowIndex;
            this.nOldCellValue = this.GetCellValue(iRow, iCol);
        }
        private void OnEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            int iCol = e.ColumnIndex;
            int iRow = e.RowIndex;
            // check value
            int newVal = GetCellValue(iRow, iCol);
            // An unchanged value sets no flag and shows no message.
            if (newVal == this.nOldCellValue)
                return;

            // Accepts 1 to 1499999 inclusive. A non-numeric entry comes back from GetCellValue as
            // -1 and so fails this test.
            if (newVal > 0 && newVal < 1500000)
            {
                this.bChanged = true;
                return;
            }
            // invalid data
            MessageBox.Show("Value must be a grid co-ordinate", "AddressList", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // Stores the old value back as an int, the form the loaded cells use.
            grdNodes[iCol, iRow].Value = this.nOldCellValue;
        }

        /// <summary>
        /// Reads a cell as an int. An int value is returned as is, and a string, which is what
        /// typed input gives, is parsed. A null, an unparsable string or any other type yields -1.
        /// </summary>
        private int GetCellValue(int iRow, int iCol)
        {
            int nValue = -1;
            object cellVal = grdNodes[iCol, iRow].Value;
            if (cellVal != null)
            {
                if (cellVal.GetType() == typeof(int))
                {
                    nValue = (int)cellVal;
                }
                else if (cellVal.GetType() == typeof(string))
                {
                    try
                    {
                        nValue = Convert.ToInt32((string)cellVal);
                    }
                    catch
                    {
                        nValue = -1;
                    }
                }
            }
            return nValue;
        }

        /// <summary>
        /// Enter handler shared by all three circle text boxes, so sOldText always belongs to the
        /// box being edited.
        /// </summary>
        private void OnStartEdit(object sender, EventArgs e)
        {
            this.sOldText = ((TextBox)sender).Text;
        }

        private void ValidateInteger(object sender, CancelEventArgs e)
        {
            // validate an edit box containing an integer
            bool valid = true;

            // Validating handler for the circle text boxes.
            string s = ((TextBox)sender).Text;
            // Mono's Close validates every box, the hidden ones of the polygon editor too.
            if (s == this.sOldText || !((TextBox)sender).Visible)
                return;

            try
            {
                // Convert.ToInt32 throws on non-numeric or out-of-range text, and that is caught
                // as invalid; zero and negative values also fail.
                valid = Convert.ToInt32(s) > 0;
            }
            catch
            {
                valid = false;
            }

            if (valid)
            {
                this.bChanged = true;
                return;
            }

            // invalid data
            MessageBox.Show("Value must be positive integer", "AddressList", MessageBoxButtons.OK, MessageBoxIcon.Error);
            ((TextBox)sender).Text = this.sOldText;
        }

        /// <summary>
        /// The button's DialogResult.Cancel closes the form, and OnFormClosing then asks about
        /// unsaved changes.
        /// </summary>
        private void OnCancel(object sender, EventArgs e)
        {
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container is released only on explicit disposal.
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            this.grdNodes = new DataGridView();
            this.lblCentre = new Label();
            this.lblRadius = new Label();
            this.edtCentreX = new TextBox();
            this.edtCentreY = new TextBox();
            this.edtRadius = new TextBox();
            this.lblUnits = new Label();
            this.btnCancel = new btnCustom();
            this.btnOK = new btnCustom();
            this.cID = new DataGridViewTextBoxColumn();
            this.cEasting = new DataGridViewTextBoxColumn();
            this.cNorthing = new DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.grdNodes)).BeginInit();
            this.SuspendLayout();
            // 
            // grdNodes
            // 
            this.grdNodes.AllowUserToAddRows = false;
            this.grdNodes.AllowUserToDeleteRows = false;
            this.grdNodes.AllowUserToResizeColumns = false;
            this.grdNodes.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Trebuchet MS", 9F, FontStyle.Regular, GraphicsUnit.Point);
            dataGridViewCellStyle1.ForeColor = SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
            this.grdNodes.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.grdNodes.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdNodes.Columns.AddRange(new DataGridViewColumn[] {
            this.cID,
            this.cEasting,
            this.cNorthing});
            this.grdNodes.Location = new System.Drawing.Point(12, -1);
            this.grdNodes.Name = "grdNodes";
            this.grdNodes.RowHeadersVisible = false;
            this.grdNodes.RowTemplate.Height = 25;
            this.grdNodes.ScrollBars = ScrollBars.Vertical;
            this.grdNodes.Size = new System.Drawing.Size(258, 181);
            this.grdNodes.TabIndex = 0;
            this.grdNodes.CellBeginEdit += new DataGridViewCellCancelEventHandler(this.OnBeginEdit);
            this.grdNodes.CellEndEdit += new DataGridViewCellEventHandler(this.OnEndEdit);
            // 
            // lblCentre
            // 
            this.lblCentre.AutoSize = true;
            this.lblCentre.Location = new System.Drawing.Point(21, 81);
            this.lblCentre.Name = "lblCentre";
            this.lblCentre.Size = new System.Drawing.Size(42, 15);
            this.lblCentre.TabIndex = 1;
            this.lblCentre.Text = "Centre";
            this.lblCentre.Visible = false;
            // 
            // lblRadius
            // 
            this.lblRadius.AutoSize = true;
            this.lblRadius.Location = new System.Drawing.Point(21, 99);
            this.lblRadius.Name = "lblRadius";
            this.lblRadius.Size = new System.Drawing.Size(42, 15);
            this.lblRadius.TabIndex = 2;
            this.lblRadius.Text = "Radius";
            this.lblRadius.Visible = false;
            // 
            // edtCentreX
            // 
            this.edtCentreX.Location = new System.Drawing.Point(80, 78);
            this.edtCentreX.Name = "edtCentreX";
            this.edtCentreX.Size = new System.Drawing.Size(80, 23);
            this.edtCentreX.TabIndex = 3;
            this.edtCentreX.Visible = false;
            this.edtCentreX.Enter += new EventHandler(this.OnStartEdit);
            this.edtCentreX.Validating += new CancelEventHandler(this.ValidateInteger);
            // 
            // edtCentreY
            // 
            this.edtCentreY.Location = new System.Drawing.Point(168, 78);
            this.edtCentreY.Name = "edtCentreY";
            this.edtCentreY.Size = new System.Drawing.Size(80, 23);
            this.edtCentreY.TabIndex = 4;
            this.edtCentreY.Visible = false;
            this.edtCentreY.Enter += new EventHandler(this.OnStartEdit);
            this.edtCentreY.Validating += new CancelEventHandler(this.ValidateInteger);
            // 
            // edtRadius
            // 
            this.edtRadius.Location = new System.Drawing.Point(80, 99);
            this.edtRadius.Name = "edtRadius";
            this.edtRadius.Size = new System.Drawing.Size(80, 23);
            this.edtRadius.TabIndex = 5;
            this.edtRadius.Visible = false;
            this.edtRadius.Enter += new EventHandler(this.OnStartEdit);
            this.edtRadius.Validating += new CancelEventHandler(this.ValidateInteger);
            // 
            // lblUnits
            // 
            this.lblUnits.AutoSize = true;
            this.lblUnits.Location = new System.Drawing.Point(169, 105);
            this.lblUnits.Name = "lblUnits";
            this.lblUnits.Size = new System.Drawing.Size(18, 15);
            this.lblUnits.TabIndex = 6;
            this.lblUnits.Text = "m";
            this.lblUnits.Visible = false;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(89, 186);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 33);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.OnCancel);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point);
            this.btnOK.Location = new System.Drawing.Point(12, 186);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(71, 33);
            this.btnOK.TabIndex = 7;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.OnOK);
            // 
            // cID
            // 
            this.cID.HeaderText = "Node";
            this.cID.Name = "cID";
            this.cID.Resizable = DataGridViewTriState.False;
            this.cID.Width = 50;
            // 
            // cEasting
            // 
            this.cEasting.HeaderText = "Easting";
            this.cEasting.Name = "cEasting";
            this.cEasting.Resizable = DataGridViewTriState.False;
            this.cEasting.Width = 80;
            // 
            // cNorthing
            // 
            this.cNorthing.HeaderText = "Northing";
            this.cNorthing.Name = "cNorthing";
            this.cNorthing.Resizable = DataGridViewTriState.False;
            this.cNorthing.Width = 80;
            // 
            // DlgPolyEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(275, 222);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblUnits);
            this.Controls.Add(this.edtRadius);
            this.Controls.Add(this.edtCentreY);
            this.Controls.Add(this.edtCentreX);
            this.Controls.Add(this.lblRadius);
            this.Controls.Add(this.lblCentre);
            this.Controls.Add(this.grdNodes);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgPolyEdit";
            this.Text = "Edit polygon";
            this.FormClosing += new FormClosingEventHandler(this.OnFormClosing);
            this.Load += new EventHandler(this.OnLoad);
            ((System.ComponentModel.ISupportInitialize)(this.grdNodes)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}

using System.Windows.Forms;
using System.Drawing;

namespace Outline
{
	/// <summary>
	/// Draws a per-state image stretched over the whole button. The images stay owned by the
	/// caller, since Dispose releases only components.
	/// </summary>
	public class btnCustom : Button
	{
		private Image imgDefault;
		private Image imgGreyed;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public btnCustom()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		///<summary>
		/// Set the image for the button the two states.
		///</summary>
		///<param name="img">This image is always drawn.</param>
		///<param name="imgDisabled">This image is drawn when the button is disabled.</param>
		public void SetImages(System.Drawing.Image img, System.Drawing.Image imgDisabled)
		{
			imgDefault = img;
			imgGreyed = imgDisabled;
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			Image img;
			if (Enabled)
				img = imgDefault;
			else
				img = imgGreyed;
			// If the current state has no image, normal button painting is used, so passing null
			// as imgDisabled keeps the standard disabled look.
			if (img != null)
				pe.Graphics.DrawImage(img, 0, 0, Width, Height);
			else
				base.OnPaint(pe);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() { components = new System.ComponentModel.Container(); }
	}
}

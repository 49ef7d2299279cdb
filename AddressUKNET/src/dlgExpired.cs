/*
 * Code-behind for the expiry dialog. The constructor builds the controls from the designer part,
 * and clicking a link in the message text opens the purchase page through the shell's default
 * handler.
 */
using System;
using System.Windows.Forms;

namespace AddressUKNET
{
    public partial class dlgExpired : Form
    {
        public dlgExpired()
        {
            InitializeComponent();
        }

        private void richTextBox1_TextChanged(object sender, EventArgs e)
        {

        }

        private void OnLinkClicked(object sender, System.Windows.Forms.LinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("www.welravex.com/purchase/index.html?product=pcode");
        }
    }
}

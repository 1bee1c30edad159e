/*
 * Takes a registration code typed by the user, stores it unchecked as the Registration string
 * under frmMain's key in HKLM, and closes; the licence check reads it later.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace myIP
{
	public class frmRegistration : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblCode;
		private System.Windows.Forms.TextBox txtCode;
		private System.Windows.Forms.Button btnRegister;
		private EvveRix.Registry.Registry myRegistry;

		public frmRegistration()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			myRegistry = new EvveRix.Registry.Registry();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblCode = new System.Windows.Forms.Label();
			this.txtCode = new System.Windows.Forms.TextBox();
			this.btnRegister = new System.Windows.Forms.Button();
			this.lblCode.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblCode.Location = new System.Drawing.Point(4, 8);
			this.lblCode.Size = new System.Drawing.Size(224, 16);
			this.lblCode.Text = "Registration code:";
			this.txtCode.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.txtCode.Location = new System.Drawing.Point(4, 28);
			this.txtCode.Size = new System.Drawing.Size(224, 20);
			this.btnRegister.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.btnRegister.Location = new System.Drawing.Point(148, 56);
			this.btnRegister.Size = new System.Drawing.Size(80, 24);
			this.btnRegister.Text = "Register";
			this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
			this.ClientSize = new System.Drawing.Size(234, 88);
			this.Controls.Add(this.lblCode);
			this.Controls.Add(this.txtCode);
			this.Controls.Add(this.btnRegister);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.Text = "Registration";
		}
		#endregion

		private void btnRegister_Click(object sender, System.EventArgs e)
		{
			uint uiHC;

			/* Store the code; the licence check reads it */
			uiHC = myRegistry.OpenKey("HKLM", frmMain.stAppKey);
			if (uiHC != 0)                              // If the Key exists...
			{
				// When the key is missing nothing is written, and the typed code is dropped
				// without a message.
				myRegistry.WriteString(uiHC, "Registration", "REG_SZ", txtCode.Text);
			}
			// A zero handle is never in the registry's table, so closing it removes nothing.
			myRegistry.CloseKey(uiHC);

			this.Close();
		}
	}
}

/*
 * A fixed dialog that shows frmMain's program name and the running assembly's version, and closes
 * when its OK button is clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace myIP
{
	public class frmAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.Button btnOK;

		public frmAbout()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblName = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.lblName.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.lblName.Location = new System.Drawing.Point(4, 8);
			this.lblName.Size = new System.Drawing.Size(224, 20);
			this.lblName.Text = frmMain.myAppName;
			this.lblVersion.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblVersion.Location = new System.Drawing.Point(4, 32);
			this.lblVersion.Size = new System.Drawing.Size(224, 16);
			this.lblVersion.Text = "Version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			this.btnOK.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.btnOK.Location = new System.Drawing.Point(148, 56);
			this.btnOK.Size = new System.Drawing.Size(80, 24);
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.ClientSize = new System.Drawing.Size(234, 88);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.btnOK);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.Text = "About " + frmMain.myAppName;
		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}

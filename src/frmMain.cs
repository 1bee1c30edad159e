/*
 * Runs a handheld network check: it reads settings and trial or registration state from the
 * registry, then on request resolves a server, sends ICMP echo requests through iphlpapi and tries
 * a TCP connection to a chosen port. Each step is reported in a coloured status panel, a progress
 * bar and a log list. The ping runs on a worker thread that reaches the UI only through
 * Control.Invoke calls on small handlers that read the shared Message field, so Message is set
 * right before each Invoke. The flags boThreadRunning, boLicensed and boStopPing are shared by the
 * UI thread, a one-second timer and the worker; boThreadRunning keeps the activation check and a
 * new ping from running at the same time. Option controls write each change straight back to the
 * application key under HKLM, and Load reads the values back with defaults.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Globalization;
using EvveRix.Registry;
using EvveRix.NotifyIcon;
using EvveRix.Registration;
using EvveRix.Sound;

namespace myIP
{
	/// <summary>
	/// Single main window of the program; its title, myAppName, is also how a second launch and the
	/// tray icon find the running window with FindWindow.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Compared case-insensitively with the first characters of the unhashed registration code;
		/// a match marks the copy as registered.
		/// </summary>
		public const string myApp = "mMyIPmyIP";
		public const string myAppName = "myIP";
		/// <summary>
		/// Settings key under HKLM holding Server, Port, Count, Timeout, the option flags, the
		/// menu-disable flags and the Registration value.
		/// </summary>
		public const string stAppKey = @"\Software\EvveRix.co.uk\myIP";
		/// <summary>
		/// Key under HKCR whose "Default" value holds the hashed date of first run, which the
		/// trial-period check counts from.
		/// </summary>
		public const string stRegKey = @"\CLSID\{CA2B0971-A03C-4cb5-AF1F-77F07ECA2F61}\InprocServer32";

		/// <summary>
		/// Flag for LocalAlloc so the native echo-reply buffer starts zero-filled.
		/// </summary>
		const int LMEM_ZEROINIT = 0x0040;

		//Special folder constants

		//Common programs list
		public const uint CSIDL_PROGRAMS = 0x0002;

		//My documents
		public const uint CSIDL_PERSONAL = 0x0005;

		//Favourites directory
		public const uint CSIDL_FAVOURITES = 0x0006;

		//Startup directory
		public const uint CSIDL_STARTUP = 0x0007;

		//Recent documents
		public const uint CSIDL_RECENT = 0x0008;

		//Start menu directory
		public const uint CSIDL_STARTMENU = 0x000B;

		//Win32 desktop directory
		public const uint CSIDL_DESKTOPDIRECTORY = 0x0010;

		//Fonts directory
		public const uint CSIDL_FONTS = 0x0014;

		//Application data directory
		public const uint CSIDL_APPLICATIONDATA = 0x001A;

		//Windows directory
		public const uint CSIDL_WINDOWS = 0x0024;

		//Program files directory
		public const uint CSIDL_PROGRAMFILES = 0x0026;

		/// <summary>
		/// ShowWindow command used by Load when the program was started with the "m" switch.
		/// </summary>
		public const int SW_MINIMIZE = 6;

		public string stAppPath;

		private EvveRix.NotifyIcon.NotifyIcon myNotifyIcon;
		private EvveRix.Registry.Registry myRegistry;
		private EvveRix.Registration.Registration myRegistration;
		internal System.Windows.Forms.MainMenu MainMenu;
		private System.Windows.Forms.MenuItem mnuTools;
		private System.Windows.Forms.MenuItem mnuToolsPing;
		private System.Windows.Forms.MenuItem mnuToolsSeparator1;
		private System.Windows.Forms.MenuItem mnuToolsRegistration;
		private System.Windows.Forms.MenuItem mnuToolsSeparator2;
		internal System.Windows.Forms.MenuItem mnuToolsExit;
		internal System.Windows.Forms.MenuItem mnuHelp;
		internal System.Windows.Forms.MenuItem mnuHelpAbout;
		private System.Windows.Forms.Button btnPing;
		private System.Windows.Forms.Label lblDeviceName;
		private System.Windows.Forms.Label lblDeviceIP;
		private System.Windows.Forms.Label lblAdvOptions;
		private System.Windows.Forms.CheckBox chkDisableAudio;
		private System.Windows.Forms.CheckBox chkMinimize;
		private System.Windows.Forms.CheckBox chkAllowClose;
		private System.Windows.Forms.Panel myPanel;
		private System.Windows.Forms.ProgressBar myProgressBar;
		private System.Windows.Forms.Label lblPingDetails;
		private System.Windows.Forms.Timer myTimer;
		private System.Windows.Forms.Label lblServer;
		private System.Windows.Forms.Label lblHost;
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.MenuItem mnuToolsStop;
		private System.Windows.Forms.Panel panelServerDetails;
		private System.Windows.Forms.Panel panelDeviceDetails;
		private System.Windows.Forms.ListBox myListBox;
		private System.Windows.Forms.Panel panelAdvOptions;
		private System.Windows.Forms.TabPage tabStatus;
		private System.Windows.Forms.TabPage tabDetails;
		private System.Windows.Forms.TabPage tabOptions;
		private System.Windows.Forms.TabPage tabPing;
		private System.Windows.Forms.NumericUpDown udTimeout;
		private System.Windows.Forms.Label lblTimeout;
		private System.Windows.Forms.TextBox txtPort;
		private System.Windows.Forms.Label lblPort;
		private System.Windows.Forms.CheckBox chkDialIfNotConnected;
		private System.Windows.Forms.Panel panelPingOptions;
		private System.Windows.Forms.Label lblPingOptions;
		private System.Windows.Forms.TextBox txtHost;
		private System.Windows.Forms.Label lblCount;
		private System.Windows.Forms.Label lblServerAddress;
		private System.Windows.Forms.NumericUpDown udCount;
		private System.Windows.Forms.TabControl myTabControl;
		private System.Windows.Forms.Label lblServerDetails;
		private System.Windows.Forms.Label lblDeviceDetails;
		private System.Windows.Forms.Label lblHostLabel;
		private System.Windows.Forms.Label lblServerLabel;
		private System.Windows.Forms.Label lblDeviceNameLabel;
		private System.Windows.Forms.Label lblDeviceIPLabel;
		private System.Windows.Forms.Label lblDays;
		private System.Windows.Forms.Label lblRegistered;
		private System.Windows.Forms.Button btnClear;
		private System.Windows.Forms.SaveFileDialog mySaveFileDialog;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Panel panelDetailsButtons;
		private Microsoft.WindowsCE.Forms.InputPanel myInputPanel;
		/// <summary>
		/// Hand-off string between the worker thread and the UI handlers: each Invoke'd handler
		/// reads it, so it must be assigned just before the matching Invoke.
		/// </summary>
		public string Message = " ";
		/// <summary>
		/// Hashed trial start date as read from the HKCR key; empty when no date has been stamped
		/// yet.
		/// </summary>
		public string stDate;
		public string stRegistration;
		public string stServer;
		public string stPort;
		/// <summary>
		/// Integer copies of the registry DWORD settings; for the flags, 1 means the option is set.
		/// </summary>
		public int inTimeout;
		public int inCount;
		public int inNoDial;
		public int inAllowClose;
		public int inNoMinimize;
		public int inDisableAudio;
		public int inDisableRegistration;
		public int inDisableExit;
		public int inDisableAbout;
		public string stSwitch;
		/// <summary>
		/// True while the activation check or a ping is in progress; the Ping button and the timer
		/// both skip their work while it is set.
		/// </summary>
		public bool boThreadRunning;
		/// <summary>
		/// True when the code is registered or the trial has days left; the Ping button and the
		/// re-enabling of controls require it.
		/// </summary>
		public bool boLicensed;
		/// <summary>
		/// Set by the Stop menu and polled by the worker between stages and between echo requests.
		/// </summary>
		public bool boStopPing;

		/// <summary>
		/// LocalAlloc and LocalFree manage the zeroed native buffer attached to the echo reply for
		/// the length of one ping run.
		/// </summary>
		[DllImport("coredll")]
		public static extern IntPtr LocalAlloc(int flags, int size);

		[DllImport("coredll")]
		public static extern IntPtr LocalFree(IntPtr pMem);

		/// <summary>
		/// ICMP helper functions: a handle is created once per run, IcmpSendEcho is called once per
		/// count, and the handle is closed after the loop.
		/// </summary>
		[DllImport("iphlpapi")]
		public static extern IntPtr IcmpCreateFile();

		[DllImport("iphlpapi")]
		public static extern bool IcmpCloseHandle(IntPtr h);

		/// <summary>
		/// Returns the number of replies received, or 0 on failure, in which case GetLastError
		/// gives the cause.
		/// </summary>
		[DllImport("iphlpapi")]
		public static extern uint IcmpSendEcho(IntPtr IcmpHandle, uint DestinationAddress, byte[] RequestData, short RequestSize, IntPtr RequestOptions, byte[] ReplyBuffer, int ReplySize, int Timeout);

		[DllImport("coredll")]
		private static extern int GetLastError();

		/// <summary>
		/// CreateProcess takes the startup information as a raw byte buffer and fills the
		/// ProcessInfo class passed by reference.
		/// </summary>
		[DllImport("CoreDll.DLL", SetLastError=true)]
		private static extern Int32 CreateProcess
			(string imageName, string cmdLine,
			IntPtr lpProcessAttributes,
			IntPtr lpThreadAttributes,
			Int32 boolInheritHandles,
			Int32 dwCreationFlags,
			IntPtr lpEnvironment,
			IntPtr lpszCurrentDir,
			Byte[] si,
			ProcessInfo pi);

		[DllImport("CoreDll.dll")]
		private static extern int WaitForSingleObject(IntPtr Handle, Int32 Wait);

		/* Find the window */
		[DllImport("coredll.dll")]
		public static extern IntPtr FindWindow(string lpClassName,
			string lpWindowName);

		/* Show the window */
		[DllImport("CoreDll")]
		public static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

		/// <summary>
		/// Brings the window found by FindWindow to the front; used for single-instance activation
		/// and tray clicks.
		/// </summary>
		[DllImport("coredll.dll")]
		internal static extern int SetForegroundWindow(IntPtr hWnd);

		/* Get the folder details */
		[DllImport("coredll.dll", SetLastError=true)]
		public static extern int SHGetSpecialFolderPath(int hwndOwner, 
			System.Text.StringBuilder lpszPath, 
			uint nFolder, 
			int fCreate);


		/// <summary>
		/// stArg is the first command-line argument; Load checks it for "m" to start minimized. The
		/// tray icon object is created here but only placed in the tray by Load.
		/// </summary>
		public frmMain(string stArg)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			stSwitch = stArg;

			myNotifyIcon = new EvveRix.NotifyIcon.NotifyIcon();
			myRegistry = new EvveRix.Registry.Registry();
			myRegistration = new  EvveRix.Registration.Registration();

			// Clicking the tray icon shows the form again and brings it to the front.
			this.myNotifyIcon.Click += new System.EventHandler(this.myNotifyIcon_Click);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the base class is disposed; the tray icon is removed explicitly by the Exit
			// menu or by an allowed close.
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.myInputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.MainMenu = new System.Windows.Forms.MainMenu();
			this.mnuTools = new System.Windows.Forms.MenuItem();
			this.mnuToolsPing = new System.Windows.Forms.MenuItem();
			this.mnuToolsStop = new System.Windows.Forms.MenuItem();
			this.mnuToolsSeparator1 = new System.Windows.Forms.MenuItem();
			this.mnuToolsRegistration = new System.Windows.Forms.MenuItem();
			this.mnuToolsSeparator2 = new System.Windows.Forms.MenuItem();
			this.mnuToolsExit = new System.Windows.Forms.MenuItem();
			this.mnuHelp = new System.Windows.Forms.MenuItem();
			this.mnuHelpAbout = new System.Windows.Forms.MenuItem();
			this.myTabControl = new System.Windows.Forms.TabControl();
			this.tabStatus = new System.Windows.Forms.TabPage();
			this.lblServerDetails = new System.Windows.Forms.Label();
			this.panelServerDetails = new System.Windows.Forms.Panel();
			this.lblDeviceDetails = new System.Windows.Forms.Label();
			this.panelDeviceDetails = new System.Windows.Forms.Panel();
			this.lblHost = new System.Windows.Forms.Label();
			this.lblServer = new System.Windows.Forms.Label();
			this.lblHostLabel = new System.Windows.Forms.Label();
			this.lblServerLabel = new System.Windows.Forms.Label();
			this.lblDeviceName = new System.Windows.Forms.Label();
			this.lblDeviceIP = new System.Windows.Forms.Label();
			this.lblDeviceNameLabel = new System.Windows.Forms.Label();
			this.lblDeviceIPLabel = new System.Windows.Forms.Label();
			this.lblDays = new System.Windows.Forms.Label();
			this.lblRegistered = new System.Windows.Forms.Label();
			this.myProgressBar = new System.Windows.Forms.ProgressBar();
			this.myPanel = new System.Windows.Forms.Panel();
			this.lblStatus = new System.Windows.Forms.Label();
			this.btnPing = new System.Windows.Forms.Button();
			this.tabDetails = new System.Windows.Forms.TabPage();
			this.lblPingDetails = new System.Windows.Forms.Label();
			this.myListBox = new System.Windows.Forms.ListBox();
			this.tabOptions = new System.Windows.Forms.TabPage();
			this.panelAdvOptions = new System.Windows.Forms.Panel();
			this.lblAdvOptions = new System.Windows.Forms.Label();
			this.chkDisableAudio = new System.Windows.Forms.CheckBox();
			this.chkMinimize = new System.Windows.Forms.CheckBox();
			this.chkAllowClose = new System.Windows.Forms.CheckBox();
			this.myTimer = new System.Windows.Forms.Timer();
			this.tabPing = new System.Windows.Forms.TabPage();
			this.udTimeout = new System.Windows.Forms.NumericUpDown();
			this.lblTimeout = new System.Windows.Forms.Label();
			this.txtPort = new System.Windows.Forms.TextBox();
			this.lblPort = new System.Windows.Forms.Label();
			this.chkDialIfNotConnected = new System.Windows.Forms.CheckBox();
			this.panelPingOptions = new System.Windows.Forms.Panel();
			this.lblPingOptions = new System.Windows.Forms.Label();
			this.txtHost = new System.Windows.Forms.TextBox();
			this.lblCount = new System.Windows.Forms.Label();
			this.lblServerAddress = new System.Windows.Forms.Label();
			this.udCount = new System.Windows.Forms.NumericUpDown();
			this.panelDetailsButtons = new System.Windows.Forms.Panel();
			this.btnClear = new System.Windows.Forms.Button();
			this.mySaveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.btnSave = new System.Windows.Forms.Button();
			this.MainMenu.MenuItems.Add(this.mnuTools);
			this.MainMenu.MenuItems.Add(this.mnuHelp);
			this.mnuTools.MenuItems.Add(this.mnuToolsPing);
			this.mnuTools.MenuItems.Add(this.mnuToolsStop);
			this.mnuTools.MenuItems.Add(this.mnuToolsSeparator1);
			this.mnuTools.MenuItems.Add(this.mnuToolsRegistration);
			this.mnuTools.MenuItems.Add(this.mnuToolsSeparator2);
			this.mnuTools.MenuItems.Add(this.mnuToolsExit);
			this.mnuTools.Text = "&Tools";
			this.mnuToolsPing.Text = "&Ping Server";
			this.mnuToolsPing.Click += new System.EventHandler(this.btnPing_Click);
			this.mnuToolsStop.Enabled = false;
			this.mnuToolsStop.Text = "&Stop Ping";
			this.mnuToolsStop.Click += new System.EventHandler(this.mnuToolsStop_Click);
			this.mnuToolsSeparator1.Text = "-";
			this.mnuToolsRegistration.Text = "&Registration...";
			this.mnuToolsRegistration.Click += new System.EventHandler(this.mnuToolsRegistration_Click);
			this.mnuToolsSeparator2.Text = "-";
			this.mnuToolsExit.Text = "E&xit";
			this.mnuToolsExit.Click += new System.EventHandler(this.mnuToolsExit_Click);
			this.mnuHelp.MenuItems.Add(this.mnuHelpAbout);
			this.mnuHelp.Text = "&Help";
			this.mnuHelpAbout.Text = "&About myIP...";
			this.mnuHelpAbout.Click += new System.EventHandler(this.mnuHelpAbout_Click);
			this.myTabControl.Controls.Add(this.tabStatus);
			this.myTabControl.Controls.Add(this.tabDetails);
			this.myTabControl.Controls.Add(this.tabPing);
			this.myTabControl.Controls.Add(this.tabOptions);
			this.myTabControl.SelectedIndex = 0;
			this.myTabControl.Size = new System.Drawing.Size(314, 270);
			this.myTabControl.SelectedIndexChanged += new System.EventHandler(this.myTabControl_SelectedIndexChanged);
			this.tabStatus.Controls.Add(this.lblServerDetails);
			this.tabStatus.Controls.Add(this.panelServerDetails);
			this.tabStatus.Controls.Add(this.lblDeviceDetails);
			this.tabStatus.Controls.Add(this.panelDeviceDetails);
			this.tabStatus.Controls.Add(this.lblHost);
			this.tabStatus.Controls.Add(this.lblServer);
			this.tabStatus.Controls.Add(this.lblHostLabel);
			this.tabStatus.Controls.Add(this.lblServerLabel);
			this.tabStatus.Controls.Add(this.lblDeviceName);
			this.tabStatus.Controls.Add(this.lblDeviceIP);
			this.tabStatus.Controls.Add(this.lblDeviceNameLabel);
			this.tabStatus.Controls.Add(this.lblDeviceIPLabel);
			this.tabStatus.Controls.Add(this.lblDays);
			this.tabStatus.Controls.Add(this.lblRegistered);
			this.tabStatus.Controls.Add(this.myProgressBar);
			this.tabStatus.Controls.Add(this.myPanel);
			this.tabStatus.Controls.Add(this.btnPing);
			this.tabStatus.Location = new System.Drawing.Point(4, 4);
			this.tabStatus.Size = new System.Drawing.Size(306, 244);
			this.tabStatus.Text = "Status";
			this.lblServerDetails.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblServerDetails.Location = new System.Drawing.Point(4, 74);
			this.lblServerDetails.Size = new System.Drawing.Size(216, 16);
			this.lblServerDetails.Text = "Server Details";
			this.panelServerDetails.BackColor = System.Drawing.Color.Black;
			this.panelServerDetails.Location = new System.Drawing.Point(0, 92);
			this.panelServerDetails.Size = new System.Drawing.Size(320, 1);
			this.lblDeviceDetails.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblDeviceDetails.Location = new System.Drawing.Point(4, 6);
			this.lblDeviceDetails.Size = new System.Drawing.Size(216, 16);
			this.lblDeviceDetails.Text = "Device Details";
			this.panelDeviceDetails.BackColor = System.Drawing.Color.Black;
			this.panelDeviceDetails.Location = new System.Drawing.Point(0, 24);
			this.panelDeviceDetails.Size = new System.Drawing.Size(320, 1);
			this.lblHost.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblHost.Location = new System.Drawing.Point(88, 116);
			this.lblHost.Size = new System.Drawing.Size(146, 16);
			this.lblServer.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblServer.Location = new System.Drawing.Point(88, 100);
			this.lblServer.Size = new System.Drawing.Size(146, 16);
			this.lblHostLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblHostLabel.Location = new System.Drawing.Point(4, 116);
			this.lblHostLabel.Size = new System.Drawing.Size(80, 12);
			this.lblHostLabel.Text = "Server IP:";
			this.lblServerLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblServerLabel.Location = new System.Drawing.Point(4, 100);
			this.lblServerLabel.Size = new System.Drawing.Size(80, 12);
			this.lblServerLabel.Text = "Server Name:";
			this.lblDeviceName.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblDeviceName.Location = new System.Drawing.Point(88, 32);
			this.lblDeviceName.Size = new System.Drawing.Size(146, 16);
			this.lblDeviceName.Text = "unknown";
			this.lblDeviceIP.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblDeviceIP.Location = new System.Drawing.Point(88, 48);
			this.lblDeviceIP.Size = new System.Drawing.Size(146, 16);
			this.lblDeviceIP.Text = "unknown";
			this.lblDeviceNameLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblDeviceNameLabel.Location = new System.Drawing.Point(4, 32);
			this.lblDeviceNameLabel.Size = new System.Drawing.Size(80, 12);
			this.lblDeviceNameLabel.Text = "Device Name:";
			this.lblDeviceIPLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblDeviceIPLabel.Location = new System.Drawing.Point(4, 48);
			this.lblDeviceIPLabel.Size = new System.Drawing.Size(80, 12);
			this.lblDeviceIPLabel.Text = "Device IP:";
			this.lblDays.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.lblDays.Location = new System.Drawing.Point(4, 220);
			this.lblDays.Size = new System.Drawing.Size(232, 17);
			this.lblDays.Text = "Trial time remaining: 0 days";
			this.lblRegistered.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.lblRegistered.Location = new System.Drawing.Point(4, 204);
			this.lblRegistered.Size = new System.Drawing.Size(232, 17);
			this.lblRegistered.Text = "This software is Unregistered";
			this.myProgressBar.Location = new System.Drawing.Point(4, 164);
			this.myProgressBar.Size = new System.Drawing.Size(232, 24);
			this.myProgressBar.Visible = false;
			this.myPanel.BackColor = System.Drawing.Color.Gray;
			this.myPanel.Controls.Add(this.lblStatus);
			this.myPanel.Location = new System.Drawing.Point(88, 134);
			this.myPanel.Size = new System.Drawing.Size(146, 24);
			this.lblStatus.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblStatus.ForeColor = System.Drawing.Color.White;
			this.lblStatus.Location = new System.Drawing.Point(4, 4);
			this.lblStatus.Size = new System.Drawing.Size(140, 16);
			this.lblStatus.Text = "Server status unknown";
			this.btnPing.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.btnPing.Location = new System.Drawing.Point(4, 134);
			this.btnPing.Size = new System.Drawing.Size(80, 24);
			this.btnPing.Text = "Ping Server";
			this.btnPing.Click += new System.EventHandler(this.btnPing_Click);
			this.tabDetails.Controls.Add(this.panelDetailsButtons);
			this.tabDetails.Controls.Add(this.lblPingDetails);
			this.tabDetails.Controls.Add(this.myListBox);
			this.tabDetails.Location = new System.Drawing.Point(4, 4);
			this.tabDetails.Size = new System.Drawing.Size(306, 244);
			this.tabDetails.Text = "Details";
			this.lblPingDetails.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblPingDetails.Location = new System.Drawing.Point(4, 6);
			this.lblPingDetails.Size = new System.Drawing.Size(224, 16);
			this.lblPingDetails.Text = "Ping Details";
			this.myListBox.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.myListBox.Location = new System.Drawing.Point(4, 24);
			this.myListBox.Size = new System.Drawing.Size(232, 184);
			this.tabOptions.Controls.Add(this.panelAdvOptions);
			this.tabOptions.Controls.Add(this.lblAdvOptions);
			this.tabOptions.Controls.Add(this.chkDisableAudio);
			this.tabOptions.Controls.Add(this.chkMinimize);
			this.tabOptions.Controls.Add(this.chkAllowClose);
			this.tabOptions.Location = new System.Drawing.Point(4, 4);
			this.tabOptions.Size = new System.Drawing.Size(306, 244);
			this.tabOptions.Text = "Options";
			this.panelAdvOptions.BackColor = System.Drawing.Color.Black;
			this.panelAdvOptions.Location = new System.Drawing.Point(0, 24);
			this.panelAdvOptions.Size = new System.Drawing.Size(320, 1);
			this.lblAdvOptions.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblAdvOptions.Location = new System.Drawing.Point(4, 6);
			this.lblAdvOptions.Size = new System.Drawing.Size(216, 16);
			this.lblAdvOptions.Text = "Advanced Options";
			this.chkDisableAudio.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.chkDisableAudio.Location = new System.Drawing.Point(6, 32);
			this.chkDisableAudio.Size = new System.Drawing.Size(216, 16);
			this.chkDisableAudio.Text = "Disable audio notifications";
			this.chkDisableAudio.GotFocus += new System.EventHandler(this.hideInputPanel);
			this.chkDisableAudio.CheckStateChanged += new System.EventHandler(this.chkDisableAudio_CheckStateChanged);
			this.chkMinimize.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.chkMinimize.Location = new System.Drawing.Point(6, 72);
			this.chkMinimize.Size = new System.Drawing.Size(216, 16);
			this.chkMinimize.Text = "Minimize program after soft-reset";
			this.chkMinimize.GotFocus += new System.EventHandler(this.hideInputPanel);
			this.chkMinimize.CheckStateChanged += new System.EventHandler(this.chkMinimize_CheckStateChanged);
			this.chkAllowClose.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.chkAllowClose.Location = new System.Drawing.Point(6, 52);
			this.chkAllowClose.Size = new System.Drawing.Size(224, 16);
			this.chkAllowClose.Text = "Allow operating system to close program";
			this.chkAllowClose.GotFocus += new System.EventHandler(this.hideInputPanel);
			this.chkAllowClose.CheckStateChanged += new System.EventHandler(this.chkAllowClose_CheckStateChanged);
			this.myTimer.Enabled = true;
			this.myTimer.Interval = 1000;
			this.myTimer.Tick += new System.EventHandler(this.myTimer_Tick);
			this.tabPing.Controls.Add(this.udTimeout);
			this.tabPing.Controls.Add(this.lblTimeout);
			this.tabPing.Controls.Add(this.txtPort);
			this.tabPing.Controls.Add(this.lblPort);
			this.tabPing.Controls.Add(this.chkDialIfNotConnected);
			this.tabPing.Controls.Add(this.panelPingOptions);
			this.tabPing.Controls.Add(this.lblPingOptions);
			this.tabPing.Controls.Add(this.txtHost);
			this.tabPing.Controls.Add(this.lblCount);
			this.tabPing.Controls.Add(this.lblServerAddress);
			this.tabPing.Controls.Add(this.udCount);
			this.tabPing.Location = new System.Drawing.Point(4, 4);
			this.tabPing.Size = new System.Drawing.Size(306, 244);
			this.tabPing.Text = "Ping";
			this.udTimeout.Location = new System.Drawing.Point(88, 72);
			this.udTimeout.Minimum = new System.Decimal(new int[] {1, 0, 0, 0});
			this.udTimeout.Size = new System.Drawing.Size(48, 21);
			this.udTimeout.Value = new System.Decimal(new int[] {3, 0, 0, 0});
			this.udTimeout.GotFocus += new System.EventHandler(this.hideInputPanel);
			this.udTimeout.TextChanged += new System.EventHandler(this.udTimeout_ValueChanged);
			this.lblTimeout.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblTimeout.Location = new System.Drawing.Point(4, 74);
			this.lblTimeout.Size = new System.Drawing.Size(80, 16);
			this.lblTimeout.Text = "Timeout (secs):";
			this.txtPort.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.txtPort.Location = new System.Drawing.Point(200, 48);
			this.txtPort.Size = new System.Drawing.Size(32, 20);
			this.txtPort.Text = "80";
			this.txtPort.GotFocus += new System.EventHandler(this.popInputPanel);
			this.txtPort.TextChanged += new System.EventHandler(this.txtPort_TextChanged);
			this.lblPort.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblPort.Location = new System.Drawing.Point(200, 32);
			this.lblPort.Size = new System.Drawing.Size(32, 16);
			this.lblPort.Text = "Port:";
			this.chkDialIfNotConnected.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.chkDialIfNotConnected.Location = new System.Drawing.Point(6, 96);
			this.chkDialIfNotConnected.Size = new System.Drawing.Size(122, 16);
			this.chkDialIfNotConnected.Text = "Dial if not connected";
			this.chkDialIfNotConnected.GotFocus += new System.EventHandler(this.hideInputPanel);
			this.chkDialIfNotConnected.CheckStateChanged += new System.EventHandler(this.chkDialIfNotConnected_CheckStateChanged);
			this.panelPingOptions.BackColor = System.Drawing.Color.Black;
			this.panelPingOptions.Location = new System.Drawing.Point(0, 24);
			this.panelPingOptions.Size = new System.Drawing.Size(320, 1);
			this.lblPingOptions.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.lblPingOptions.Location = new System.Drawing.Point(4, 6);
			this.lblPingOptions.Size = new System.Drawing.Size(224, 16);
			this.lblPingOptions.Text = "Ping Options";
			this.txtHost.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.txtHost.Location = new System.Drawing.Point(4, 48);
			this.txtHost.Size = new System.Drawing.Size(192, 20);
			this.txtHost.Text = "www.google.co.uk";
			this.txtHost.GotFocus += new System.EventHandler(this.popInputPanel);
			this.txtHost.TextChanged += new System.EventHandler(this.txtHost_TextChanged);
			this.lblCount.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblCount.Location = new System.Drawing.Point(116, 74);
			this.lblCount.Size = new System.Drawing.Size(64, 16);
			this.lblCount.Text = "Count:";
			this.lblCount.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lblServerAddress.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.lblServerAddress.Location = new System.Drawing.Point(4, 32);
			this.lblServerAddress.Size = new System.Drawing.Size(84, 16);
			this.lblServerAddress.Text = "Server Address:";
			this.udCount.Location = new System.Drawing.Point(184, 72);
			this.udCount.Minimum = new System.Decimal(new int[] {1, 0, 0, 0});
			this.udCount.Size = new System.Drawing.Size(48, 21);
			this.udCount.Value = new System.Decimal(new int[] {4, 0, 0, 0});
			this.udCount.GotFocus += new System.EventHandler(this.hideInputPanel);
			this.udCount.TextChanged += new System.EventHandler(this.udCount_ValueChanged);
			this.panelDetailsButtons.Controls.Add(this.btnSave);
			this.panelDetailsButtons.Controls.Add(this.btnClear);
			this.panelDetailsButtons.Location = new System.Drawing.Point(8, 212);
			this.panelDetailsButtons.Size = new System.Drawing.Size(224, 24);
			this.btnClear.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.btnClear.Location = new System.Drawing.Point(116, 0);
			this.btnClear.Size = new System.Drawing.Size(64, 24);
			this.btnClear.Text = "Clear";
			this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			this.mySaveFileDialog.FileName = "ping.txt";
			this.mySaveFileDialog.Filter = "TXT files|*.txt";
			this.btnSave.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.btnSave.Location = new System.Drawing.Point(44, 0);
			this.btnSave.Size = new System.Drawing.Size(64, 24);
			this.btnSave.Text = "Save";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			this.ClientSize = new System.Drawing.Size(314, 265);
			this.Controls.Add(this.myTabControl);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular);
			this.Menu = this.MainMenu;
			this.Text = myAppName;
			this.Resize += new System.EventHandler(this.frmMain_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.Activated += new System.EventHandler(this.frmMain_Activated);
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[MTAThread]
		static void Main(string[] stArgArray) 
		{
			// Only the first argument is used; with no arguments the switch is the empty string
			// and Load does not minimize.
			string stArg;
			stArg = "";
			if (stArgArray.Length != 0) {
				stArg = stArgArray[0];
			}

			/* First, test if an instance of this app is already running; if it is, set that app to the foreground and exit */

			const string myClass = null;           /* Must use this "magic" parm to find any app */
			// A running instance is detected by a top-level window titled myAppName, which
			// InitializeComponent sets as this form's Text.
			IntPtr ptrFindWindow = FindWindow(myClass, myAppName);     /* MY APP */
			if (ptrFindWindow == IntPtr.Zero) /* If there are no instances of myApp running... */
			{
				/* Do program initializations. */
				try
				{
					// An exception from the form ends the process with its trace on the error
					// output.
					System.Windows.Forms.Application.Run(new frmMain(stArg));
				}
				catch (Exception ex)
				{
					// Exceptions that escape the message loop are written to the error output and
					// the process ends normally.
					Console.Error.WriteLine(ex);
				}
			}
			else                                        /* else there's already an instance running, so */
			{
				// A second launch only brings the existing window forward and then returns; its
				// command-line switch is discarded.
				SetForegroundWindow(ptrFindWindow);
			}
		}

		/// <summary>
		/// Makes the form visible first so the window found by its title can be brought to the
		/// foreground.
		/// </summary>
		private void myNotifyIcon_Click(object sender, System.EventArgs e)
		{
			const string myClass = null;           /* Must use this "magic" parm to find any app */
			IntPtr ptrFindWindow = FindWindow(myClass, myAppName);   /* Find any instances of myApp */

			this.Visible = true;
			SetForegroundWindow(ptrFindWindow);
		}

		/// <summary>
		/// Shows the soft input panel; wired to the GotFocus of the host and port text boxes.
		/// </summary>
		private void popInputPanel(object sender, System.EventArgs e)
		{
			myInputPanel.Enabled = true;
		}

		/// <summary>
		/// Hides the soft input panel; wired to the GotFocus of the check boxes and numeric fields,
		/// which need no typing.
		/// </summary>
		private void hideInputPanel(object sender, System.EventArgs e)
		{
			myInputPanel.Enabled = false;
		}

		/// <summary>
		/// Licence and status check, run on each activation and by the timer once a second while
		/// licensed and idle. It reads the trial date and registration code, decides boLicensed,
		/// enables or disables the ping controls, shows the device name and IP, and reapplies the
		/// layout. boThreadRunning is held for the whole pass so no ping can start and the timer
		/// does not re-enter it.
		/// </summary>
		private void frmMain_Activated(object sender, System.EventArgs e)
		{
			uint uiHC;
			uiHC = 0;

			if (boThreadRunning == false)
			{
				boThreadRunning = true;
				// Cleared at the start of every pass so the result is always worked out again from
				// the registry.
				boLicensed = false;

				
				/* Get the trial date from the Registry */
				uiHC = myRegistry.OpenKey("HKCR", stRegKey);      
				// OpenKey returns 0 when the key is absent.
				if (uiHC != 0)                              // If the Key exists...
				{
					stDate = myRegistry.ReadString(uiHC, "Default");
				}
				else											//create an empty key
				{
					// On first run the key is created with no date; stDate stays empty, so the
					// trial block below stamps today's date into it.
					myRegistry.CreateKey("HKCR", stRegKey);
					stDate = "";
				}
				myRegistry.CloseKey(uiHC);

				/* Get the Registration key */
				uiHC = myRegistry.OpenKey("HKLM", stAppKey);      
				if (uiHC != 0)                              // If the Key exists...
				{
					stRegistration = myRegistry.ReadString(uiHC, "Registration");
				}
				myRegistry.CloseKey(uiHC);

				/* Unscramble the registration code */
				if (stRegistration != "")
				{
					try
					{
						string BackIn;
						string BackIn2;
						// The first myApp.Length (9) characters of the unhashed text are compared
						// ignoring case, so any text that follows is ignored and a shorter result
						// never matches.
						BackIn = myRegistration.UnHash(stRegistration);
						BackIn2 = myApp;
						int b = string.Compare(BackIn2, 0, BackIn, 0, BackIn2.Length, true, CultureInfo.InvariantCulture);
						if (b == 0)
						{
							// A registered copy hides both trial labels and turns the ping
							// controls and device details on.
							lblRegistered.Text = "This software is Registered";
							lblRegistered.Visible = false;
							lblDays.Visible = false;
							btnPing.Enabled = true;
							mnuToolsPing.Enabled = true;
							lblDeviceIP.Visible = true;
							lblDeviceName.Visible = true;
							boLicensed = true;
						}
						else
						{
							lblRegistered.Text = "This software is Unregistered";
						}
					}
					catch
					{
						// Any exception while unhashing is treated as an unregistered copy.
						lblRegistered.Text = "This software is Unregistered";
					}

				}


				/* If not registered... */
				if (boLicensed == false)
				{
					try
					{
						lblRegistered.Visible = true;
						lblDays.Visible = true;

						// A non-empty stDate means a start date has already been stamped, so the
						// remaining trial days are counted from it.
						if (stDate != "") // then trial or registration period has been made...
						{
							/* Unscramble the date */
							string stBackIn;
							stBackIn = myRegistration.UnHash(stDate);
							DateTime dDateIn;
							// The unhashed text must be a date that Convert.ToDateTime accepts;
							// any other text throws and the catch below treats the trial as over.
							dDateIn = Convert.ToDateTime(stBackIn);

							/* Get the current date and time */
							DateTime dToday;
							// Round-tripping today through its short date string gives midnight,
							// so the difference is whole days.
							dToday = Convert.ToDateTime(DateTime.Today.ToShortDateString());

							/* Calculate the difference between the captured date and today's date */
							TimeSpan dDiff;
							// Example: stamped on the 10th and checked on the 20th gives 10 days
							// and "5 days" remaining; on day 15 the copy is still licensed with 0
							// days shown, and on day 16 it expires.
							dDiff = dToday.Subtract(dDateIn);
							/* Display the number of days diffenence in a label */
							if (dDiff.Days > 15)
							{
								/* Trial period is expired */
								lblDays.Text = "Trial time remaining: 0 days";
								// Expiry turns off both ways of starting a ping and hides the
								// device details.
								btnPing.Enabled = false;
								mnuToolsPing.Enabled = false;
								lblDeviceName.Visible = false;
								lblDeviceIP.Visible = false;
								boLicensed = false;
							}
							else
							{
								/* Calc the time remaining */
								lblDays.Text = "Trial time remaining: " + Convert.ToString(15 - dDiff.Days) + " days";
								boLicensed = true;
							}

						}
						else // trial or registration date not been set
						{
							string stDateToday;
							string stCode;

							stDateToday = DateTime.Today.ToShortDateString();
							// The date is stored hashed, in the same form that UnHash reverses
							// above.
							stCode = myRegistration.Hash(stDateToday);

							uiHC = 0;
							uiHC = myRegistry.OpenKey("HKCR", stRegKey);                                          
							// The first run counts as licensed even when the key cannot be opened
							// and no date gets written.
							boLicensed = true;
                            
							if (uiHC != 0)                              // If the Key exists...
							{
								myRegistry.WriteString(uiHC, "Default", "REG_SZ", stCode);
								myRegistry.CloseKey(uiHC);
							}
						} 
					}
					catch
					{
						// Any failure in the trial branch, such as an unreadable stored date,
						// leaves the copy locked as expired.
						lblDays.Text = "Trial time remaining: 0 days";
						btnPing.Enabled = false;
						mnuToolsPing.Enabled = false;
						lblDeviceName.Visible = false;
						lblDeviceIP.Visible = false;
						boLicensed = false;
					}
				}

				// The device name comes from the Name value under HKLM\Ident.
				uiHC = myRegistry.OpenKey("HKLM", "\\Ident");                                          
				if (uiHC != 0)                              // If the Key exists...
				{
					string stDeviceName;
					stDeviceName = myRegistry.ReadString(uiHC, "Name");
					lblDeviceName.Text = stDeviceName;
					// The device name is read from \Ident and resolved. The first address found is
					// shown as the device IP; a name that does not resolve leaves the IP as it was.
					try
					{
						IPHostEntry myHost = Dns.GetHostByName(stDeviceName);
						IPAddress ip = myHost.AddressList[0];
						lblDeviceIP.Text = ip.ToString();
					}
					catch
					{
					}
				}
				myRegistry.CloseKey(uiHC);

				// Resize
				frmMain_Resize(null, null);
				
				// Released only after the layout pass, so a ping click that arrives during the
				// check is ignored.
				boThreadRunning = false;
			}
		}

		/// <summary>
		/// Puts the icon in the tray, then loads the saved settings into fields and controls, using
		/// defaults where a value is empty or 0. Setting Text or Checked on a control here can
		/// raise its change handler, which writes the value straight back to the registry. When the
		/// settings key is missing, the fields keep their initial values and the controls keep
		/// their designer values.
		/// </summary>
		private void frmMain_Load(object sender, System.EventArgs e)
		{
			boThreadRunning = false;

			// The icon is removed again by the Exit menu and by an allowed close, so it does not
			// stay in the tray.
			myNotifyIcon.Add();

			/* Get application path */
			stAppPath = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;

			/* Get INI details */
			uint uiHC;
			uiHC = 0;
			uiHC = myRegistry.OpenKey("HKLM", stAppKey);                                          

			if (uiHC != 0)                              // If the Key exists...
			{
				/* Server name/IP */
				stServer = myRegistry.ReadString(uiHC, "Server");
				// An empty Server value falls back to the default host.
				if (stServer.Length == 0)
				{
					stServer = "www.google.co.uk";
				}
				txtHost.Text = stServer;
				lblServer.Text = stServer;

				/* Port */
				stPort = myRegistry.ReadString(uiHC, "Port");
				if (stPort.Length == 0)
				{
					stPort = "80";
				}
				txtPort.Text = stPort;

				/* Count */
				inCount = myRegistry.ReadDWord(uiHC, "Count");
				// A stored 0 counts as unset, so Count defaults to 4 and Timeout to 3; a zero can
				// never be kept.
				if (inCount == 0)
				{
					inCount = 4;
				}
				udCount.Text = inCount.ToString();

				/* Timeout */
				inTimeout = myRegistry.ReadDWord(uiHC, "Timeout");
				if (inTimeout == 0)
				{
					inTimeout = 3;
				}
				udTimeout.Text = inTimeout.ToString();
								
				/* Dialing if not connected */
				inNoDial = myRegistry.ReadDWord(uiHC, "NoDial");	
				// The registry holds the negative, NoDial: 1 unchecks "Dial if not connected", and
				// any other value, including a missing one, checks it.
				if (inNoDial == 1)
				{
					chkDialIfNotConnected.Checked = false;
				}
				else
				{
					chkDialIfNotConnected.Checked = true;
				}

				/* Closable app */
				inAllowClose = myRegistry.ReadDWord(uiHC, "AllowClose");	
				if (inAllowClose == 1)
				{
					chkAllowClose.Checked = true;
				}
				else
				{
					chkAllowClose.Checked = false;
				}

				/* Minimzable app */
				inNoMinimize = myRegistry.ReadDWord(uiHC, "NoMinimize");	
				// NoMinimize is also inverted: 1 rewrites the Startup shortcut without the "m"
				// switch, and any other value adds it.
				if (inNoMinimize == 1)
				{
					chkMinimize.Checked = false;
					myDisableMinimize();
				}
				else
				{
					chkMinimize.Checked = true;
					myEnableMinimize();
				}

				/* Audible notification */
				inDisableAudio = myRegistry.ReadDWord(uiHC, "DisableAudio");	
				if (inDisableAudio == 1)
				{
					chkDisableAudio.Checked = true;
				}
				else
				{
					chkDisableAudio.Checked = false;
				}

				/* Disable Registration Menu */
				inDisableRegistration = myRegistry.ReadDWord(uiHC, "DisableRegistration");

				/* Disable Exit Menu */
				inDisableExit = myRegistry.ReadDWord(uiHC, "DisableExit");	

				/* Disable About Menu */
				inDisableAbout = myRegistry.ReadDWord(uiHC, "DisableAbout");

				/* Set the menus */
				if (Convert.ToBoolean(inDisableRegistration))
				{
					mnuToolsRegistration.Enabled = false;
				}
				else
				{
					mnuToolsRegistration.Enabled = true;
				}
				if (Convert.ToBoolean(inDisableExit))
				{
					mnuToolsExit.Enabled = false;
				}
				else
				{
					mnuToolsExit.Enabled = true;
				}
				if (Convert.ToBoolean(inDisableAbout))
				{
					mnuHelpAbout.Enabled = false;
				}
				else
				{
					mnuHelpAbout.Enabled = true;
				}                
			}
			myRegistry.CloseKey(uiHC);

			/* Minimize app if specified at the command line */
			if (stSwitch == "m")
			{
				const string myClass = null;           /* Must use this "magic" parm to find any app */
				IntPtr ptrFindWindow = FindWindow(myClass, myAppName);     /* MY APP */
				ShowWindow(ptrFindWindow, SW_MINIMIZE);

			}
		}

		/// <summary>
		/// Shared by the Ping button and the Tools &gt; Ping Server menu; it does nothing while the
		/// activation check or a ping is running, or when the copy is not licensed.
		/// </summary>
		private void btnPing_Click(object sender, System.EventArgs e)
		{
			if (boThreadRunning == false)
			{
				if (boLicensed == true)
				{
					/* Disable controls and begin pinging */
					myPingThread();
				}
			}

		}

		/// <summary>
		/// Must run on the UI thread: it sets boThreadRunning and clears boStopPing before the
		/// worker starts, so the timer and further clicks skip their work from that point on.
		/// </summary>
		private void myPingThread()
		{
			/* Indicate a thread is running */
			boThreadRunning = true;

			/* Make sure the 'stop' flag is reset to false */
			boStopPing = false;

			/* Disable controls */
			myDisableControls();

			/* Starts the new thread */
			System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(myPing));
			thread.Start();
		}

		/// <summary>
		/// Runs on the UI thread through Invoke from the worker's finally block; when not licensed
		/// the controls stay disabled.
		/// </summary>
		private void myReEnableControls(object sender, System.EventArgs e)
		{
			if (boLicensed == true)
			{
				/* Delegate for controls to be re-enabled after the thread 'returns' */
				btnPing.Enabled = true;
				mnuToolsPing.Enabled = true;
				mnuToolsStop.Enabled = false;
				mnuToolsExit.Enabled = true;
				myProgressBar.Visible = false;
				txtHost.Enabled = true;
				txtPort.Enabled = true;
				udTimeout.Enabled = true;
				udCount.Enabled = true;
				chkDialIfNotConnected.Enabled = true;
				chkDisableAudio.Enabled = true;
				chkAllowClose.Enabled = true;
				chkMinimize.Enabled = true;
			}
		}

		/// <summary>
		/// Locks the ping inputs and options so the worker's settings cannot change mid-run; Stop
		/// is the only action left enabled.
		/// </summary>
		private void myDisableControls()
		{
			/* Disable all controls while pinging thread executes */
			btnPing.Enabled = false;
			mnuToolsPing.Enabled = false;
			mnuToolsStop.Enabled = true;
			myProgressBar.Value = 0;
			myProgressBar.Visible = true;
			mnuToolsExit.Enabled = false;
			txtHost.Enabled = false;
			txtPort.Enabled = false;
			udTimeout.Enabled = false;
			udCount.Enabled = false;
			chkDialIfNotConnected.Enabled = false;
			chkDisableAudio.Enabled = false;
			chkAllowClose.Enabled = false;
			chkMinimize.Enabled = false;
		}

		/// <summary>
		/// Selecting the last item scrolls the list so the newest line is in view.
		/// </summary>
		private void myAddToListBox(object sender, System.EventArgs e)
		{
			/* Delegate to add the current message to the list */
			myListBox.Items.Add(Message);// add msg to listview
			myListBox.SelectedIndex = myListBox.Items.Count-1; // scroll to bottom
		}

		private void myUpdateStatus(object sender, System.EventArgs e)
		{
			/* Delegate to update status of Currently pinging label */
			lblStatus.Text = Message;
		}
		
		private void myPanelGreen(object sender, System.EventArgs e)
		{
			/* Delegate to change the colour of the panel to green */
			myPanel.BackColor = System.Drawing.Color.Green;
			lblStatus.ForeColor = System.Drawing.Color.White;
		}

		private void myPanelGrey(object sender, System.EventArgs e)
		{
			/* Delegate to change the colour of the panel to grey */
			myPanel.BackColor = System.Drawing.Color.Gray;
			lblStatus.ForeColor = System.Drawing.Color.White;
		}

		private void myPanelAmber(object sender, System.EventArgs e)
		{
			/* Delegate to change the colour of the panel to orange */
			myPanel.BackColor = System.Drawing.Color.DarkOrange;
			lblStatus.ForeColor = System.Drawing.Color.White;
		}
		
		private void myPanelRed(object sender, System.EventArgs e)
		{
			/* Delegate to change the colour of the panel to red */
			myPanel.BackColor = System.Drawing.Color.Red;
			lblStatus.ForeColor = System.Drawing.Color.White;
		}


		/// <summary>
		/// Message must hold an integer string inside the bar's range, which by default is 0 to
		/// 100; other text throws inside the Invoke.
		/// </summary>
		public void myProgressBarUpdate(object sender, System.EventArgs e)
		{
			/* Delegate to increase progress bar as it pings */      
			myProgressBar.Value = Convert.ToInt32(Message);
		}

		/// <summary>
		/// Shows the address that is actually pinged, whether it was typed in or resolved.
		/// </summary>
		private void myUpdateHostLabel(object sender, System.EventArgs e)
		{
			/* Delegate to update the host label as it becomes available */
			lblHost.Text = Message;
		}

		/// <summary>
		/// Worker body. It optionally "dials" with an HTTP request, resolves the server, sends
		/// Count echo requests, and when at least one reply comes back tries a TCP connect to the
		/// port. The panel turns red on a failed lookup or ping, amber when the ping works but the
		/// port does not, green when the port connects, and grey on cancel. boStopPing is checked
		/// between stages. The finally block runs on every exit, including the early returns.
		/// </summary>
		private void myPing()
		{
			/* Indicate a thread is running */
			boThreadRunning = true;

			int nReplies;
			nReplies = 0;
            
			string stIpAddress = "";

			try
			{
				// The panel is reset to grey first so a colour left over from an earlier run is
				// not shown during this one.
				this.myPanel.Invoke(new System.EventHandler(this.myPanelGrey));

				if (boStopPing == true)
				{
					Message = "Ping Cancelled!";
					this.lblStatus.Invoke(new System.EventHandler(this.myUpdateStatus));
					this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
					this.myPanel.Invoke(new System.EventHandler(this.myPanelGrey));
				}
				else
				{ 
 
					/* If allowed to dial... */
					if (inNoDial == 0)
					{
						/* Dial */
						Message = "Dialling...";
						this.lblStatus.Invoke(new System.EventHandler(this.myUpdateStatus));
						this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
						if (boStopPing == true)
						{
							Message = "Ping Cancelled!";
							this.lblStatus.Invoke(new System.EventHandler(this.myUpdateStatus));
							this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
							this.myPanel.Invoke(new System.EventHandler(this.myPanelGrey));
							return;
						}


						try
						{
							// Makes an HTTP request to the server only to bring up a connection;
							// the response is closed unread and any error is ignored.
							// HttpWebRequest.Timeout is in milliseconds, so this is 10 ms.
							HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://" + stServer);
							req.Timeout = 10 ;
							HttpWebResponse resp = (HttpWebResponse) req.GetResponse();
							resp.Close();
						}
						catch
						{
						}  
					}

					if (boStopPing == true)
					{
						Message = "Ping Cancelled!";
						this.lblStatus.Invoke(new System.EventHandler(this.myUpdateStatus));
						this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
						this.myPanel.Invoke(new System.EventHandler(this.myPanelGrey));
					}
					else
					{
						/* Test if numeric IP address, else resolve from DNS */

						string stNameOrIPAddress;
						// stServer is read here and again at the TCP connect; the host box is
						// disabled during the run, so it cannot change in between.
						stNameOrIPAddress = stServer;
						IPHostEntry host = null;
						IPAddress ipTest = null;
						uint IPaddress = 0;
						try
						{
							/* Test if numeric IP address */
							ipTest = IPAddress.Parse(stNameOrIPAddress);
							// For IPv4, IPAddress.Address holds the four bytes in network order in
							// its low 32 bits, which is the form IcmpSendEcho takes.
							IPaddress = (uint) ipTest.Address;
							stIpAddress = stNameOrIPAddress;
						}
						catch
						{
							try
							{
								/* Resolve IP...*/
								Message = "Resolving...";
								this.lblStatus.Invoke(new System.EventHandler(this.myUpdateStatus));
								/* Resolve IP address from DNS */
								Message = "Resolving '" + stNameOrIPAddress + "'...";
								this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
								// Only the first address returned by DNS is pinged.
								host = Dns.GetHostByName(stNameOrIPAddress); 
								IPaddress = (uint) host.AddressList[0].Address;
								stIpAddress = host.AddressList[0].ToString();
							}
							catch
							{
								// A failed lookup plays the failure sound and ends the worker with
								// a red panel.
								mySoundFail();
								/* Could not resolve */
								Message = "Error: Could not resolve!";
								this.lblStatus.Invoke(new System.EventHandler(this.myUpdateStatus));
								this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
								this.myPanel.Invoke(new System.EventHandler(this.myPanelRed));
								return;
							}
						}

						if (boStopPing == true)
						{
							Message = "Ping Cancelled!";
							this.lblStatus.Invoke(new System.EventHandler(this.myUpdateStatus));
							this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
							this.myPanel.Invoke(new System.EventHandler(this.myPanelGrey));
						}
						else
						{
							/* Resolved IP...*/
                        
							/* Attempting to ping server */
							Message = "Connecting...";
							this.lblStatus.Invoke(new System.EventHandler(this.myUpdateStatus));
							Message = "Connecting [" + stIpAddress + "]...";
							this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));

							Message = stIpAddress;
							this.lblHost.Invoke(new System.EventHandler(this.myUpdateHostLabel));
							// The echo payload is 64 zero bytes.
							byte [] SendData =  System.Text.ASCIIEncoding.ASCII.GetBytes(new string('\0', 64));
							ICMP_ECHO_REPLY EchoReply = new ICMP_ECHO_REPLY(255);
							EchoReply.DataSize = 255;
							// The native buffer allocated here is freed with LocalFree once the
							// loop ends.
							EchoReply.Data = LocalAlloc(LMEM_ZEROINIT, EchoReply.DataSize);

							IntPtr hIP = IcmpCreateFile();

							int nIterations;
							nIterations = 0;

							int progBarIncreaseStep;
							// One step per echo plus one spare, left for the port check. Example:
							// Count 4 gives 100 / 5 = 20, so the bar shows 20, 40, 60, 80, and 100
							// only when the port connects; Count 1 gives 50, and Count 100 gives
							// 0, leaving the bar at 0.
							progBarIncreaseStep = 100 / (Convert.ToInt32(udCount.Value) + 1);

							/* Ping x number of times, based on user's 'Count' choice */
							for (nIterations = 0; nIterations < udCount.Value; nIterations++)
							{
								if (boStopPing == false)
								{
									// When dialing is allowed, the HTTP request is repeated before
									// every echo.
									if (inNoDial == 0)
									{
										try
										{
											/* Dial */
											HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://" + stServer);
											req.Timeout = 10 ;
											HttpWebResponse resp = (HttpWebResponse) req.GetResponse();
											resp.Close();
										}
										catch
										{
										}  
									}

									/* Update progress bar */
									Message = ((nIterations+1)*progBarIncreaseStep).ToString();
									myProgressBar.Invoke(new System.EventHandler(this.myProgressBarUpdate));

									// The timeout setting is in seconds and IcmpSendEcho takes
									// milliseconds; 3 becomes 3000. The loop bound reads
									// udCount.Value directly rather than inCount.
									uint dwStatus = IcmpSendEcho(hIP, IPaddress, SendData, (Int16) SendData.Length, System.IntPtr.Zero, EchoReply._Data, EchoReply._Data.Length, inTimeout * 1000);
									int Err;
									Err = 0;
									if (dwStatus == 0)
									Err = GetLastError();

									// GetLastError is read only when IcmpSendEcho returned 0;
									// otherwise Err stays 0 and the iteration counts as a reply.
									// Any failure code is logged as no reply.
									if (Err == 0)
									{
										// Reply details are read from the reply object that
										// IcmpSendEcho filled through its _Data array.
										nReplies = nReplies + 1;
										Message = String.Format("Reply: bytes={0} time={1}ms TTL={2}",  EchoReply.DataSize, EchoReply.RoundTripTime, EchoReply.Ttl);
										this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
									}
									else
									{
										Message = "Reply: timed out";
										this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
									}

									/* Half second delay */
									System.Threading.Thread.Sleep(500);
								}
								else // boStopPing == true
								{
									// Pushing the counter to the count ends the loop after the
									// increment instead of idling through the remaining passes.
									nIterations = Convert.ToInt32(udCount.Value);
								}
							}
							IcmpCloseHandle(hIP);
							LocalFree(EchoReply.Data);

							if (boStopPing == true)
							{
								Message = "Ping Cancelled!";
								this.lblStatus.Invoke(new System.EventHandler(this.myUpdateStatus));
								this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
								this.myPanel.Invoke(new System.EventHandler(this.myPanelGrey));
							}
							else
							{
								/* Was the ping successful? */
								if (nReplies > 0)
								{
									Message = "Server pinged!";
									this.lblStatus.Invoke(new System.EventHandler(this.myUpdateStatus));
									this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
									this.myPanel.Invoke(new System.EventHandler(this.myPanelAmber));
								}
								else
								{
									mySoundFail();
									Message = "Error: Server ping failed!";
									this.lblStatus.Invoke(new System.EventHandler(this.myUpdateStatus));
									this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
									this.myPanel.Invoke(new System.EventHandler(this.myPanelRed));
								}
							

								// Cancel is checked again so a Stop pressed during the last echo
								// skips the port check.
								if (boStopPing == true)
								{
									Message = "Ping Cancelled!";
									this.lblStatus.Invoke(new System.EventHandler(this.myUpdateStatus));
									this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
									this.myPanel.Invoke(new System.EventHandler(this.myPanelGrey));
								}
								else 
								{
									if (nReplies > 0)
									{

										// Empty messages add blank separator lines around the
										// port-check part of the log.
										Message = "";
										this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));

										/* Attempting port connection */
                        
										Message = "Checking port...";
										this.lblStatus.Invoke(new System.EventHandler(this.myUpdateStatus));
										Message = "Checking port [" + stPort + "]...";
										this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
                        
										TcpClient client = new TcpClient();
										try
										{
											Message = "Connecting...";
											this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));

											// Connects by host name, not by the resolved address;
											// a port text that is not a number throws and is
											// reported as "Port not reachable!".
											client.Connect( stServer, Convert.ToInt32(stPort));

											if (boStopPing == true)
											{
												Message = "Ping Cancelled!";
												this.lblStatus.Invoke(new System.EventHandler(this.myUpdateStatus));
												this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
												this.myPanel.Invoke(new System.EventHandler(this.myPanelGrey));
												return;
											}

											// Get a client stream for reading and writing. 
											client.GetStream(); 

											// 100 fills the progress bar, which only happens when
											// the port connects.
											Message = System.Convert.ToString(100);
											myProgressBar.Invoke(new System.EventHandler(this.myProgressBarUpdate));
											mySoundSuccess();
											Message = "Server is reachable!";
											this.lblStatus.Invoke(new System.EventHandler(this.myUpdateStatus));
											this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
											this.myPanel.Invoke(new System.EventHandler(this.myPanelGreen));
										}
										catch 
										{
											mySoundFail();
											Message = "Port not reachable!";
											this.lblStatus.Invoke(new System.EventHandler(this.myUpdateStatus));
											Message = "Error: Server port not reachable!";
											this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
											this.myPanel.Invoke(new System.EventHandler(this.myPanelAmber));
										}
										finally
										{
											// The client is closed whether or not the connect
											// succeeded.
											client.Close();
										}
										Message = "";
										this.myListBox.Invoke(new System.EventHandler(this.myAddToListBox));
									}
								}
							}
						}
					}
				}
			}
			finally
			{
				// Controls are re-enabled through the form's Invoke because this block runs on the
				// worker thread.
				if (boLicensed == true)
				{
					/* Re-enable controls */
					this.Invoke(new System.EventHandler(this.myReEnableControls));
				}

				// Cleared last, so the timer's licence check resumes only after the UI has been
				// restored.
				boThreadRunning = false;
			}
		}

		private void mnuToolsExit_Click(object sender, System.EventArgs e)
		{
			myNotifyIcon.Remove();
			// The tray icon is removed before exit so it does not stay after the process ends.
			// Mono's Application.Exit raises Closing, which the handheld's did not: leave it out.
			this.Closing -= new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
			Application.Exit(); 
		}

		private void mnuToolsRegistration_Click(object sender, System.EventArgs e)
		{
			// Each click opens a new modeless window; nothing stops several being open at once.
			Form frmNew = new frmRegistration();
			frmNew.Show();
		}

		private void mnuHelpAbout_Click(object sender, System.EventArgs e)
		{
			Form frmNew = new frmAbout();
			frmNew.Show();
		}

		/// <summary>
		/// Close requests are always cancelled unless AllowClose is set, so the form stays open;
		/// the Exit menu detaches this handler to get out.
		/// </summary>
		private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			/* If the already registered prog setting has been set to allow the end user to terminate the app, then allow app to close */
			e.Cancel = true;
			if (Convert.ToBoolean(inAllowClose))
			{
				// An allowed close removes the tray icon first so it does not outlive the process.
				myNotifyIcon.Remove();
				e.Cancel = false;
			}

		}

		/// <summary>
		/// Starts a program and blocks the calling thread until it ends. When pi is null a local
		/// ProcessInfo is created, so the caller gets no handles back. It returns false only when
		/// the native call returns 0.
		/// </summary>
		public static bool CreateProcess(String ExeName, String CmdLine, ProcessInfo pi)
		{
			// -1 is an infinite wait for WaitForSingleObject.
			Int32 INFINITE = -1;

			if (pi == null) pi = new ProcessInfo();

			// The startup information is passed as 128 zero bytes.
			Byte[] si = new Byte[128];
			

			if (CreateProcess
				(ExeName,
				CmdLine,
				IntPtr.Zero,
				IntPtr.Zero,
				0,
				0,
				IntPtr.Zero,
				IntPtr.Zero,
				si,
				pi) == 0)
			{
				return false;
			}

			WaitForSingleObject(pi.hProcess,INFINITE);

			return true;
		}

		/// <summary>
		/// Called from the worker thread; it plays success.wav from the executable's folder unless
		/// audio is disabled.
		/// </summary>
		private void mySoundSuccess()
		{
			Sound mySound;
			string stFile;

			/* Respect the audio notification setting */
			if (inDisableAudio == 1)
			{
				return;
			}

			/* Get application path */
			stFile = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\success.wav";

			mySound = new Sound(stFile);
			mySound.Play();
		}

		/// <summary>
		/// Same as mySoundSuccess but plays failure.wav; it is used for a failed lookup, a failed
		/// ping and an unreachable port.
		/// </summary>
		private void mySoundFail()
		{
			Sound mySound;
			string stFile;

			/* Respect the audio notification setting */
			if (inDisableAudio == 1)
			{
				return;
			}

			/* Get application path */
			stFile = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\failure.wav";

			mySound = new Sound(stFile);
			mySound.Play();
		}


		/// <summary>
		/// Adds the "m" switch to the myIP.lnk shortcut in the Startup folder. The shortcut is
		/// treated as one line of text, "length#target", where length counts the characters of the
		/// target. If the line already ends in "m" nothing changes. If the shortcut is missing or
		/// any step throws, the error is swallowed and no shortcut is created. Example: target
		/// "\"\\Program Files\\myIP\\myIP.exe\" m" is 32 characters and is written as "32#"
		/// followed by it.
		/// </summary>
		private void myEnableMinimize()
		{
			/* Subroutine to minimize app at app startup */
			try
			{
				// 260 characters is the usual Windows maximum path length, the size the shell call
				// fills.
				System.Text.StringBuilder path = new System.Text.StringBuilder(260);
				SHGetSpecialFolderPath(0,path, CSIDL_STARTUP, 0);
				string stShortCut;

				// Build filename
				stShortCut = path.ToString() + @"\myIP.lnk";

				StreamReader srMyInfile;
				srMyInfile = new StreamReader(stShortCut);

				string stData;
				stData = srMyInfile.ReadLine();
				srMyInfile.Close();

				// Only the last character is checked, so a path that happens to end in "m" counts
				// as already switched.
				if (!(stData.EndsWith("m")))
				{
					string stLinkContents;


					// Open the shortcut file and overwrite it with the minimize switch
					stLinkContents = "\"" + System.IO.Path.GetFullPath(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\"" + " m";
					// Put the length of the string at the start of the string
					stLinkContents = Convert.ToString(stLinkContents.Length) + "#" + stLinkContents;

					// Delete the previous shortcut file
					System.IO.File.Delete(stShortCut);

					StreamWriter swMyOutfile;
					swMyOutfile = new StreamWriter(stShortCut, false);
					swMyOutfile.Write(stLinkContents);
					swMyOutfile.Close();
				}
			} 
			catch
			{
			}
		}

		/// <summary>
		/// Opposite of myEnableMinimize: when the first line ends in "m" it rewrites the shortcut
		/// with only the quoted path, keeping the same "length#target" form. A missing shortcut is
		/// ignored in the same way.
		/// </summary>
		private void myDisableMinimize()
		{
			/* Subroutine to stop minimizing app at app startup */
			try
			{
				System.Text.StringBuilder path = new System.Text.StringBuilder(260);
				SHGetSpecialFolderPath(0, path, CSIDL_STARTUP, 0);
				string stShortCut;

				// Build filename
				stShortCut = path.ToString() + @"\myIP.lnk";

				StreamReader srMyInfile;
				srMyInfile = new StreamReader(stShortCut);

				string stData;
				stData = srMyInfile.ReadLine();
				srMyInfile.Close();

				if (stData.EndsWith("m"))
				{
					string stLinkContents;


					// Open the shortcut file and overwrite it without the minimize switch
					stLinkContents = "\"" + System.IO.Path.GetFullPath(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\"";
					// Put the length of the string at the start of the string
					stLinkContents = Convert.ToString(stLinkContents.Length) + "#" + stLinkContents;

					// Delete the previous shortcut file
					System.IO.File.Delete(stShortCut);

					StreamWriter swMyOutfile;
					swMyOutfile = new StreamWriter(stShortCut, false);
					swMyOutfile.Write(stLinkContents);
					swMyOutfile.Close();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Fires every 1000 ms; while licensed and idle it reruns the activation check, so an
		/// expiring trial or a newly entered registration takes effect without reactivating the
		/// window. Once the copy is unlicensed, only real Activated events rerun the check.
		/// </summary>
		private void myTimer_Tick(object sender, System.EventArgs e)
		{
			/* Subroutine to update status, controls, etc */
			Application.DoEvents();

			if (boThreadRunning == false)
			{
				if (boLicensed == true)
				{
					frmMain_Activated(null, null);
				}
			}

		}

		/// <summary>
		/// Saves the audio flag as soon as the box changes; the mySound methods read inDisableAudio
		/// on each play.
		/// </summary>
		private void chkDisableAudio_CheckStateChanged(object sender, System.EventArgs e)
		{            
			uint uiHC;
			string stData;

			if (chkDisableAudio.Checked == true)
			{
                inDisableAudio = 1;
				uiHC = myRegistry.OpenKey("HKLM", stAppKey);                                          
				if (uiHC != 0)                              // If the Key exists...
				{
                    stData = System.Convert.ToString(System.Convert.ToChar(inDisableAudio)); 
					myRegistry.WriteString(uiHC, "DisableAudio", "REG_DWORD", stData);
				}
				myRegistry.CloseKey(uiHC);
			}
			else
			{
                inDisableAudio = 0;
				uiHC = myRegistry.OpenKey("HKLM", stAppKey);
				if (uiHC != 0)  
				{
					stData = System.Convert.ToString(System.Convert.ToChar(inDisableAudio)); 
					myRegistry.WriteString(uiHC, "DisableAudio", "REG_DWORD", stData);
				}
				myRegistry.CloseKey(uiHC);
			}
		}

		/// <summary>
		/// Updates inAllowClose at once, so frmMain_Closing honours the new choice immediately.
		/// </summary>
		private void chkAllowClose_CheckStateChanged(object sender, System.EventArgs e)
		{
			uint uiHC;
			string stData;

			if (chkAllowClose.Checked == true)
			{
				inAllowClose = 1;
				uiHC = myRegistry.OpenKey("HKLM", stAppKey);                                          
				if (uiHC != 0)                              // If the Key exists...
				{
					stData = System.Convert.ToString(System.Convert.ToChar(inAllowClose)); 
					myRegistry.WriteString(uiHC, "AllowClose", "REG_DWORD", stData);
				}
				myRegistry.CloseKey(uiHC);
			}
			else
			{
                inAllowClose = 0;
				uiHC = myRegistry.OpenKey("HKLM", stAppKey);
				if (uiHC != 0)  
				{
					stData = System.Convert.ToString(System.Convert.ToChar(inAllowClose)); 
					myRegistry.WriteString(uiHC, "AllowClose", "REG_DWORD", stData);
				}
				myRegistry.CloseKey(uiHC);
			}

		}

		/// <summary>
		/// Edits the Startup shortcut first, then stores the inverted flag: checked saves
		/// NoMinimize 0, unchecked saves 1.
		/// </summary>
		private void chkMinimize_CheckStateChanged(object sender, System.EventArgs e)
		{
			uint uiHC;
			string stData;

			if (chkMinimize.Checked == true)
			{
				myEnableMinimize();
				uiHC = myRegistry.OpenKey("HKLM", stAppKey);                                          
				if (uiHC != 0)                              // If the Key exists...
				{
					stData = System.Convert.ToString(System.Convert.ToChar(0)); 
					myRegistry.WriteString(uiHC, "NoMinimize", "REG_DWORD", stData);
				}
				myRegistry.CloseKey(uiHC);
			}
			else
			{
				myDisableMinimize();
				uiHC = myRegistry.OpenKey("HKLM", stAppKey);
				if (uiHC != 0)  
				{
					stData = System.Convert.ToString(System.Convert.ToChar(1)); 
					myRegistry.WriteString(uiHC, "NoMinimize", "REG_DWORD", stData);
				}
				myRegistry.CloseKey(uiHC);
			}
		}

		private void udCount_ValueChanged(object sender, System.EventArgs e)
		{
			uint uiHC;
			string stData;

			uiHC = myRegistry.OpenKey("HKLM", stAppKey);

			if (uiHC != 0)  
			{
				// This runs on TextChanged, so each edit of the text is saved at once. The value
				// is written through ToChar: text that is no number in a character's range, such
				// as the empty text while editing, is not saved.
				try
				{
					inCount = Convert.ToInt32(udCount.Text);
					stData = System.Convert.ToString(System.Convert.ToChar(inCount)); 
					myRegistry.WriteString(uiHC, "Count", "REG_DWORD", stData);
				}
				catch
				{
				}
			}
			myRegistry.CloseKey(uiHC);
		}

		/// <summary>
		/// Stored inverted, as NoDial: checked saves 0 and unchecked saves 1; the worker dials only
		/// when inNoDial is 0.
		/// </summary>
		private void chkDialIfNotConnected_CheckStateChanged(object sender, System.EventArgs e)
		{
			uint uiHC;
			string stData;

			if (chkDialIfNotConnected.Checked == true)
			{
				inNoDial = 0;
				uiHC = myRegistry.OpenKey("HKLM", stAppKey);                                          
				if (uiHC != 0)                              // If the Key exists...
				{
					stData = System.Convert.ToString(System.Convert.ToChar(inNoDial)); 
					myRegistry.WriteString(uiHC, "NoDial", "REG_DWORD", stData);
				}
				myRegistry.CloseKey(uiHC);
			}
			else
			{
				inNoDial = 1;
				uiHC = myRegistry.OpenKey("HKLM", stAppKey);
				if (uiHC != 0)  
				{
					stData = System.Convert.ToString(System.Convert.ToChar(inNoDial)); 
					myRegistry.WriteString(uiHC, "NoDial", "REG_DWORD", stData);
				}
				myRegistry.CloseKey(uiHC);
			}
		}

		/// <summary>
		/// Only sets the flag; the worker notices it at its next check, so a DNS lookup, echo
		/// request or TCP connect already under way finishes first. The worker later overwrites
		/// "Cancelling..." with "Ping Cancelled!".
		/// </summary>
		private void mnuToolsStop_Click(object sender, System.EventArgs e)
		{
			/* Enable 'stop' flag and signal the pinging thread to stop execution immediately */
			boStopPing = true;
			mnuToolsStop.Enabled = false;
			lblStatus.Text = "Cancelling...";
		}

		/// <summary>
		/// Runs on every keystroke, so each partial host name is saved; stServer changes only when
		/// the settings key opens.
		/// </summary>
		private void txtHost_TextChanged(object sender, System.EventArgs e)
		{
			uint uiHC;

			uiHC = myRegistry.OpenKey("HKLM", stAppKey);                                          
			if (uiHC != 0)                              // If the Key exists...
			{
				stServer = txtHost.Text;
				myRegistry.WriteString(uiHC, "Server", "REG_SZ", stServer);
			}
			myRegistry.CloseKey(uiHC);

			lblServer.Text = stServer;
		}

		/// <summary>
		/// The port is kept as text and parsed only when the worker connects.
		/// </summary>
		private void txtPort_TextChanged(object sender, System.EventArgs e)
		{
			uint uiHC;

			uiHC = myRegistry.OpenKey("HKLM", stAppKey);                                          
			if (uiHC != 0)                              // If the Key exists...
			{
				stPort = txtPort.Text;
				myRegistry.WriteString(uiHC, "Port", "REG_SZ", stPort);
			}
			myRegistry.CloseKey(uiHC);
		}

		/// <summary>
		/// Runs on TextChanged like udCount_ValueChanged; text that is not a number, such as the
		/// empty text while editing, is not saved, and inTimeout keeps its previous value.
		/// </summary>
		private void udTimeout_ValueChanged(object sender, System.EventArgs e)
		{
			uint uiHC;
			string stData;

			uiHC = myRegistry.OpenKey("HKLM", stAppKey);

			if (uiHC != 0)  
			{
				try
				{
					inTimeout = Convert.ToInt32(udTimeout.Text);
					stData = System.Convert.ToString(System.Convert.ToChar(inTimeout)); 
					myRegistry.WriteString(uiHC, "Timeout", "REG_DWORD", stData);
				}
				catch
				{
				}
			}
			myRegistry.CloseKey(uiHC);
		}

		private void myTabControl_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Tab index 2 is the Ping tab (order Status, Details, Ping, Options), the only one
			// with text boxes; leaving it hides the soft keyboard.
			if (myTabControl.SelectedIndex != 2)
			{
				myInputPanel.Enabled = false;
			}
		}

		/// <summary>
		/// Stretches the tab control and the divider lines to the client area, then picks one of
		/// two fixed layouts. Below 240 pixels of height the section headings are hidden and rows
		/// move up; otherwise the designer positions are restored. It is also called directly at
		/// the end of each activation check.
		/// </summary>
		private void frmMain_Resize(object sender, System.EventArgs e)
		{
			myTabControl.Size = new System.Drawing.Size(this.ClientRectangle.Width, this.ClientRectangle.Height);

			panelDeviceDetails.Width = this.ClientRectangle.Width;
			panelServerDetails.Width = this.ClientRectangle.Width;
			myProgressBar.Width = this.ClientRectangle.Width - 8;
			myListBox.Width = this.ClientRectangle.Width - 8;
			// Centres the Save and Clear buttons; with the 224-pixel panel and a 240-pixel-wide
			// client it gives 120 - 112 = 8.
			panelDetailsButtons.Left = (this.ClientRectangle.Width / 2) - (panelDetailsButtons.Width / 2);
			panelPingOptions.Width = this.ClientRectangle.Width;
			panelAdvOptions.Width = this.ClientRectangle.Width;

			if (this.ClientRectangle.Height < 240)
			{
				lblDeviceDetails.Visible = false;
				panelDeviceDetails.Visible = false;

				lblDeviceNameLabel.Top = 8;
				lblDeviceName.Top = 8;
				lblDeviceIPLabel.Top = 24;
				lblDeviceIP.Top = 24;

				lblServerDetails.Visible = false;
				panelServerDetails.Visible = false;

				lblServerLabel.Top = 40;
				lblServer.Top = 40;
				lblHostLabel.Top = 56;
				lblHost.Top = 56;

				btnPing.Top = 72;
				myPanel.Top = 72;

				myProgressBar.Top = 104;
				myProgressBar.Height = 16;

				lblRegistered.Top = 128;
				lblDays.Top = 144;

				myListBox.Height = 106;
				panelDetailsButtons.Top = 136;
			}
			else
			{
				lblDeviceDetails.Visible = true;
				panelDeviceDetails.Visible = true;

				lblDeviceNameLabel.Top = 32;
				lblDeviceName.Top = 32;
				lblDeviceIPLabel.Top = 48;
				lblDeviceIP.Top = 48;

				lblServerDetails.Visible = true;
				panelServerDetails.Visible = true;

				lblServerLabel.Top = 100;
				lblServer.Top = 100;
				lblHostLabel.Top = 116;
				lblHost.Top = 116;

				btnPing.Top = 134;
				myPanel.Top = 134;

				myProgressBar.Top = 164;
				myProgressBar.Height = 24;

				lblRegistered.Top = 204;
				lblDays.Top = 220;

				myListBox.Height = 184;
				panelDetailsButtons.Top = 212;
			}

		}

		private void btnClear_Click(object sender, System.EventArgs e)
		{
			/* Clear ping results list */
			myListBox.Items.Clear();
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			/* Save ping results list */
			DialogResult result = mySaveFileDialog.ShowDialog();
			// Cancel or an empty name writes nothing.
			if (result == DialogResult.OK && mySaveFileDialog.FileName != "")
			{
				string fn = mySaveFileDialog.FileName;

				/* Delete file if it exists */
				if (File.Exists(fn))
				{
					// An existing file is deleted first, so the save always starts a new file.
					File.Delete(fn);
				}

				/* Ready for a write */
				StreamWriter file = new StreamWriter(fn);

				file.WriteLine("myIP ping results file saved: " + DateTime.Now.ToString());
				file.WriteLine("");

				int i;

				/* Back up by one since arrays start at zero */
				for (i = 1; i <= myListBox.Items.Count; i++)
				{
					// Writes every list line in order between a timestamped header and a closing
					// line.
					file.WriteLine(myListBox.Items[i-1].ToString());
				}

				file.WriteLine("End of ping results file");

				file.Close();

			}
		}

		/// <summary>
		/// Sequential layout so the native CreateProcess fills the fields in order: process handle,
		/// thread handle, process id, thread id. Being a class, it is passed by reference.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class ProcessInfo 
		{
			public IntPtr hProcess;    /* process handle */
			public IntPtr hThread;         /* thread handle */
			public int ProcessId;       /* global process identifier */
			public int ThreadId;        /* global thread identifier */
		}
	}
}

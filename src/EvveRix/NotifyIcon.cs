/*
 * Wraps a Windows Forms tray icon that shows the stock application icon. Add and Remove only show
 * or hide it, and Click handlers are attached straight to the inner icon.
 */
using System;

namespace EvveRix.NotifyIcon
{
	/// <summary>
	/// The program's icon in the system tray.
	/// </summary>
	public class NotifyIcon
	{
		private System.Windows.Forms.NotifyIcon myIcon = new System.Windows.Forms.NotifyIcon();

		public event EventHandler Click
		{
			add { myIcon.Click += value; }
			remove { myIcon.Click -= value; }
		}

		public NotifyIcon()
		{
			myIcon.Icon = System.Drawing.SystemIcons.Application;
		}

		public void Add()
		{
			myIcon.Visible = true;
		}

		public void Remove()
		{
			myIcon.Visible = false;
		}
	}
}

using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using myIP;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace myIP.Tests
{
	/// <summary>
	/// A frmMain shown as the program shows it, on a registry set up as the device held it.
	/// </summary>
	public sealed class Running : IDisposable
	{
		public const string TrialKey = @"CLSID\{CA2B0971-A03C-4cb5-AF1F-77F07ECA2F61}";
		public frmMain Form;

		/// <summary>Empties the program's registry: the app key (server set to this machine) and the device name.</summary>
		public static void Reset()
		{
			Registry.LocalMachine.DeleteSubKeyTree(@"Software\EvveRix.co.uk", false);
			Registry.ClassesRoot.DeleteSubKeyTree(TrialKey, false);
			using (RegistryKey ident = Registry.LocalMachine.CreateSubKey("Ident"))
			{
				ident.SetValue("Name", Dns.GetHostName());
			}
			SetApp("Server", "127.0.0.1");
		}

		public static void SetApp(string name, object value)
		{
			using (RegistryKey app = Registry.LocalMachine.CreateSubKey(@"Software\EvveRix.co.uk\myIP"))
			{
				app.SetValue(name, value);
			}
		}

		public Running(string arg = "")
		{
			Form = new frmMain(arg);
			Form.Show();
			// The window manager activates the window, which runs the licence check.
			Pump(() => Get<string>("stDate") != null, 5);
		}

		public T Get<T>(string name)
		{
			return (T) typeof(frmMain).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
		}

		public void Call(string handler)
		{
			typeof(frmMain).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { null, EventArgs.Empty });
		}

		public string[] Lines
		{
			get { return Get<ListBox>("myListBox").Items.Cast<object>().Select(o => o.ToString()).ToArray(); }
		}

		/// <summary>Pings the server with Count 1 and waits for the run to end.</summary>
		public void Ping(string server, int port)
		{
			Get<TextBox>("txtHost").Text = server;
			Get<TextBox>("txtPort").Text = port.ToString();
			Get<NumericUpDown>("udCount").Value = 1;
			Get<NumericUpDown>("udTimeout").Value = 1;
			Call("btnPing_Click");
			Pump(() => !Get<bool>("boThreadRunning"), 30);
		}

		public static void Pump(Func<bool> done, double seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		public void Dispose()
		{
			if (!Form.IsDisposed)
			{
				Get<System.Windows.Forms.Timer>("myTimer").Stop();
				Get<EvveRix.NotifyIcon.NotifyIcon>("myNotifyIcon").Remove();
				Form.Dispose();
			}
			Pump(() => false, 0.2);
		}
	}
}

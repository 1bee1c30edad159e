/*
 * Each test starts a real frmMain through Running, which reaches its private fields and handlers
 * by reflection, and checks what a user would see: labels, list lines, colours, registry values,
 * the startup shortcut and the bytes played. Runs go through Running.Ping, which sets one echo
 * with a one-second timeout and waits until boThreadRunning drops. The tests run one at a time, as
 * Running's assembly attribute sets, because they share the registry, the tray and kernel
 * settings.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace myIP.Tests
{
	/// <summary>
	/// One test a job of the program, run through frmMain as the program runs it.
	/// </summary>
	public class JobTests
	{
		// Check boxes are set through CheckState, as a click sets them: Mono raises
		// CheckStateChanged, which saves them, only then.
		private readonly string soundFile = Path.Combine(Path.GetTempPath(), "sound-" + Guid.NewGuid());

		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets a wiped registry and its
		/// own sound file.
		/// </summary>
		public JobTests()
		{
			// Reset clears the app and trial keys and points the device name and server at this
			// machine, so no saved setting leaks into the next test.
			Running.Reset();
			// The stand-in sound device (stubs/asound.conf) writes what is played to this file.
			Environment.SetEnvironmentVariable("MYIP_SOUND_FILE", soundFile);
		}

		/// <summary>Bytes played so far: the device writes whole half-second blocks (8000 bytes) while
		/// playing, the rest when it is closed. success.wav holds 16000, failure.wav 32000.</summary>
		private long SoundBytes()
		{
			// The condition never holds, so this just handles events for three seconds, giving the
			// background playback time to write before the size is read.
			Running.Pump(() => false, 3);
			// No file means nothing was played, which reads as 0.
			return File.Exists(soundFile) ? new FileInfo(soundFile).Length : 0;
		}

		[Fact]
		public void StartShowsTabsMenusAndTrialDays()
		{
			using (Running app = new Running())
			{
				// The tab titles are checked in order, so a moved or renamed tab fails here.
				Assert.Equal(new[] { "Status", "Details", "Ping", "Options" },
					app.Get<TabControl>("myTabControl").TabPages.Cast<TabPage>().Select(t => t.Text));
				Assert.Equal(new[] { "&Tools", "&Help" }, app.Form.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
				// The first check stores the trial date; the timer's next one counts the days.
				Running.Pump(() => app.Get<Label>("lblDays").Text != "Trial time remaining: 0 days", 3);
				// Reset removed any trial date, so the run starts on day one with all 15 days
				// left.
				Assert.Equal("Trial time remaining: 15 days", app.Get<Label>("lblDays").Text);
				// During the trial, pinging is allowed.
				Assert.True(app.Get<Button>("btnPing").Enabled);
			}
		}

		[Fact]
		public void SecondStartBringsTheFirstWindowForward()
		{
			using (Running app = new Running())
			{
				// Minimizing first makes the second start visible as a change back to Normal.
				app.Form.WindowState = FormWindowState.Minimized;
				// One second of event handling lets the minimize take effect before Main runs.
				Running.Pump(() => false, 1);
				// Main is private and static; it runs here in the same process with no arguments.
				typeof(frmMain).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
				Running.Pump(() => app.Form.WindowState == FormWindowState.Normal, 3);
				Assert.Equal(FormWindowState.Normal, app.Form.WindowState);
			}
		}

		[Fact]
		public void DeviceDetailsShowNameAndAddress()
		{
			using (Running app = new Running())
			{
				// Reset wrote the host name to Ident\Name, so the label shows it.
				Assert.Equal(Dns.GetHostName(), app.Get<Label>("lblDeviceName").Text);
				// The label holds the first address that the host-name lookup returns.
				Assert.Equal(Dns.GetHostByName(Dns.GetHostName()).AddressList[0].ToString(), app.Get<Label>("lblDeviceIP").Text);
			}
			// A name that does not resolve leaves the check finished, so pinging is allowed.
			using (RegistryKey ident = Registry.LocalMachine.CreateSubKey("Ident"))
			{
				// Written after the first form is gone, so only the second start reads this name.
				ident.SetValue("Name", "myip-device.invalid");
			}
			using (Running app = new Running())
			{
				Assert.Equal("myip-device.invalid", app.Get<Label>("lblDeviceName").Text);
				// False means the lookup thread has ended even though the name did not resolve.
				Assert.False(app.Get<bool>("boThreadRunning"));
			}
		}

		[Fact]
		public void PingReachableServerTurnsGreenAndPlaysSuccess()
		{
			// Port 0 lets the system pick a free port; the listener accepts the connection, so the
			// port check passes.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			using (Running app = new Running())
			{
				app.Ping("127.0.0.1", ((IPEndPoint) listener.LocalEndpoint).Port);
				// Single demands exactly one Reply line, matching the Count of 1 that Ping sets;
				// size and TTL are both 64.
				Assert.Matches(@"^Reply: bytes=64 time=\d+ms TTL=64$", app.Lines.Single(l => l.StartsWith("Reply")));
				Assert.Contains("Server pinged!", app.Lines);
				Assert.Contains("Server is reachable!", app.Lines);
				Assert.Equal(Color.Green, app.Get<Panel>("myPanel").BackColor);
				// success.wav holds 16000 bytes, so at least one 8000-byte block has been written
				// and at most the whole file.
				Assert.InRange(SoundBytes(), 8000, 16000);
			}
			listener.Stop();
		}

		[Fact]
		public void PingWithPortClosedEndsAmberAndPlaysFailure()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint) listener.LocalEndpoint).Port;
			// Stopping at once leaves a port number on which nothing listens, while loopback still
			// answers echoes.
			listener.Stop();
			using (Running app = new Running())
			{
				app.Ping("127.0.0.1", port);
				Assert.Contains("Server pinged!", app.Lines);
				Assert.Contains("Error: Server port not reachable!", app.Lines);
				Assert.Equal(Color.DarkOrange, app.Get<Panel>("myPanel").BackColor);
				// failure.wav holds 32000 bytes; at least three of its four blocks must be
				// written, which tells it apart from the success sound.
				Assert.InRange(SoundBytes(), 24000, 32000);
			}
		}

		[Fact]
		public void UnansweredPingTimesOutRed()
		{
			// Only in the tests' own network namespace (check.sh): loopback stops answering echoes.
			Assert.All(NetworkInterface.GetAllNetworkInterfaces(), n => Assert.Equal(NetworkInterfaceType.Loopback, n.NetworkInterfaceType));
			// With this kernel value at 1, Linux drops every incoming echo request, so the
			// one-second ping gets no reply.
			File.WriteAllText("/proc/sys/net/ipv4/icmp_echo_ignore_all", "1");
			try
			{
				using (Running app = new Running())
				{
					app.Ping("127.0.0.1", 80);
					Assert.Equal("Reply: timed out", app.Lines.Single(l => l.StartsWith("Reply")));
					Assert.Contains("Error: Server ping failed!", app.Lines);
					// A failed ping ends the run before any port check starts.
					Assert.DoesNotContain(app.Lines, l => l.StartsWith("Checking port"));
					Assert.Equal(Color.Red, app.Get<Panel>("myPanel").BackColor);
					// check.sh routes 127.0.0.2 as unreachable: the echo fails at once, and is no reply.
					app.Call("btnClear_Click");
					app.Ping("127.0.0.2", 80);
					Assert.Contains("Error: Server ping failed!", app.Lines);
					Assert.DoesNotContain(app.Lines, l => l.StartsWith("Checking port"));
				}
			}
			finally
			{
				// The setting is system-wide and outlives the test, so it is restored even when an
				// assert fails.
				File.WriteAllText("/proc/sys/net/ipv4/icmp_echo_ignore_all", "0");
			}
		}

		[Fact]
		public void UnresolvableNameEndsRedAndSilentWithAudioDisabled()
		{
			using (Running app = new Running())
			{
				// With audio off, the zero byte count at the end shows that neither failing run
				// played a sound.
				app.Get<CheckBox>("chkDisableAudio").CheckState = CheckState.Checked;
				app.Ping("myip-test.invalid", 80);
				// Names ending in .invalid never resolve, so the lookup fails and this error is
				// the last line.
				Assert.Equal("Error: Could not resolve!", app.Lines.Last());
				Assert.Equal(Color.Red, app.Get<Panel>("myPanel").BackColor);
				// No URI can be made of this name for the dial, which then fails like the lookup.
				app.Ping("myip test.invalid", 80);
				Assert.Equal("Error: Could not resolve!", app.Lines.Last());
				// Both failing runs happened with audio disabled, so nothing was played.
				Assert.Equal(0, SoundBytes());
			}
		}

		[Fact]
		public void StopPingCancelsTheRun()
		{
			using (Running app = new Running())
			{
				// Four echoes keep the run going long enough for the stop to land before it ends.
				app.Get<NumericUpDown>("udCount").Value = 4;
				// The handler starts the run on a background thread and returns, so Stop is
				// already enabled.
				app.Call("btnPing_Click");
				Assert.True(app.Get<MenuItem>("mnuToolsStop").Enabled);
				app.Call("mnuToolsStop_Click");
				Running.Pump(() => !app.Get<bool>("boThreadRunning"), 30);
				Assert.Equal("Ping Cancelled!", app.Lines.Last());
				// Fewer than four replies show the run ended early rather than finishing.
				Assert.True(app.Lines.Count(l => l.StartsWith("Reply")) < 4);
				Assert.True(app.Get<Button>("btnPing").Enabled);
			}
		}

		[Fact]
		public void PingSettingsAreSavedAndLoaded()
		{
			using (Running app = new Running())
			{
				app.Get<TextBox>("txtHost").Text = "localhost";
				app.Get<TextBox>("txtPort").Text = "8080";
				app.Get<NumericUpDown>("udCount").Value = 7;
				app.Get<NumericUpDown>("udTimeout").Value = 5;
				app.Get<CheckBox>("chkDialIfNotConnected").CheckState = CheckState.Unchecked;
				// Text cleared while editing is not saved.
				app.Get<NumericUpDown>("udCount").Text = "";
				app.Get<NumericUpDown>("udTimeout").Text = "";
			}
			// No Reset runs between the two starts, so this form loads what the first one saved.
			using (Running app = new Running())
			{
				Assert.Equal("localhost", app.Get<TextBox>("txtHost").Text);
				// The saved host also appears in the status label.
				Assert.Equal("localhost", app.Get<Label>("lblServer").Text);
				Assert.Equal("8080", app.Get<TextBox>("txtPort").Text);
				Assert.Equal(7, app.Get<NumericUpDown>("udCount").Value);
				Assert.Equal(5, app.Get<NumericUpDown>("udTimeout").Value);
				Assert.False(app.Get<CheckBox>("chkDialIfNotConnected").Checked);
			}
		}

		[Fact]
		public void OptionsAreSavedLoadedAndRewriteTheStartupShortcut()
		{
			string shortcut = Path.Combine(Environment.GetEnvironmentVariable("MYIP_STARTUP"), "myIP.lnk");
			string exe = "\"" + typeof(frmMain).Assembly.Location + "\"";
			// Seeds an old shortcut in the length#target form: 19 is the length of
			// "\Windows\myIP.exe" with its quotes (1 + 17 + 1).
			File.WriteAllText(shortcut, "19#\"\\Windows\\myIP.exe\"");
			using (Running app = new Running())
			{
				// Minimize after soft-reset is on by default: the shortcut gets the " m" switch.
				Assert.Equal((exe.Length + 2) + "#" + exe + " m", File.ReadAllText(shortcut));
				// Unchecking rewrites the shortcut at once without the switch, and its length
				// prefix drops by the two characters of " m".
				app.Get<CheckBox>("chkMinimize").CheckState = CheckState.Unchecked;
				Assert.Equal(exe.Length + "#" + exe, File.ReadAllText(shortcut));
				app.Get<CheckBox>("chkDisableAudio").CheckState = CheckState.Checked;
				app.Get<CheckBox>("chkAllowClose").CheckState = CheckState.Checked;
			}
			// The second start loads the three options and leaves the shortcut in its switchless
			// form.
			using (Running app = new Running())
			{
				Assert.False(app.Get<CheckBox>("chkMinimize").Checked);
				Assert.True(app.Get<CheckBox>("chkDisableAudio").Checked);
				Assert.True(app.Get<CheckBox>("chkAllowClose").Checked);
				Assert.Equal(exe.Length + "#" + exe, File.ReadAllText(shortcut));
			}
		}

		[Fact]
		public void ClosingTheWindowEndsItOnlyWhenAllowed()
		{
			using (Running app = new Running())
			{
				// With chkAllowClose off, the close is refused and the form stays visible after a
				// second of events.
				app.Form.Close();
				Running.Pump(() => app.Form.IsDisposed, 1);
				Assert.True(app.Form.Visible);
				app.Get<CheckBox>("chkAllowClose").CheckState = CheckState.Checked;
				// Once closing is allowed, the form is disposed, so Running.Dispose skips its own
				// teardown.
				app.Form.Close();
				Running.Pump(() => app.Form.IsDisposed, 3);
				Assert.True(app.Form.IsDisposed);
			}
		}

		[Fact]
		public void DetailsAreClearedAndSaved()
		{
			using (Running app = new Running())
			{
				ListBox list = app.Get<ListBox>("myListBox");
				string file = Path.Combine(Path.GetTempPath(), "ping-" + Guid.NewGuid() + ".txt");
				list.Items.Add("Reply: timed out");
				// The preset name is the file the dialog will accept.
				app.Get<SaveFileDialog>("mySaveFileDialog").FileName = file;
				// Accept the Save dialog once it shows.
				Timer accept = new Timer();
				accept.Interval = 1000;
				// Stopping on the first tick sends Enter only once.
				accept.Tick += (s, e) => { accept.Stop(); SendKeys.Send("{ENTER}"); };
				accept.Start();
				app.Call("btnSave_Click");
				// The file is read as soon as the call returns, so the save must finish before the
				// handler returns.
				string[] saved = File.ReadAllLines(file);
				Assert.StartsWith("myIP ping results file saved: ", saved[0]);
				// After the header line come a blank line, each list item, then the closing line.
				Assert.Equal(new[] { "", "Reply: timed out", "End of ping results file" }, saved.Skip(1));
				app.Call("btnClear_Click");
				Assert.Empty(list.Items);
			}
		}

		[Fact]
		public void StartedWithMIsMinimized()
		{
			// The "m" argument asks for a minimized start, which can take up to five seconds to
			// show.
			using (Running app = new Running("m"))
			{
				Running.Pump(() => app.Form.WindowState == FormWindowState.Minimized, 5);
				Assert.Equal(FormWindowState.Minimized, app.Form.WindowState);
			}
		}

		[Fact]
		public void TrayIconIsAddedAndBringsTheWindowBack()
		{
			using (Running app = new Running())
			{
				// The wrapper has no Visible, so the inner Forms icon is read through TrayIcon.
				Assert.True(TrayIcon(app).Visible);
				app.Form.Visible = false;
				// Clicking the tray icon shows the hidden window again.
				app.Call("myNotifyIcon_Click");
				Assert.True(app.Form.Visible);
			}
		}

		[Fact]
		public void ExitRemovesTheTrayIconAndEndsTheProgram()
		{
			using (Running app = new Running())
			{
				// The inner icon is taken before the exit, while the form's fields can still be
				// read.
				NotifyIcon icon = TrayIcon(app);
				app.Call("mnuToolsExit_Click");
				Running.Pump(() => app.Form.IsDisposed, 3);
				Assert.True(app.Form.IsDisposed);
				// A hidden icon shows that exit called Remove before the program ended.
				Assert.False(icon.Visible);
			}
		}

		private static NotifyIcon TrayIcon(Running app)
		{
			object icon = app.Get<EvveRix.NotifyIcon.NotifyIcon>("myNotifyIcon");
			// The field name must match the wrapper's private myIcon; if it is renamed, GetField
			// returns null and this throws.
			return (NotifyIcon) icon.GetType().GetField("myIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(icon);
		}

		[Fact]
		public void RegistrationStoresTheCodeAndAWrongOneStaysUnregistered()
		{
			using (Running app = new Running())
			{
				app.Call("mnuToolsRegistration_Click");
				// Finding the form after Call returns shows that the registration dialog is shown
				// without blocking.
				Form registration = Application.OpenForms.OfType<frmRegistration>().Single();
				registration.Controls.OfType<TextBox>().Single().Text = "not-a-code";
				// PerformClick runs btnRegister_Click, which writes the code and closes the
				// dialog.
				registration.Controls.OfType<Button>().Single().PerformClick();
				Assert.True(registration.IsDisposed);
				// The key exists because Reset's SetApp created it, so the registration form's
				// OpenKey got a handle.
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\EvveRix.co.uk\myIP"))
				{
					Assert.Equal("not-a-code", key.GetValue("Registration"));
				}
				// The Activated handler reruns the licence check, which rejects the stored text.
				app.Call("frmMain_Activated");
				Assert.Equal("This software is Unregistered", app.Get<Label>("lblRegistered").Text);
			}
		}

		[Fact]
		public void AboutShowsNameAndVersion()
		{
			using (Running app = new Running())
			{
				app.Call("mnuHelpAbout_Click");
				Form about = Application.OpenForms.OfType<frmAbout>().Single();
				string[] texts = about.Controls.OfType<Label>().Select(l => l.Text).ToArray();
				Assert.Contains("myIP", texts);
				Assert.Contains("Version " + typeof(frmMain).Assembly.GetName().Version, texts);
				about.Controls.OfType<Button>().Single().PerformClick();
				Assert.True(about.IsDisposed);
			}
		}

		[Fact]
		public void RegistryValuesDisableMenus()
		{
			// Each value is an int, so it is stored as a DWORD; all are set before the form
			// starts, which reads them while loading.
			Running.SetApp("DisableRegistration", 1);
			Running.SetApp("DisableExit", 1);
			Running.SetApp("DisableAbout", 1);
			using (Running app = new Running())
			{
				Assert.False(app.Get<MenuItem>("mnuToolsRegistration").Enabled);
				Assert.False(app.Get<MenuItem>("mnuToolsExit").Enabled);
				Assert.False(app.Get<MenuItem>("mnuHelpAbout").Enabled);
			}
		}

		[Fact]
		public void SmallWindowUsesTheCompactLayout()
		{
			using (Running app = new Running())
			{
				// A 240 by 200 client area switches the layout; half a second lets the resize be
				// handled.
				app.Form.ClientSize = new Size(240, 200);
				Running.Pump(() => false, 0.5);
				Assert.False(app.Get<Label>("lblDeviceDetails").Visible);
				Assert.Equal(72, app.Get<Button>("btnPing").Top);
				Assert.Equal(240, app.Get<TabControl>("myTabControl").Width);
			}
		}

		[Fact]
		public void InputPanelIsEnabledOnlyForTextBoxes()
		{
			using (Running app = new Running())
			{
				Microsoft.WindowsCE.Forms.InputPanel panel = app.Get<Microsoft.WindowsCE.Forms.InputPanel>("myInputPanel");
				// Selecting the Ping tab shows its controls, since a hidden control cannot take
				// focus.
				app.Get<TabControl>("myTabControl").SelectedIndex = 2;
				app.Get<TextBox>("txtPort").Focus();
				// Focus changes arrive through window messages, so the events are handled until
				// the panel turns on.
				Running.Pump(() => panel.Enabled, 2);
				Assert.True(panel.Enabled);
				app.Get<CheckBox>("chkDialIfNotConnected").Focus();
				Running.Pump(() => !panel.Enabled, 2);
				Assert.False(panel.Enabled);
			}
		}

		[Fact]
		public void CreateProcessWaitsForTheProgramToEnd()
		{
			string file = Path.Combine(Path.GetTempPath(), "created-" + Guid.NewGuid());
			frmMain.ProcessInfo info = new frmMain.ProcessInfo();
			Stopwatch watch = Stopwatch.StartNew();
			// sh -c runs the quoted sleep and echo as one command; the call returns true on
			// success.
			Assert.True(frmMain.CreateProcess("/bin/sh", "-c \"sleep 1; echo done > " + file + "\"", info));
			// At least a second has passed, so the call waited for the sleep to end.
			Assert.True(watch.ElapsedMilliseconds >= 1000);
			// echo ends its output with a newline.
			Assert.Equal("done\n", File.ReadAllText(file));
			// CreateProcess fills in the process id of the program it started.
			Assert.NotEqual(0, info.ProcessId);
		}
	}
}

/*
 * Checks, without a running form and then through one, the rules the program's jobs rely on:
 * handles of the registry wrapper, how absent values read, how DWORDs are written, that the
 * scramble reverses, and how the trial date gives days left and the licence.
 * StartedDaysAfterTrialStart writes a scrambled start date before a form starts.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace myIP.Tests
{
	/// <summary>
	/// The rules the jobs rest on: registry handles and values, the scramble, the trial's branches.
	/// </summary>
	public class RuleTests
	{
		private readonly EvveRix.Registry.Registry registry = new EvveRix.Registry.Registry();
		private readonly EvveRix.Registration.Registration registration = new EvveRix.Registration.Registration();

		public RuleTests()
		{
			Running.Reset();
		}

		[Fact]
		public void RegistryHandlesOpenOnlyExistingKeysAndReadDefaultsWhenAbsent()
		{
			// OpenKey strips the leading backslash and returns 0 here because Reset deleted the
			// trial key.
			Assert.Equal(0u, registry.OpenKey("HKCR", "\\" + Running.TrialKey + "\\InprocServer32"));
			registry.CreateKey("HKCR", "\\" + Running.TrialKey + "\\InprocServer32");
			uint handle = registry.OpenKey("HKCR", "\\" + Running.TrialKey + "\\InprocServer32");
			Assert.NotEqual(0u, handle);
			// Absent values read as an empty string and as 0.
			Assert.Equal("", registry.ReadString(handle, "Default"));
			Assert.Equal(0, registry.ReadDWord(handle, "Count"));
			registry.CloseKey(handle);
			// Closing handle 0, which never names a key, is ignored.
			registry.CloseKey(0);
		}

		[Fact]
		public void RegistryHandleStaysValidWhileAnotherOfTheSameKeyIsClosed()
		{
			uint first = registry.OpenKey("HKLM", frmMain.stAppKey);
			uint second = registry.OpenKey("HKLM", frmMain.stAppKey);
			// Each call reopens the key, so writing through the second handle and closing it
			// leaves the first one usable.
			registry.WriteString(second, "Port", "REG_SZ", "8080");
			// A DWORD arrives as one character whose code is the value.
			registry.WriteString(second, "Count", "REG_DWORD", Convert.ToString(Convert.ToChar(300)));
			registry.CloseKey(second);
			Assert.Equal("8080", registry.ReadString(first, "Port"));
			Assert.Equal(300, registry.ReadDWord(first, "Count"));
			// Reset wrote this Server value.
			Assert.Equal("127.0.0.1", registry.ReadString(first, "Server"));
			registry.CloseKey(first);
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\EvveRix.co.uk\myIP"))
			{
				Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("Count"));
			}
		}

		[Fact]
		public void ScrambleIsReversibleAndHidesThePlainText()
		{
			string date = DateTime.Today.ToShortDateString();
			Assert.DoesNotContain(date, registration.Hash(date));
			Assert.Equal(date, registration.UnHash(registration.Hash(date)));
		}

		private Running StartedDaysAfterTrialStart(int days)
		{
			using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(Running.TrialKey + @"\InprocServer32"))
			{
				// The start date is scrambled the way the program stores it, set the given number
				// of days back.
				key.SetValue("Default", registration.Hash(DateTime.Today.AddDays(-days).ToShortDateString()));
			}
			return new Running();
		}

		[Fact]
		public void FirstRunStoresTheScrambledStartDate()
		{
			using (Running app = new Running())
			{
				using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(Running.TrialKey + @"\InprocServer32"))
				{
					Assert.Equal(DateTime.Today.ToShortDateString(), registration.UnHash((string) key.GetValue("Default")));
				}
				Assert.True(app.Get<bool>("boLicensed"));
			}
		}

		[Fact]
		public void TrialCountsTheDaysLeft()
		{
			using (Running app = StartedDaysAfterTrialStart(15))
			{
				// On day 15, no days are left, but the program is still licensed and pinging stays
				// on.
				Assert.Equal("Trial time remaining: 0 days", app.Get<Label>("lblDays").Text);
				Assert.True(app.Get<bool>("boLicensed"));
				Assert.True(app.Get<Button>("btnPing").Enabled);
			}
		}

		[Fact]
		public void TrialExpiredAfterFifteenDaysDisablesPinging()
		{
			using (Running app = StartedDaysAfterTrialStart(16))
			{
				// On day 16 the label still reads 0 days, but the licence is gone, so the button,
				// the menu and the handler all refuse to ping.
				Assert.Equal("Trial time remaining: 0 days", app.Get<Label>("lblDays").Text);
				Assert.False(app.Get<bool>("boLicensed"));
				Assert.False(app.Get<Button>("btnPing").Enabled);
				Assert.False(app.Get<MenuItem>("mnuToolsPing").Enabled);
				app.Call("btnPing_Click");
				Assert.False(app.Get<bool>("boThreadRunning"));
			}
		}
	}
}

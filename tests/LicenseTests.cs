/*
 * Exercises License through xUnit: key format checks, the licensing server check, saving and
 * reading the key file, and building a hardware id from a WMI text file. Tests that change files
 * restore or delete them in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using Xunit;

namespace RecipeManagerNamespace
{
	public class LicenseTests
	{
		License license = new License();

		/// <summary>
		/// A key passes only with exactly 19 characters: four hyphen-separated parts of four word
		/// characters, the last being an accepted suffix in any case.
		/// </summary>
		[Theory]
		[InlineData("ABCD-1234-WXYZ-J899", true)]
		[InlineData("abcd-1234-wxyz-q2m9", true)] // The suffix matches in any letter case
		[InlineData("ABCD-1234-WXYZ-J89", false)] // 18 characters
		[InlineData("ABCD-1234-WXYZ-J8999", false)] // 20 characters
		[InlineData("ABCD-1234-WX-Z-J899", false)] // 5 parts
		[InlineData("ABCDE-123-WXYZ-J899", false)] // Parts that aren't 4 characters long
		[InlineData("AB!D-1234-WXYZ-J899", false)] // Not a word character
		[InlineData("ABCD-1234-WXYZ-0000", false)] // Not one of the validKeySuffixes
		[InlineData(null, false)]
		public void KeyHasProperFormatFollowsTheRules(string key, bool expected)
		{
			Assert.Equal(expected, license.KeyHasProperFormat(key));
		}

		[Fact]
		public void CheckLicenseRefusesWrongFormatBeforeAskingTheServer()
		{
			Assert.Equal("WRONGFORMAT", license.CheckLicense("ABCD-1234"));
			Assert.False(license.keyIsCorrectFormat);
		}

		[Fact]
		public void CheckLicenseAsksTheLicensingServer()
		{
			// Start the licensing server stand-in, which licensing.example points at on this machine
			ProcessStartInfo startInfo = new ProcessStartInfo("mono", "LicensingServer.exe") { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true };
			Process server = Process.Start(startInfo);
			try
			{
				// Reading the first output line blocks until the server says it is listening, so
				// the check below does not race its startup.
				Assert.StartsWith("Licensing server stand-in listening", server.StandardOutput.ReadLine());
				Assert.Equal("UNKNOWN", license.CheckLicense("ABCD-EFGH-IJKL-J899"));
				Assert.True(license.keyIsCorrectFormat);
			}
			finally
			{
				server.Kill();
			}
		}

		[Fact]
		public void SaveKeyToFileThenReadKeyFromFile()
		{
			try
			{
				// Whitespace and line breaks around the key are trimmed, and an empty saved key
				// reads back as NOTFOUND, just like a missing file.
				Assert.True(license.SaveKeyToFile(" ABCD-EFGH-IJKL-J899\r\n"));
				Assert.Equal("ABCD-EFGH-IJKL-J899", license.ReadKeyFromFile());
				Assert.True(license.SaveKeyToFile(""));
				Assert.Equal("NOTFOUND", license.ReadKeyFromFile());
				File.Delete("license.key");
				Assert.Equal("NOTFOUND", license.ReadKeyFromFile());
			}
			finally
			{
				File.Delete("license.key");
			}
		}

		[Fact]
		public void GetHardwareIdFromWmi()
		{
			string wmiFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi.txt");
			string sampleWmi = File.ReadAllText(wmiFile);
			// The expected id ends with the first interface's MAC, cut to 15 characters and
			// reversed like the other parts.
			string macAddress = NetworkInterface.GetAllNetworkInterfaces()[0].GetPhysicalAddress().ToString();
			if (macAddress.Length>15) { macAddress = macAddress.Substring(0,15); }
			char[] macChars = macAddress.ToCharArray();
			Array.Reverse(macChars);
			macAddress = new string(macChars);
			try
			{
				File.WriteAllText(wmiFile, "win32_processor.PROCESSORID=12 34/56:78_90$AB{CD}EFGH\nWin32_BaseBoard.SerialNumber=Board:SN=0001\nWin32_LogicalDisk.VolumeSerialNumber=AB:CD\n");
				// Only letters and digits are kept, the processor part is cut to 15, and each part
				// is reversed: 1234567890ABCDE becomes EDCBA0987654321, BoardSN0001 becomes
				// 1000NSdraoB and ABCD becomes DCBA.
				Assert.Equal("EDCBA0987654321_1000NSdraoB_" + macAddress + "_DCBA", license.GetHardwareId());
				File.WriteAllText(wmiFile, "Win32_Processor.ProcessorId=CPU1\nWin32_BaseBoard.SerialNumber=MB2\n");
				// With no disk line the last part is empty, leaving a trailing underscore.
				Assert.Equal("1UPC_2BM_" + macAddress + "_", license.GetHardwareId());
				File.Delete(wmiFile);
				Assert.Equal("ERROR", license.GetHardwareId());
			}
			finally
			{
				File.WriteAllText(wmiFile, sampleWmi);
			}
		}
	}
}

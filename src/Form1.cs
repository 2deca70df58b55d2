/*
 * Holds recipe records with a URL-tolerant equality check, and implements the program's license
 * check. License builds a hardware ID from the WMI processor ID, the baseboard serial, the C:
 * volume serial and the first network adapter's MAC address. Each part is stripped of punctuation,
 * cut to 15 characters and reversed. CheckLicense first validates the key's shape locally against
 * a fixed suffix list, then pings the licensing host up to three times and POSTs the key and
 * hardware ID, returning the server's reply text as it arrives. ReadKeyFromFile and SaveKeyToFile
 * keep the key in license.key.
 */
using System;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;

namespace RecipeManagerNamespace
{
	// Internal recipe type for use with the central database
	class Recipe
	{
		/// <summary>
		/// Database identifier, compared first in both equality methods as a cheap early rejection.
		/// </summary>
		public int dbId;
		public string url;
		public string title;
		public string notes;
		public string htmlCache;
		public string searchTerms;
		/// <summary>
		/// The constructor always overwrites this default with tags_, so callers must pass a
		/// non-null array because both equality methods read tags.Length.
		/// </summary>
		public string[] tags = new string[0];
		
		public Recipe(int dbId_, string url_, string title_, string notes_, string htmlCache_, string searchTerms_, string[] tags_)
		{
			this.dbId = dbId_;
			this.url = url_;
			this.title = title_;
			this.notes = notes_;
			this.htmlCache = htmlCache_;
			this.searchTerms = searchTerms_;
			this.tags = tags_;
		}
		
		// Copy the values from a source recipe to this recipe. (Used to allow us to change the values in the HistoryItem and all of its subitems.)
		public bool CopyFromRecipe(Recipe sourceRecipe)
        {
			// Overwrites fields in place rather than replacing the object, so every holder of this
			// same instance sees the new values; always returns true.
			this.dbId = sourceRecipe.dbId;
			this.url = sourceRecipe.url;
			this.title = sourceRecipe.title;
			this.htmlCache = sourceRecipe.htmlCache;
			this.searchTerms = sourceRecipe.searchTerms;
			this.tags = sourceRecipe.tags;
			return true;
		}

		// Recipe comparison operator
		public bool Equals(Recipe compareTo)
		{
			// First, compare all of the attributes that can be compared very quickly
			if (this.dbId == compareTo.dbId && this.title == compareTo.title && this.htmlCache == compareTo.htmlCache && this.searchTerms == compareTo.searchTerms)
			{
				// Compare the tag arrays
				if (this.tags.Length != compareTo.tags.Length) { return false; } // Different lengths
				// Tags are compared by position, so the same tags in a different order make the
				// recipes unequal.
				for (int i=0; i<this.tags.Length; i++)
				{
					if (this.tags[i] != compareTo.tags[i]) { return false; } // Different tag contents
				}

				// Next, strip out extra characters like http:// https:// www. beginning slashes ending slashes and compare the URLs - users enter URLs in all kinds of variant versions
				string url1 = this.url;
				string url2 = compareTo.url;
				// Only one trailing slash is removed, so "site.com/a//" becomes "site.com/a/".
				if (url1.Length>0 && url1[url1.Length-1]=='/') { url1 = url1.Substring(0,url1.Length-1); } // Strip off the ending slash
				if (url2.Length>0 && url2[url2.Length-1]=='/') { url2 = url2.Substring(0,url2.Length-1); } // Strip off the ending slash
				url1 = RecipeManager.ReplaceCaseInsensitive(url1, "http://www.", "");
				url1 = RecipeManager.ReplaceCaseInsensitive(url1, "https://www.", "");
				url1 = RecipeManager.ReplaceCaseInsensitive(url1, "https://", "");
				url1 = RecipeManager.ReplaceCaseInsensitive(url1, "http://", "");
				url2 = RecipeManager.ReplaceCaseInsensitive(url2, "http://www.", "");
				url2 = RecipeManager.ReplaceCaseInsensitive(url2, "https://www.", "");
				url2 = RecipeManager.ReplaceCaseInsensitive(url2, "https://", "");
				url2 = RecipeManager.ReplaceCaseInsensitive(url2, "http://", "");
				// After normalisation the URLs must match exactly; the fields checked above must
				// already be equal to reach this point.
				if (url1 == url2) { return true; }
			}
			// Reached when any of dbId, title, htmlCache or searchTerms differ, or the normalised
			// URLs differ.
			return false;
		}

		// Recipe comparison operator (NOT including the htmlCache in the comparison)
		public bool EqualsMinusCache(Recipe compareTo)
		{
			// First, compare all of the attributes that can be compared very quickly
			if (this.dbId == compareTo.dbId && this.title == compareTo.title && this.searchTerms == compareTo.searchTerms)
			{
				// Compare the tag arrays
				if (this.tags.Length != compareTo.tags.Length) { return false; } // Different lengths
				// Same positional tag comparison as Equals, so this method can report a match when
				// only the cached page text changed.
				for (int i=0; i<this.tags.Length; i++)
				{
					if (this.tags[i] != compareTo.tags[i]) { return false; } // Different tag contents
				}

				// Next, strip out extra characters like http:// https:// www. beginning slashes ending slashes and compare the URLs - users enter URLs in all kinds of variant versions
				string url1 = this.url;
				string url2 = compareTo.url;
				// URL normalisation matches Equals step for step; changing one without the other
				// would make the two comparisons disagree on URLs.
				if (url1.Length>0 && url1[url1.Length-1]=='/') { url1 = url1.Substring(0,url1.Length-1); } // Strip off the ending slash
				if (url2.Length>0 && url2[url2.Length-1]=='/') { url2 = url2.Substring(0,url2.Length-1); } // Strip off the ending slash
				url1 = RecipeManager.ReplaceCaseInsensitive(url1, "http://www.", "");
				url1 = RecipeManager.ReplaceCaseInsensitive(url1, "https://www.", "");
				url1 = RecipeManager.ReplaceCaseInsensitive(url1, "https://", "");
				url1 = RecipeManager.ReplaceCaseInsensitive(url1, "http://", "");
				url2 = RecipeManager.ReplaceCaseInsensitive(url2, "http://www.", "");
				url2 = RecipeManager.ReplaceCaseInsensitive(url2, "https://www.", "");
				url2 = RecipeManager.ReplaceCaseInsensitive(url2, "https://", "");
				url2 = RecipeManager.ReplaceCaseInsensitive(url2, "http://", "");
				if (url1 == url2) { return true; }
			}
			return false;
		}
	}
	
	class License
	{
		/// <summary>
		/// Set by CheckLicense: false only when the local format check rejected the key, true as
		/// soon as it passes, before any network step runs.
		/// </summary>
		public bool keyIsCorrectFormat;
		/// <summary>
		/// The fourth group of a key must equal one of these entries after being uppercased.
		/// </summary>
		string[] validKeySuffixes = {"J899","8D9S","M9AE","LPAJ","8KE0","AJA2","PLN1","23JX","0NLO","9J1A","37PP","NVIT","Q2M9","6UP6","55KN","YURD","173F","OWF9","W834","BG4K"};
	
		public License()
		{
		}

		// This function generates a "hardware ID" that is supposed to be unique for this computer.
		// The hardware ID is generated by combining the Serial Number of:
		//      1. The Processor
		//      2. The Baseboard (motherboard)
		//      3. The primary hard disk
		//      4. And the mac address
		// Note that this computer ID will change any time one of the above four items changes, 
		// such if you replace the hard disk, or install a new motherboard
		public string GetHardwareId()
		{
			// Any failure in the processor, baseboard or network queries returns "ERROR" instead
			// of a partial ID; only the disk query has its own catch.
			try
			{
				// Processor
				string serialNumber = string.Empty;
				ManagementClass mc = new ManagementClass("win32_processor");
				ManagementObjectCollection moc = mc.GetInstances();
				foreach (ManagementObject mo in moc)
				{
					// serialNumber is always empty on the first pass, so only the first
					// processor's ID is taken.
					if (serialNumber == "")
					{
						serialNumber = mo.Properties["processorID"].Value.ToString();
						break;
					}
				}

				// Motherboard / Baseboard
				string BaseId = "";
				ManagementObjectCollection queryCollection2 = null;
				ManagementObjectSearcher query2 = new ManagementObjectSearcher("Select * From Win32_BaseBoard");
				queryCollection2 = query2.Get();
				foreach (ManagementObject mo in queryCollection2)
				{
					// Only the first baseboard is read; with none, BaseId stays empty.
					BaseId =  mo["SerialNumber"].ToString();
					break;
				}

				// Hard disk
				string diskId = "C" ;
				string diskSN = "";
				// Only volume C: is queried; if that fails, diskSN stays empty and the ID is still
				// built.
				ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + diskId + ":\"");
				try
				{
					disk.Get();
					diskSN = disk["VolumeSerialNumber"].ToString();
				}
				catch
				{
					// If this happens, then the hard disk isn't the C drive, but rather something simpler like the removable media drive (maybe an SD card?)
					// or maybe something weird like an audio DVD.
				}

				// Network Card
				string macAddress = "";
				NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
				foreach (NetworkInterface adapter in nics)
				{
					// The first enumerated adapter is used whatever its type; with no adapters
					// macAddress stays empty.
					macAddress = adapter.GetPhysicalAddress().ToString();
					break; // Just get the MAC address for the first Network Interface, since that will nearly always be the ethernet connection?
				}

				// Strip out any characters that might break server-side syncing (which uses this hardware ID as a key) or licensing key parsing
				serialNumber = StripUnsafe(serialNumber);
				BaseId = StripUnsafe(BaseId);
				macAddress = StripUnsafe(macAddress);
				diskSN = StripUnsafe(diskSN);
				
				// These entries may end up reallly really long - who knows, so cut off the strings anywhere from being longer than 15 characters
				// Should be plenty since each string is fairly unique with 32 characters in the alphabet
				if (serialNumber.Length>15) { serialNumber = serialNumber.Substring(0,15); }
				if (BaseId.Length>15) { BaseId = BaseId.Substring(0,15); }
				if (macAddress.Length>15) { macAddress = macAddress.Substring(0,15); }
				if (diskSN.Length>15) { diskSN = diskSN.Substring(0,15); }
				
				// Reverse the string, so that the Processor's ID will be towards the end of the address
				serialNumber = StrReverse(serialNumber);
				BaseId = StrReverse(BaseId);
				macAddress = StrReverse(macAddress);
				diskSN = StrReverse(diskSN);
				
				// StripUnsafe removes underscores, so underscores appear only as separators; empty
				// parts still leave them, as in "CBA___321". The longest result is 4 x 15 + 3 = 63
				// characters.
				return serialNumber + "_" + BaseId + "_" + macAddress + "_" + diskSN;
			}
			catch
			{
				return "ERROR";
			}
		}

		// CheckLicense accepts a license key and sends it with a request to validate it. Response can be: VALID EXPIRED WRONGHDID CORRUPTED UNKNOWN ERROR
		public string CheckLicense(string key)
		{
			// First see if the licensing key meets a very basic format which will avoid having to send the request off to the server at all
			if (this.KeyHasProperFormat(key) == false) { keyIsCorrectFormat = false; return "WRONGFORMAT"; }
			// Set before the network steps, so it stays true even when the ping or the request
			// later fails.
			keyIsCorrectFormat = true;
			
			// Now check the internet license system to see if this key is valid
			if (this.IsOnline() == false && this.IsOnline() == false && this.IsOnline() == false) { return "ERROR"; } // Try pinging twice, if that fails try one final time. Sometimes ping requests just fail for random reasons.

			// Need to post this
			string reqType = "POST";
			
			// Get the hardware ID and leave in only alpha-numeric characters, trying to strip out any characters that could break passing it through as POST variables
			// Note that the server also strips out anything except numbers A-Z and underscore, and limits the length to 100 characters
			string hardwareId = this.GetHardwareId();
			// GetHardwareId returns at most 63 characters, so this cut never changes its output;
			// "ERROR" from a failed lookup is sent unchanged.
			if (hardwareId.Length>100) { hardwareId = hardwareId.Substring(0, 100); }
			
			// Send a web based service and see if the software is valid
			// Need to send the URI, the post data, the MIME type, and receive the response
			string postData = "var1=" + key + "&var2=" + hardwareId;
			var encoding = new UTF8Encoding();
			byte[] postBytes = encoding.GetBytes(postData);
			string licenseCheckUri = "http://licensing.example/_registration-scripts/_check_key.php";
			string mimeType = "application/x-www-form-urlencoded";
			string responseBody = null;
			// Exceptions from the request or the response, such as timeouts or HTTP errors, are
			// not caught here and reach the caller.
			WebRequest webReq = WebRequest.Create(licenseCheckUri);
			webReq.Method = reqType;
			webReq.ContentType = mimeType;
			webReq.ContentLength = postBytes.Length;
			Stream reqStream = webReq.GetRequestStream();
			reqStream.Write(postBytes, 0, postBytes.Length); // Post the data
			reqStream.Close();
			WebResponse webResp = webReq.GetResponse(); // Get the response
			reqStream = webResp.GetResponseStream();
			StreamReader rdr = new StreamReader(reqStream);
			responseBody = rdr.ReadToEnd();
			rdr.Close();
			reqStream.Close();
			webResp.Close();
			// The server body is returned verbatim, with no trimming or mapping to the listed
			// codes.
			return responseBody;
		}
		
		// Ping to see if we're online
		bool IsOnline()
		{
			try
			{
				System.Net.NetworkInformation.Ping p = new System.Net.NetworkInformation.Ping();
				System.Net.NetworkInformation.PingReply reply = p.Send("licensing.example");
				// Both Success and IcmpError count as reachable; other statuses such as TimedOut
				// return false, and only PingException is caught.
				if (reply.Status == System.Net.NetworkInformation.IPStatus.Success || reply.Status == System.Net.NetworkInformation.IPStatus.IcmpError) 
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (System.Net.NetworkInformation.PingException)
			{
				return false;
			}
		}

		// Reverse a string - used to make the Processor ID at the end of the FUID
		string StrReverse(string inputStr)
		{
			// Reverses UTF-16 code units one by one, which is enough for the character set left
			// after StripUnsafe.
			char[] charArray = inputStr.ToCharArray();
			Array.Reverse( charArray );
			string retVal = new string( charArray );
			return retVal;
		}

		// Reads the processors licensing key from disk, and return it as a string. If the file doesn't exist then return NOTFOUND, if the file is a 0 length file for some reason then return NOTFOUND
		public string ReadKeyFromFile()
		{
			try
			{
				// The relative path resolves against the current working directory, not
				// necessarily the program's folder.
				if (File.Exists("license.key"))
				{
					StreamReader sr = new StreamReader("license.key");
					// A file holding only whitespace trims to empty and is reported as NOTFOUND
					// below.
					string key = sr.ReadToEnd().Trim(); // Trim at the end to get rid of any spaces or newlines
					sr.Close();
					sr.Dispose();
					if (key == "") { return "NOTFOUND"; }
					return key;
				}
				else
				{
					return "NOTFOUND";
				}
			}
			catch
			{
				// Read failures such as denied access return "ERROR", distinct from a missing
				// file.
				return "ERROR";
			}
		}
		
		// Writes a key into the license.key file
		public bool SaveKeyToFile(string key)
		{
			try
			{
				// false means overwrite, so any earlier key is replaced, not appended to.
				StreamWriter sw = new StreamWriter("license.key", false);
				sw.Write(key);
				sw.Close();
				sw.Dispose();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Example: "ab12-cd34-ef56-m9ae" is 19 characters and splits into four 4-character groups
		/// of word characters. Its last group uppercases to "M9AE", which is in the list, so it
		/// returns true.
		/// </summary>
		public bool KeyHasProperFormat(string key)
		{
			// Secret keys should be composed of well overwhelmingly alphanumeric sections separated by dashes
			// A good key would look like: XXXX-XXXX-XXXX-XXXX, although obviously the strictness here does merit adjustment if it
			// becomes necessary to vary passcode lengths (for whatever reason).
			// 1st check: Ensure that the passcode is composed of 4 sections of alphanumeric characters separated by a dash
			if (key == null) { return false; }
			// 19 is four 4-character groups plus three dashes; this cheap check rejects most bad
			// input before splitting.
			if (key.Length != 19) { return false; }
			
			// Split the entries, which will be delimited by a "-" symbol
			string[] keyParts = key.Split(new char[] {'-'});

			// Ensure that there are 4 parts
			if (keyParts.Length != 4) { return false; }

			// Now ensure that each part is 4 characters long
			if (keyParts[0].Length != 4 || keyParts[1].Length != 4 || keyParts[2].Length != 4 || keyParts[3].Length != 4) { return false; }
			
			// Ensure that the key is composed ONLY of alpha-numeric characters (a-z, 0-9)
			if (Regex.IsMatch(keyParts[0], @"^\w*$") == false || Regex.IsMatch(keyParts[1], @"^\w*$") == false || Regex.IsMatch(keyParts[2], @"^\w*$") == false || Regex.IsMatch(keyParts[3], @"^\w*$") == false) { return false; }
			
			// Now ensure that the last section matches one of the entries in the validKeySuffixes array
			if (Array.IndexOf(validKeySuffixes, keyParts[3].ToUpper()) < 0) { return false; }
			
			// Passed ALL the tests, so consider this a valid key.
			// Doesn't necessarily mean this key has been authorized or isn't being used on other computers or is affiliate generated, etc...
			// This method simply checks that the overall format is okay, withOUT needing to send off a query to the server.
			return true;
		}
		
		// Remove some characters that are either dangerous to use as an authenticating key, or have a good chance of screwing up Access' DB syncing or our web licensing
		public string StripUnsafe(string inputStr)
		{
			// "&amp;" is removed before "&"; in the other order "&amp;" would end up as "amp"
			// after ";" is also stripped.
			inputStr = inputStr.Replace("/", "");
			inputStr = inputStr.Replace("$", "");
			inputStr = inputStr.Replace("&amp;", "");
			inputStr = inputStr.Replace("&", "");
			inputStr = inputStr.Replace("+", "");
			inputStr = inputStr.Replace(",", "");
			inputStr = inputStr.Replace(":", "");
			inputStr = inputStr.Replace(";", "");
			inputStr = inputStr.Replace("=", "");
			inputStr = inputStr.Replace("?", "");
			inputStr = inputStr.Replace("@", "");
			inputStr = inputStr.Replace("<", "");
			inputStr = inputStr.Replace(">", "");
			inputStr = inputStr.Replace("%", "");
			inputStr = inputStr.Replace("{", "");
			inputStr = inputStr.Replace("}", "");
			inputStr = inputStr.Replace("|", "");
			inputStr = inputStr.Replace("\\", "");
			inputStr = inputStr.Replace("^", "");
			inputStr = inputStr.Replace("~", "");
			inputStr = inputStr.Replace("[", "");
			inputStr = inputStr.Replace("]", "");
			inputStr = inputStr.Replace("`", "");
			inputStr = inputStr.Replace("'", "");
			inputStr = inputStr.Replace("\"", "");
			// Removing underscores keeps GetHardwareId's "_" separators unambiguous.
			inputStr = inputStr.Replace("_", "");
			// Only the space character is removed; tabs and other whitespace remain.
			inputStr = inputStr.Replace(" ", "");
			return inputStr;
		}
	}
}

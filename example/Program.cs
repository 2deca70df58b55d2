using System;

namespace RecipeManagerNamespace
{
	// Example: checks a licensing key (the first argument, else the one in license.key) for this computer, and keeps it only when it is VALID
	class Program
	{
		static void Main(string[] args)
		{
			License license = new License();
			string key = args.Length > 0 ? args[0] : license.ReadKeyFromFile();
			Console.WriteLine("Hardware ID: " + license.GetHardwareId());
			string answer = license.CheckLicense(key);
			Console.WriteLine("License: " + answer);
			if (answer == "VALID") { license.SaveKeyToFile(key); }
		}
	}
}

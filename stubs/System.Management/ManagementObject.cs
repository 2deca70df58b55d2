// A plain stand-in for WMI (System.Management), which is a part of Windows, with only the members that License.GetHardwareId calls.
// It answers from wmi.txt beside the program, one property a line, such as: Win32_Processor.ProcessorId=BFEBFBFF000906EA
// A class with no lines has no instance, and without wmi.txt every call throws, as when WMI can't be reached.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
	public class ManagementException : Exception
	{
		public ManagementException(string message) : base(message)
		{
		}
	}

	public class PropertyData
	{
		public object Value;
	}

	public class PropertyDataCollection
	{
		string className;

		public PropertyDataCollection(string className_)
		{
			this.className = className_;
		}

		public PropertyData this[string propertyName]
		{
			get
			{
				Dictionary<string, string> properties = ManagementObject.ReadProperties(className);
				if (properties.ContainsKey(propertyName) == false) { throw new ManagementException("Not found: " + className + "." + propertyName); }
				return new PropertyData { Value = properties[propertyName] };
			}
		}
	}

	public class ManagementObjectCollection : List<ManagementObject>
	{
		// All instances of a class: one where wmi.txt has lines for it, else none
		public ManagementObjectCollection(string className)
		{
			if (ManagementObject.ReadProperties(className).Count > 0) { this.Add(new ManagementObject(className)); }
		}
	}

	public class ManagementObject
	{
		protected string className;
		public PropertyDataCollection Properties;

		// The class is what the object path holds before its dot, such as win32_logicaldisk.deviceid="C:"
		public ManagementObject(string path)
		{
			this.className = path.Split('.')[0];
			this.Properties = new PropertyDataCollection(this.className);
		}

		public object this[string propertyName]
		{
			get { return this.Properties[propertyName].Value; }
		}

		// Fetch the object, which isn't there when wmi.txt has no lines for its class
		public void Get()
		{
			if (ReadProperties(className).Count == 0) { throw new ManagementException("Not found: " + className); }
		}

		// Read the properties of one class from wmi.txt, class and property names matched whatever their letter case
		internal static Dictionary<string, string> ReadProperties(string className)
		{
			Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi.txt")))
			{
				Match match = Regex.Match(line, @"^([^.=]+)\.([^=]+)=(.*)$");
				if (match.Success && string.Equals(match.Groups[1].Value, className, StringComparison.OrdinalIgnoreCase))
				{
					properties[match.Groups[2].Value] = match.Groups[3].Value;
				}
			}
			return properties;
		}
	}

	public class ManagementClass : ManagementObject
	{
		public ManagementClass(string className_) : base(className_)
		{
		}

		public ManagementObjectCollection GetInstances()
		{
			return new ManagementObjectCollection(className);
		}
	}

	public class ManagementObjectSearcher
	{
		string className;

		// The class is the one the query selects from, such as: Select * From Win32_BaseBoard
		public ManagementObjectSearcher(string query)
		{
			this.className = Regex.Match(query, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
		}

		public ManagementObjectCollection Get()
		{
			return new ManagementObjectCollection(className);
		}
	}
}

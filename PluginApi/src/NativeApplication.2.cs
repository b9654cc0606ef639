/*
 * Describes an application by display name, description, process name, bundle name, executable
 * path, icon bytes and a parameter string, and picks the identifier that fits the platform. The
 * constructor fills the descriptive fields and leaves ProcessId and MainWindowHandle at their
 * defaults, so other code must set those.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO.Compression;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Windows;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Zalbevan.Midi;
namespace Zalbevan {
	using System;
	using System.Collections.Concurrent;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Drawing;
	using System.IO.Compression;
	using System.Net.Http;
	using System.Net.NetworkInformation;
	using System.Net.Sockets;
	using System.Runtime.CompilerServices;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.Text.Json;
	using System.Windows;
	using System.Xml.Serialization;
	using Newtonsoft.Json;
	using Zalbevan.Midi;
	
	public class NativeApplication
	{
		
		public String DisplayName { get; set; }
		
		public String Description { get; set; }
		
		public String ProcessName { get; set; }
		
		public String BundleName { get; set; }
		
		public String ExecutablePath { get; set; }
		
		public Byte[] Icon { get; set; }
		
		/// <summary>
		/// Stays -1 until a process id is assigned; the constructor does not touch it.
		/// </summary>
		public Int32 ProcessId { get; set; } = -1;
		
		/// <summary>
		/// Stays IntPtr.Zero until a handle is assigned.
		/// </summary>
		public IntPtr MainWindowHandle { get; set; } = IntPtr.Zero;
		
		public String ExecuteApplicationActionParameter { get; set; }
		
		public NativeApplication(String displayName, String processName, String bundleName, Byte[] icon, String executablePath = null, String description = null, String executeApplicationActionParameter = null)
		{
			DisplayName = displayName;
			Description = description;
			ProcessName = processName;
			BundleName = bundleName;
			ExecutablePath = executablePath;
			Icon = icon;
			ExecuteApplicationActionParameter = executeApplicationActionParameter;
		}
		
		/// <summary>
		/// Returns ProcessName on Windows and BundleName elsewhere; the other field is ignored, so
		/// a null in the chosen field comes back as null.
		/// </summary>
		public String GetProcessOrBundleName()
		{
			return Helpers.IsWindows() ? ProcessName : BundleName;
		}
		
		/// <summary>
		/// Uses the same platform split: ExecutablePath on Windows and BundleName elsewhere.
		/// </summary>
		public String GetExecutablePathOrBundleName()
		{
			return Helpers.IsWindows() ? ExecutablePath : BundleName;
		}
	}
}

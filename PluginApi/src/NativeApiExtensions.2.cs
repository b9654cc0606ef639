/*
 * Adds an extension method that reports whether the main application process is present by asking
 * an INativeMethods object for a process id. The name it looks up depends on the platform: a
 * process name on Windows and a bundle identifier elsewhere.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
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
	using System.Diagnostics.CodeAnalysis;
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
	
	public static class NativeApiExtensions
	{
		public static Boolean IsZalbevanRunning(this INativeMethods nativeMethods)
		{
			// A null nativeMethods makes the conditional call yield null, which falls back to -1;
			// only ids above 4 count as running, so -1, 0 and 4 give false while 1234 gives true.
			return (nativeMethods?.GetProcessId(Helpers.IsWindows() ? CommonStrings.ZalbevanProcessName : CommonStrings.ZalbevanBundleIdentifier) ?? -1) > 4;
		}
	}
}

/*
 * Event data describing a process by its id, parent id, file path and name. All four properties
 * are get-only and fixed when the object is built.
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
	
	public class NativeProcessEventArgs : EventArgs
	{
		
		public Int32 ProcessId { get; }
		
		public Int32 ParentProcessId { get; }
		
		public String ProcessFilePath { get; }
		
		public String ProcessName { get; }
		
		/// <summary>
		/// The file path comes before the name here, the reverse of the NativeProcess constructor;
		/// both are strings, so swapping them still compiles.
		/// </summary>
		public NativeProcessEventArgs(Int32 processId, Int32 parentProcessId, String processFilePath, String processName)
		{
			ProcessId = processId;
			ParentProcessId = parentProcessId;
			ProcessName = processName;
			ProcessFilePath = processFilePath;
		}
	}
}

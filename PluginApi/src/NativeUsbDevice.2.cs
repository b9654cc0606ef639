/*
 * Mutable description of a USB device made of an id string, a display name, Vid and Pid integers
 * and a serial port name. It has no constructor, so objects are filled through property setters,
 * and any field left unset keeps its default: null for strings and 0 for the integers.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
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
	using System.ComponentModel;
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
	
	public class NativeUsbDevice
	{
		
		public String DeviceId { get; set; }
		
		public String DisplayName { get; set; }
		
		public Int32 Vid { get; set; }
		
		public Int32 Pid { get; set; }
		
		public String SerialPortName { get; set; }
	}
}

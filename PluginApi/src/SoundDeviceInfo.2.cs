/*
 * Read-only pair of a display name and a device identifier for a sound device, both set once in
 * the constructor.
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
	
	public class SoundDeviceInfo
	{
		
		public String DisplayName { get; }
		
		public String DeviceIdentifier { get; }
		
		/// <summary>
		/// The deviceName parameter is stored in DisplayName; neither argument is checked, so null
		/// or empty values pass through unchanged.
		/// </summary>
		public SoundDeviceInfo(String deviceName, String deviceIdentifier)
		{
			DisplayName = deviceName;
			DeviceIdentifier = deviceIdentifier;
		}
	}
}

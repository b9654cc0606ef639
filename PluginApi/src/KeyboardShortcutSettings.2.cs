/*
 * Holds three settings for sending keyboard shortcuts: two integer delays, each starting at 27
 * when an instance is created, and a flag for sending a key-up event, which starts at false. All
 * three are plain auto-properties with public setters, so any caller can change them, and no value
 * is checked against a range.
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
	
	public class KeyboardShortcutSettings
	{
		
		public Int32 DelayBetweenShortcuts
		{
			get;
			set;
		} = 27;
		
		public Int32 DelayBetweenKeyDownAndUp
		{
			get;
			set;
		} = 27;
		
		public Boolean SendKeyUpEvent
		{
			get;
			set;
		}
	}
}

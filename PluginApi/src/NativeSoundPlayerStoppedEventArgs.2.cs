/*
 * Event data passed when a sound player stops, carrying an object tag and an exception, both
 * stored exactly as given to the constructor.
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
	
	public class NativeSoundPlayerStoppedEventArgs : EventArgs
	{
		
		/// <summary>
		/// Typed as Object, so handlers must cast it to whatever type the raiser supplied; it can
		/// be null.
		/// </summary>
		public Object Tag { get; }
		
		/// <summary>
		/// Stored without a null check, so handlers should test it before use.
		/// </summary>
		public Exception Exception { get; }
		
		public NativeSoundPlayerStoppedEventArgs(Object tag, Exception exception)
		{
			Tag = tag;
			Exception = exception;
		}
	}
}

/*
 * Event data that carries the SessionEndReason for a session-ending notification to handlers.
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
	
	public class NativeSystemSessionEndingEventArgs : EventArgs
	{
		
		/// <summary>
		/// Stored as given without validation; an enum parameter accepts any value of its
		/// underlying type, including one that is not a named member.
		/// </summary>
		public SessionEndReason Reason { get; }
		
		public NativeSystemSessionEndingEventArgs(SessionEndReason reason)
		{
			Reason = reason;
		}
	}
}

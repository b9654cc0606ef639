/*
 * Event data holding one Unicode character, which is set once in the constructor and read through
 * a get-only property.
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
	
	public class NativeKeyboardUnicodeCharacterEventArgs : EventArgs
	{
		
		/// <summary>
		/// Holds a single UTF-16 code unit; a character outside the Basic Multilingual Plane needs
		/// two such units, so it cannot fit in one instance.
		/// </summary>
		public Char UnicodeChar { get; }
		
		public NativeKeyboardUnicodeCharacterEventArgs(Char unicodeChar)
		{
			UnicodeChar = unicodeChar;
		}
	}
}

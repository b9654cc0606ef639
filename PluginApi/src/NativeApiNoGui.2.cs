/*
 * Exposes a process-wide INativeApi loaded without a GUI object, together with its INativeMethods.
 * Both are created on first access and cached afterwards through Lazy.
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
	
	public static class NativeApiNoGui
	{
		/// <summary>
		/// Load receives null for the INativeGui; in the default Lazy mode the factory runs once,
		/// even under concurrent first reads, and its result is kept, including null.
		/// </summary>
		private static readonly System.Lazy<INativeApi> nativeApi = new Lazy<INativeApi>(() => NativeApiLoader.Load(null));
		
		/// <summary>
		/// Reading NativeMethods first forces NativeApi to load, because this factory goes through
		/// the NativeApi property.
		/// </summary>
		private static readonly System.Lazy<INativeMethods> nativeMethods = new Lazy<INativeMethods>(() => NativeApi.GetNativeMethods());
		
		public static INativeApi NativeApi => nativeApi.Value;
		
		public static INativeMethods NativeMethods => nativeMethods.Value;
	}
}

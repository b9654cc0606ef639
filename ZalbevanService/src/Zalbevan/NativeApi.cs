using Zalbevan.Midi;
using Zalbevan.NewInputSender;
using System;

namespace Zalbevan
{
	// NativeApi is the entry point for accessing the native functionality
	public class NativeApi: INativeApi, IDisposable
	{
		internal static NativeApiHelpers Helpers { get; private set; }

		private readonly INativeGui _nativeGui;
		private readonly NativeProcessEvents _nativeProcessEvents;
		private readonly NativeOverlay _zalbevanOverlay;

		private bool _isDisposed;

		/// <summary>
		/// The loaders create it by type name with the host's GUI handle, which is null for a host
		/// without a GUI.
		/// </summary>
		public NativeApi(INativeGui nativeGui)
		{
			this._nativeGui = nativeGui;
			// The process events come from one process watcher and one foreground watcher; a
			// NativeEvents for a single process name can listen to the same two.
			this._nativeProcessEvents = new NativeProcessEvents(new ProcessWatcher(), new ForegroundWatcher());
			this._zalbevanOverlay = new NativeOverlay();
		}

		public void Start()
		{
			// start process notifications immediately
			this._nativeProcessEvents.Start();
		}

		/// <summary>
		/// Process events run from Start until Stop; Dispose(true) calls this too.
		/// </summary>
		public void Stop()
		{
			this._nativeProcessEvents.Stop();
		}

		public IZalbevanMidiDevices GetZalbevanMidiDevices()
		{
			return new ZalbevanMidiDevices();
		}
		
		public IMidiDevice GetMidiDevice()
		{
			return new MidiDevice();
		}

		public INativeMethods GetNativeMethods()
		{
			return new NativeMethods();
		}
		/// <summary>
		/// The keyboard comes from GetInstance rather than a constructor, unlike most sibling
		/// getters.
		/// </summary>
		public INativeKeyboard GetNativeKeyboard()
		{
			return NativeKeyboard.GetInstance();
		}

		/// <summary>
		/// Each getter that uses new hands out a separate instance per call, while the GUI, process
		/// events and overlay getters always return the one shared field.
		/// </summary>
		public INativeUsbEvents GetNativeUsbEvents()
		{
			return new NativeUsbEvents();
		}

		public INativeSystemEvents GetNativeSystemEvents()
		{
			return new NativeSystemEvents();
		}

		public INativeGui GetNativeGui()
		{
			return this._nativeGui;
		}

		public INativeProcessEvents GetNativeProcessEvents()
		{
			return this._nativeProcessEvents;
		}

		public INativeBluetooth GetNativeBluetooth()
		{
			return new NativeBluetooth();
		}

		public INativeOverlay GetNativeOverlay()
		{
			return this._zalbevanOverlay;
		}

		public INativeSoundPlayer CreateNativeSoundPlayer()
		{
			return new SoundPlayer();
		}

		public INativeService GetNativeService()
		{
			return new NativeService();
		}

		/// <summary>
		/// Stop runs only on an explicit Dispose call, never from a finalizer, and the flag makes
		/// repeat calls do nothing, so process events are stopped at most once this way.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this._isDisposed)
			{
				if (disposing)
				{
					this.Stop();
				}

				this._isDisposed = true;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
		}
	}
}

namespace Zalbevan
{
    /// <summary>
    /// Entry point and factory for the platform services a host hands to its plugins (through
    /// PluginLoader.Load); a getter returns null when the platform has no such service.
    /// </summary>
    public interface INativeApi
    {
        void Start();

        void Stop();

        Midi.IZalbevanMidiDevices GetZalbevanMidiDevices();

        Midi.IMidiDevice GetMidiDevice();

        INativeMethods GetNativeMethods();

        INativeKeyboard GetNativeKeyboard();

        INativeUsbEvents GetNativeUsbEvents();

        INativeSystemEvents GetNativeSystemEvents();

        INativeGui GetNativeGui();

        INativeProcessEvents GetNativeProcessEvents();

        INativeBluetooth GetNativeBluetooth();

        INativeOverlay GetNativeOverlay();

        INativeSoundPlayer CreateNativeSoundPlayer();

        INativeService GetNativeService();
    }
}

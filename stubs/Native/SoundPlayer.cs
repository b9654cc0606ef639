// Stand-in for the sound player of the Windows native layer, which is not rebuilt here. It answers as a
// system without sound output devices would: the device list is empty and nothing can be played.
namespace Zalbevan
{
    using System;

    /// <summary>
    /// Plays sounds for the native API.
    /// </summary>
    public class SoundPlayer : INativeSoundPlayer
    {
        public event EventHandler<NativeSoundPlayerStoppedEventArgs> PlaybackStopped;

        public SoundDeviceInfo[] GetOutputDevices() => Array.Empty<SoundDeviceInfo>();

        public Boolean Play(String filePath, String deviceIdentifier, Object tag)
        {
            Tracer.Warning($"SoundPlayer: cannot play '{filePath}' on '{deviceIdentifier}': there is no sound output device");
            return false;
        }

        /// <summary>
        /// Nothing ever plays, so there is nothing to stop.
        /// </summary>
        public void Stop() => Tracer.Trace("SoundPlayer: stopped");

        public void Dispose() => this.Stop();
    }
}

namespace Zalbevan
{
    using System;

    /// <summary>
    /// Plays a sound on an output device and reports when it stops.
    /// </summary>
    public interface INativeSoundPlayer : IDisposable
    {
        event EventHandler<NativeSoundPlayerStoppedEventArgs> PlaybackStopped;

        SoundDeviceInfo[] GetOutputDevices();

        Boolean Play(String filePath, String deviceIdentifier, Object tag);

        void Stop();
    }
}

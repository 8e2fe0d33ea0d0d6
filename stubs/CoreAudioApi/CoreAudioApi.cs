// Stand-in for the CoreAudioApi library (the Vista Core Audio endpoint wrapper). There is no
// Core Audio here: the default render endpoint is one object whose master volume and mute are
// held in memory. Only the members that Form1 calls are present.
namespace CoreAudioApi
{
    public enum EDataFlow { eRender, eCapture, eAll }

    public enum ERole { eConsole, eMultimedia, eCommunications }

    public class MMDeviceEnumerator
    {
        private static readonly MMDevice defaultDevice = new MMDevice();

        public MMDevice GetDefaultAudioEndpoint(EDataFlow dataFlow, ERole role)
        {
            return defaultDevice;
        }
    }

    public class MMDevice
    {
        private readonly AudioEndpointVolume volume = new AudioEndpointVolume();

        public AudioEndpointVolume AudioEndpointVolume
        {
            get { return volume; }
        }
    }

    public class AudioEndpointVolume
    {
        public float MasterVolumeLevelScalar { get; set; } = 0.5f;

        public bool Mute { get; set; }
    }
}

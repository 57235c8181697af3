using System;

namespace PELMEDEX.SIPSoftStation.Internal
{
    /// <summary>
    /// An audio device, known by its driver GUID and described for the user. Two devices are equal
    /// when their GUIDs are. The registry form is "GUID|description".
    /// </summary>
    public class AudioDevice
    {
        /// <summary>The GUID of the primary sound driver, which follows the system's default device.</summary>
        public static readonly Guid PrimaryDriverGuid = Guid.Empty;

        public static readonly AudioDevice Default = new AudioDevice("Primary Sound Driver", PrimaryDriverGuid);

        private AudioDevice(string description, Guid guid)
        {
            Description = description ?? string.Empty;
            Guid = guid;
        }

        public Guid Guid { get; private set; }

        public string Description { get; private set; }

        public bool IsDefaultDevice
        {
            get { return Guid == PrimaryDriverGuid; }
        }

        public static AudioDevice CreateDevice(string description, Guid guid)
        {
            return new AudioDevice(description, guid);
        }

        /// <summary>Reads the "GUID|description" form; anything else is the default device.</summary>
        public static AudioDevice CreateDeviceFromRegistry(string registryValue)
        {
            Guid guid;
            int separator = registryValue == null ? -1 : registryValue.IndexOf('|');
            if (separator < 0 || !Guid.TryParse(registryValue.Substring(0, separator), out guid))
                return Default;
            return new AudioDevice(registryValue.Substring(separator + 1), guid);
        }

        public string ToRegistryKeyString()
        {
            return Guid.ToString("B") + "|" + Description;
        }

        /// <summary>The id the engine is given: the driver GUID.</summary>
        public string GetDeviceId()
        {
            return Guid.ToString("B");
        }

        public override bool Equals(object obj)
        {
            var other = obj as AudioDevice;
            return other != null && other.Guid == Guid;
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }

        public override string ToString()
        {
            return Description;
        }
    }
}

// Stand-ins for the maker's sound, audio device and taskbar libraries (PELMEDEX.Windows.Media,
// .Windows.Audio, .Windows.WindowsApiCodePack.Shell.Taskbar), which can't be had.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace PELMEDEX.Windows.Media
{
    /// <summary>Plays a WAV stream; the framework's player does the work.</summary>
    public class SoundPlayer
    {
        private readonly System.Media.SoundPlayer _player;

        public SoundPlayer(Stream stream)
        {
            _player = new System.Media.SoundPlayer(stream);
        }

        public void PlayLooping()
        {
            _player.PlayLooping();
        }

        public void Stop()
        {
            _player.Stop();
        }
    }
}

namespace PELMEDEX.Windows.Audio
{
    public class DirectSoundDevice
    {
        public DirectSoundDevice(string description, Guid guid)
        {
            Description = description;
            Guid = guid;
        }

        public string Description { get; private set; }
        public Guid Guid { get; private set; }
    }

    /// <summary>
    /// Device stand-in: DirectSound is not on these machines. It lists the primary sound driver
    /// (the empty GUID) for input and output, then the sound cards this machine's sound system
    /// reports in /proc/asound/cards, if any, each with a GUID made from its name.
    /// </summary>
    public class DirectSoundAudio
    {
        public IEnumerable<DirectSoundDevice> InputDevices
        {
            get { return List("Primary Sound Capture Driver"); }
        }

        public IEnumerable<DirectSoundDevice> OutputDevices
        {
            get { return List("Primary Sound Driver"); }
        }

        private static IEnumerable<DirectSoundDevice> List(string primary)
        {
            var devices = new List<DirectSoundDevice> { new DirectSoundDevice(primary, Guid.Empty) };
            const string cards = "/proc/asound/cards";
            if (!File.Exists(cards))
                return devices;
            foreach (var line in File.ReadAllLines(cards))
            {
                int colon = line.IndexOf(" - ", StringComparison.Ordinal);
                if (line.StartsWith(" ", StringComparison.Ordinal) && line.TrimStart().Length > 0 && char.IsDigit(line.TrimStart()[0]) && colon > 0)
                {
                    var name = line.Substring(colon + 3).Trim();
                    using (var md5 = MD5.Create())
                        devices.Add(new DirectSoundDevice(name, new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)))));
                }
            }
            return devices;
        }
    }
}

namespace PELMEDEX.Windows.WindowsApiCodePack.Shell.Taskbar
{
    public interface IPinRemover
    {
        void RemovePin(Form form);
    }

    /// <summary>Plain stand-in: there is no taskbar pinning on these machines, so nothing is removed.</summary>
    public class PinRemover : IPinRemover
    {
        public void RemovePin(Form form)
        {
        }
    }
}

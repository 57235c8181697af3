// Stand-in for the maker's art library (PELMEDEX.Client.Resources), which can't be had: every image
// and icon is a blank placeholder, made in code so that it loads under Mono too.
using System.Drawing;
using System.IO;

namespace PELMEDEX.Client.Resources
{
    internal static class Blank
    {
        public static Image Image()
        {
            return new Bitmap(16, 16);
        }

        /// <summary>A 16x16 fully transparent 32-bit icon, built as .ico bytes.</summary>
        public static Icon Icon()
        {
            const int size = 16, pixels = size * size * 4, mask = size * 4, image = 40 + pixels + mask;
            using (var stream = new MemoryStream())
            using (var w = new BinaryWriter(stream))
            {
                w.Write((short)0); w.Write((short)1); w.Write((short)1);
                w.Write((byte)size); w.Write((byte)size); w.Write((byte)0); w.Write((byte)0);
                w.Write((short)1); w.Write((short)32); w.Write(image); w.Write(6 + 16);
                w.Write(40); w.Write(size); w.Write(size * 2); w.Write((short)1); w.Write((short)32);
                w.Write(0); w.Write(pixels + mask); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
                w.Write(new byte[pixels]);
                var andMask = new byte[mask];
                for (int i = 0; i < mask; i++) andMask[i] = 0xFF;
                w.Write(andMask);
                w.Flush();
                stream.Position = 0;
                return new Icon(stream);
            }
        }
    }

    public static class SoftPhone
    {
        public static class SoftPhoneApp { public static readonly Image Image16 = Blank.Image(); public static readonly Icon Icon = Blank.Icon(); }
        public static class SoftPhoneConnected { public static readonly Icon Icon = Blank.Icon(); }
        public static class SoftPhoneDisconnected { public static readonly Icon Icon = Blank.Icon(); }
        public static class Configuration { public static readonly Image Image16 = Blank.Image(); public static readonly Icon Icon = Blank.Icon(); }
        public static class Options { public static readonly Image Image16 = Blank.Image(); public static readonly Icon Icon = Blank.Icon(); }
        public static class MakeCall { public static readonly Image Image16 = Blank.Image(); public static readonly Icon Icon = Blank.Icon(); }
        public static class Globe { public static readonly Image Image16 = Blank.Image(); }
        public static class Network { public static readonly Image Image16 = Blank.Image(); }
        public static class AudioTuningWizard { public static readonly Image Image16 = Blank.Image(); }
        public static class PhoneHold { public static readonly Image Image16 = Blank.Image(); }
        public static class PhoneDisconnect { public static readonly Image Image16 = Blank.Image(); }
        public static class PhoneCall { public static readonly Image Image16 = Blank.Image(); }
        public static class Eraser { public static readonly Image Image16 = Blank.Image(); }
        public static class PhoneMute { public static readonly Image Image16 = Blank.Image(); }
        public static class PhonePickUp { public static readonly Image Image16 = Blank.Image(); }
    }

    public static class Generic
    {
        public static class Error { public static readonly Image Image = Blank.Image(); }
        public static class Warning { public static readonly Image Image = Blank.Image(); }
        public static class Help { public static readonly Image Image16 = Blank.Image(); }
    }

    public static class InteractionClient
    {
        public static class Config
        {
            public static class PageError { public static readonly Image Bitmap16 = Blank.Image(); }
        }
    }
}

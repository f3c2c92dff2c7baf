// Stand-in for GoblinXNA's camera capture and marker tracking devices. The camera gives blank
// frames of its resolution's size; the tracker reads its calibration file, and once it has
// processed a frame it reports every marker array found at the identity pose.
using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace GoblinXNA.Device.Generic
{
    public enum FrameRate { _30Hz }

    public enum Resolution { _640x480 }

    public enum ImageFormat { R8G8B8_24 }
}

namespace GoblinXNA.Device.Capture
{
    using GoblinXNA.Device.Generic;

    public interface IVideoCapture
    {
        int Width { get; }
        int Height { get; }
        void InitVideoCapture(int videoDeviceID, FrameRate framerate, Resolution resolution, ImageFormat format, bool grayscale);
        byte[] GetImage();
    }

    public class DirectShowCapture : IVideoCapture
    {
        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// The frame size is read from the resolution's name, such as _640x480.
        /// </summary>
        public void InitVideoCapture(int videoDeviceID, FrameRate framerate, Resolution resolution, ImageFormat format, bool grayscale)
        {
            string[] size = resolution.ToString().TrimStart('_').Split('x');
            Width = int.Parse(size[0]);
            Height = int.Parse(size[1]);
        }

        /// <summary>
        /// A black frame, three bytes a pixel.
        /// </summary>
        public byte[] GetImage() { return new byte[Width * Height * 3]; }
    }
}

namespace GoblinXNA.Device.Vision
{
    public interface IMarkerTracker
    {
        void InitTracker(int imageWidth, int imageHeight, string calibrationFile, double markerSize);
        void ProcessImage(byte[] image);
        bool FindMarker(string markerConfigFile, out Matrix pose);
    }

    internal static class DataFile
    {
        /// <summary>
        /// A relative name is taken from the program's own folder; a missing file throws.
        /// </summary>
        internal static XDocument Load(string fileName)
        {
            return XDocument.Load(Path.Combine(AppContext.BaseDirectory, fileName));
        }
    }
}

namespace GoblinXNA.Device.Vision.Marker
{
    public class ALVARMarkerTracker : IMarkerTracker
    {
        private bool _frameProcessed;

        public float MaxMarkerError { get; set; }

        public void InitTracker(int imageWidth, int imageHeight, string calibrationFile, double markerSize)
        {
            DataFile.Load(calibrationFile);
        }

        public void ProcessImage(byte[] image) { _frameProcessed = true; }

        public bool FindMarker(string markerConfigFile, out Matrix pose)
        {
            pose = Matrix.Identity;
            return _frameProcessed;
        }
    }
}

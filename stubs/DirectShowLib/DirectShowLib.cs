// A stand-in for DirectShow and its devices, on machines without it; on Windows the real
// DirectShowLib takes its place. Only device enumeration runs here: the devices of each
// category come from the environment variable DIRECTSHOW_DEVICES. The capture graph types
// are declarations of the members VideoCap calls, with no graph behind them.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    /// <summary>
    /// Callback of the sample grabber for each sample or buffer.
    /// </summary>
    public interface ISampleGrabberCB
    {
        int SampleCB(double SampleTime, IMediaSample pSample);
        int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    public interface IMediaSample { }

    public interface IBaseFilter { }

    public interface IPin { }

    public interface IFileSinkFilter { }

    public interface IVideoWindow
    {
        int put_Owner(IntPtr owner);
        int put_WindowStyle(WindowStyle windowStyle);
        int put_Visible(OABool visible);
        int SetWindowPosition(int left, int top, int width, int height);
    }

    public interface IMediaControl
    {
        int Run();
        int Pause();
        int Stop();
    }

    public interface IMediaEventEx
    {
        int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData);
    }

    public interface IGraphBuilder
    {
        int AddFilter(IBaseFilter pFilter, string pName);
        int Connect(IPin ppinOut, IPin ppinIn);
    }

    public interface ICaptureGraphBuilder2
    {
        int SetFiltergraph(IGraphBuilder pfg);
        int SetOutputFileName(Guid pType, string lpstrFile, out IBaseFilter ppbf, out IFileSinkFilter ppSink);
        int FindInterface(Guid pCategory, Guid pType, IBaseFilter pbf, Guid riid, out object ppint);
    }

    public interface ISampleGrabber
    {
        int SetMediaType(AMMediaType pmt);
        int GetConnectedMediaType(AMMediaType pmt);
        int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    public interface IAMVideoControl
    {
        int GetCaps(IPin pPin, out VideoControlFlags pCapsFlags);
        int SetMode(IPin pPin, VideoControlFlags Mode);
        int GetMode(IPin pPin, out VideoControlFlags Mode);
    }

    public interface IAMStreamConfig
    {
        int SetFormat(AMMediaType pmt);
        int GetFormat(out AMMediaType pmt);
    }

    public interface IConfigAsfWriter
    {
        int ConfigureFilterUsingProfileGuid(Guid guidProfile);
    }

    /// <summary>
    /// Entry of a graph in the running object table.
    /// </summary>
    public class DsROTEntry : IDisposable
    {
        public void Dispose() { }
    }

    public class FilterGraph { }

    public class CaptureGraphBuilder2 { }

    public class SmartTee { }

    public class SampleGrabber { }

    public class VideoRendererDefault { }

    /// <summary>
    /// Finds a pin of a filter; with no filters here, there is none to find.
    /// </summary>
    public static class DsFindPin
    {
        public static IPin ByDirection(IBaseFilter vSource, PinDirection vDir, int iIndex)
        {
            return null;
        }

        public static IPin ByName(IBaseFilter vSource, string vPinName)
        {
            return null;
        }

        public static IPin ByCategory(IBaseFilter vSource, Guid PinCategory, int iIndex)
        {
            return null;
        }
    }

    /// <summary>
    /// A device of a filter category.
    /// </summary>
    public class DsDevice
    {
        private string m_Name;

        private DsDevice(string name)
        {
            m_Name = name;
        }

        /// <summary>
        /// Friendly name of the device.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// Moniker of the device; this stand-in has none to give.
        /// </summary>
        public IMoniker Mon
        {
            get { return null; }
        }

        /// <summary>
        /// Devices of a category, in the order DIRECTSHOW_DEVICES gives them:
        /// entries "Category=Device name" separated by ';', Category being a member name of FilterCategory.
        /// </summary>
        /// <param name="category">Category of the devices.</param>
        /// <returns>The devices, none if the variable is unset or empty.</returns>
        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            string strCategory = typeof(FilterCategory).GetFields().First(f => category.Equals(f.GetValue(null))).Name + "=";
            string strDevices = Environment.GetEnvironmentVariable("DIRECTSHOW_DEVICES") ?? "";
            return strDevices.Split(';')
                .Where(s => s.StartsWith(strCategory))
                .Select(s => new DsDevice(s.Substring(strCategory.Length)))
                .ToArray();
        }
    }

    public static class DsError
    {
        /// <summary>
        /// Throws the exception of a failing HRESULT.
        /// </summary>
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
    }

    public static class DsUtils
    {
        /// <summary>
        /// Frees the format block of a media type.
        /// </summary>
        public static void FreeAMMediaType(AMMediaType mt)
        {
            if (mt.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mt.formatPtr);
                mt.formatPtr = IntPtr.Zero;
            }
        }
    }

    // The GUIDs below are keys of this stand-in only; the real ones come with DirectShowLib.
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = Guid.NewGuid();
        public static readonly Guid AudioInputDevice = Guid.NewGuid();
        public static readonly Guid VideoCompressorCategory = Guid.NewGuid();
        public static readonly Guid AudioCompressorCategory = Guid.NewGuid();
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = Guid.NewGuid();
    }

    public static class MediaType
    {
        public static readonly Guid Video = Guid.NewGuid();
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB24 = Guid.NewGuid();
        public static readonly Guid Avi = Guid.NewGuid();
        public static readonly Guid Asf = Guid.NewGuid();
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = Guid.NewGuid();
    }

    public enum PinDirection
    {
        Input,
        Output
    }

    [Flags]
    public enum VideoControlFlags
    {
        FlipVertical = 1,
        Trigger = 2
    }

    [Flags]
    public enum WindowStyle
    {
        Child = 1,
        ClipChildren = 2
    }

    public enum OABool
    {
        True = -1
    }

    /// <summary>
    /// Media type of a pin or a sample.
    /// </summary>
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public Guid formatType;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int Width;
        public int Height;
        public short BitCount;
    }

    /// <summary>
    /// Format block of a video media type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;
    }
}

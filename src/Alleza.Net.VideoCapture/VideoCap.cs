using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DirectShowLib;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
namespace Alleza.Net.VideoCapture
{
    /// <summary>
    /// Display video and audio capture device such as Camera, Video Tuner, TV Tuner, Microphone.
    ///Your application can capture image, video and save as .avi, .wmv, .asf file. 
    ///VideoCap took advantage of DirectShow companied with Windows to build powerful
    ///SDK for video capture purpose as close to best solution.
    /// <para>경고</para>
    /// 테스트 버전의 유통 기한이 2014년 12월 30일까지 입니다.<p/>
    ///<para>Example:</para>
    /// <code>
    ///         // Initial video prarater
    ///         this.axVideoCap1.CaptureType = 0; // Avi    1-Wmv 2-preview(Display Only) 
    ///         this.axVideoCap1.SampleWidth = 800;
    ///         this.axVideoCap1.SampleHeight = 600;
    ///         this.axVideoCap1.AVIVideoWidth = 800;
    ///         this.axVideoCap1.AVIVideoHeight = 600;
    ///         this.axVideoCap1.VideoFrameRate = 10;
    ///  
    ///         // you can get all avialable video device and audio device.
    ///         numVideoDevice = this.axVideoCap1.GetVideoDeviceCount();
    ///         for (int j = 0; j < numVideoDevice; j++)
    ///         {
    ///             String moniker = this.axVideoCap1.GetVideoDeviceName(j);
    ///             
    ///             this.axVideoCap1.VideoDevice = j;//camera
    ///             break;
    ///         }
    ///         int numAudioDevice = this.axVideoCap1.GetAudioDeviceCount();
    ///         for (int j = 0; j < numAudioDevice; j++)
    ///         {
    ///             moniker = this.axVideoCap1.GetAudioDeviceName(j);
    ///             this.axVideoCap1.AudioDevice = j;//mic
    ///             break;
    ///         }
    /// 
    ///        // start capture devcie and save as video file
    ///         this.axVideoCap1.CaptureType = 0;
    ///         this.axVideoCap1.StartCapture("d:\\video.avi");
    ///         idStart = 1;
    /// 
    ///        // stop capture
    ///        this.axVideoCap1.StopCapture();
    ///        idStart = 0;
    /// 
    ///        // Grab current capture device display view from capture device and save to local jpeg file.
    ///        System.Drawing.Bitmap picCap;
    ///        picCap = this.axVideoCap1.GetCurBitmap();
    ///        String imgFileName = "d:\\car.Jpeg";
    ///        picCap.Save(imgFileName, System.Drawing.Imaging.ImageFormat.Jpeg);
    ///  
    /// </code>
    /// </summary>
    /// 
    /// <example>
    /// The following example demonstrates capture audio and video from camera and microphone, display in local window and save as local file.
    /// <code>
    ///         // Initial video prarater
    ///         this.axVideoCap1.CaptureType = 0; // Avi    1-Wmv 2-preview(Display Only) 
    ///         this.axVideoCap1.SampleWidth = 800;
    ///         this.axVideoCap1.SampleHeight = 600;
    ///         this.axVideoCap1.AVIVideoWidth = 800;
    ///         this.axVideoCap1.AVIVideoHeight = 600;
    ///         this.axVideoCap1.VideoFrameRate = 10;
    ///  
    ///         // you can get all avialable video device and audio device.
    ///         numVideoDevice = this.axVideoCap1.GetVideoDeviceCount();
    ///         for (int j = 0; j < numVideoDevice; j++)
    ///         {
    ///             String moniker = this.axVideoCap1.GetVideoDeviceName(j);
    ///             
    ///             this.axVideoCap1.VideoDevice = j;//camera
    ///             break;
    ///         }
    ///         int numAudioDevice = this.axVideoCap1.GetAudioDeviceCount();
    ///         for (int j = 0; j < numAudioDevice; j++)
    ///         {
    ///             moniker = this.axVideoCap1.GetAudioDeviceName(j);
    ///             this.axVideoCap1.AudioDevice = j;//mic
    ///             break;
    ///         }
    /// 
    ///        // start capture devcie and save as video file
    ///         this.axVideoCap1.CaptureType = 0;
    ///         this.axVideoCap1.StartCapture("d:\\video.avi");
    ///         idStart = 1;
    /// 
    ///        // stop capture
    ///        this.axVideoCap1.StopCapture();
    ///        idStart = 0;
    /// 
    ///        // Grab current capture device display view from capture device and save to local jpeg file.
    ///        System.Drawing.Bitmap picCap;
    ///        picCap = this.axVideoCap1.GetCurBitmap();
    ///        String imgFileName = "d:\\car.Jpeg";
    ///        picCap.Save(imgFileName, System.Drawing.Imaging.ImageFormat.Jpeg);
    /// </code>
    /// </example>
    /// 
    public partial class VideoCap : UserControl, ISampleGrabberCB
    {
        /// <summary>
        /// Capture file format (AVI or WMV or Preview only).
        /// </summary>
        private enum CaptureFormat
        {
            /// <summary>
            /// Capture to AVI file.
            /// </summary>
            Avi,
            /// <summary>
            /// Capture to WMV file.
            /// </summary>
            Wmv,
            /// <summary>
            /// Only preview capture device view like camera display on your local window but doesn’t save to file.
            /// </summary>
            Preview
        }
        /// <summary>
        /// Video play state status define
        /// </summary>
        private enum PlayState
        {
            Stopped,
            Paused,
            Running,
            Init
        }
        /// <summary>
        /// A width and height pair used only for the preset frame size list.
        /// </summary>
        private struct VideoFormat
        {
            public int VideoWidth;
            public int VideoHeight;
        }
        /// <summary>
        /// The device and compressor index properties refer into these lists, which are filled once
        /// in the constructor.
        /// </summary>
        List<DsDevice> VideoDeviceList = new List<DsDevice>();
        List<DsDevice> AudioDeviceList = new List<DsDevice>();
        /// <summary>
        /// Allocated in Click and filled by BufferCB. It is freed in GetCurBitmap on success or in
        /// Click on failure.
        /// </summary>
        private IntPtr m_ipBuffer = IntPtr.Zero;
        List<DsDevice> VideoCompressionList = new List<DsDevice>();
        List<DsDevice> AudioCompressionList = new List<DsDevice>();
        List<VideoFormat> VideoFrameSizeList = new List<VideoFormat>();
        string _LicenseKey = "5";

        #region "Definition"
        /// <summary>
        /// This is WM_APP (0x8000) plus 1, the message number the graph uses to post its events to
        /// this control.
        /// </summary>
        private const int WM_GRAPHNOTIFY = 0x8000 + 1;
        private IVideoWindow _videoWindow = null;
        private IMediaControl _mediaControl = null;
        private IMediaEventEx _mediaEventEx = null;
        private IGraphBuilder _graphBuilder = null;
        private ICaptureGraphBuilder2 _captureGraphBuilder = null;
        /// <summary>
        /// Updated only when Run, Stop or Pause succeed. CloseInterfaces resets it to Stopped.
        /// </summary>
        private PlayState currentState = PlayState.Stopped;
        private IBaseFilter asfWriter = null;
        private DsROTEntry rot = null;
        private IBaseFilter _pRenderer = null;
        private IBaseFilter _pSmartTee = null;
        private IBaseFilter _pSmartTee2 = null;
        // sample grabber
        private ISampleGrabber _sampGrabber = null;
        // Dshow com DLL function definition
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, [MarshalAs(UnmanagedType.U4)] int Length);
        //signaled when we want a snapshot
        private ManualResetEvent m_PictureReady = null;
        //	signals that we want a snapshot
        private bool m_WantOne = false;
        private IAMVideoControl m_VidControl = null;
        private IPin _pSurOutPin = null;
        private IBaseFilter sourceFilter = null;
        private IBaseFilter _AudioCapDevice = null;
        private IFileSinkFilter pTmpSink;
        private IPin m_pinStill = null;
        private DsDevice VideoDevice2 = null;
        string _strCapFileName;
        IBaseFilter AudioCompressionFilter = null;
        IBaseFilter VideoCompressionFilter = null;
        private bool _UseVideoCompression = false;
        private bool _UseAudioCompression = false;
        private int _iVideoCompressionTypeIndex = 0;
        private int _iAudioCompressionTypeIndex = 0;
        private int _iVideoDeviceTypeIndex = 0;
        private int _iAudioDeviceTypeIndex = 0;
        private CaptureFormat _CaptureType;
        private int _iAVIVideoFrameRate = 0;
        private int _iAVIVideoWidth = 0;
        private int _iAVIVideoHeight = 0;
        private int _iVideoWidth = 0;
        private int _iVideoHeight = 0;
        private int _istride = 0;
        #endregion
        #region "Public Interface"
        /// <summary>
        /// Compress output file with video compression such as uncompress, Intel H.263 codec, Indeo® video 5.10.
        /// </summary>
        public bool UseVideoCompression
        {
            get { return _UseVideoCompression; }
            set { _UseVideoCompression = value; }
        }
        /// <summary>
        /// Compress output file with audio compression such as ADPCM, CCITT A-Law.
        /// </summary>
        public bool UseAudioCompression
        {
            get { return _UseAudioCompression; }
            set { _UseAudioCompression = value; }
        }
        /// <summary>
        /// Video compression type index.
        /// </summary>
        public int VideoCompression
        {
            get { return _iVideoCompressionTypeIndex; }
            set { _iVideoCompressionTypeIndex = value; }
        }
        /// <summary>
        /// Audio compression type index.
        /// </summary>
        public int AudioCompression
        {
            get { return _iAudioCompressionTypeIndex; }
            set { _iAudioCompressionTypeIndex = value; }
        }
        /// <summary>
        /// Video capture device index refer to VideoDeviceList enumeration.
        /// </summary>
        public int VideoDevice
        {
            get { return _iVideoDeviceTypeIndex; }
            set { _iVideoDeviceTypeIndex = value; }
        }
        /// <summary>
        /// Audio capture device index refer to AudioDeviceList enumeration.
        /// </summary>
        public int AudioDevice
        {
            get { return _iAudioDeviceTypeIndex; }
            set { _iAudioDeviceTypeIndex = value; }
        }
        /// <summary>
        /// Capture file format (AVI or WMV or Preview only).
        /// </summary>
        public int CaptureType
        {
            // The setter is write-only. Values other than 0, 1 or 2 leave the previous capture
            // type unchanged.
            set
            {
                if (value == 0)
                    _CaptureType = CaptureFormat.Avi;
                else if (value == 1)
                    _CaptureType = CaptureFormat.Wmv;
                else if (value == 2)
                    _CaptureType = CaptureFormat.Preview;
            }
        }
        /// <summary>
        /// The license key obtained when the control is created.
        /// </summary>
        public string LicenseKey
        {
            get { return _LicenseKey; }
            set { _LicenseKey = value; }
        }
        /// <summary>
        /// Video frame rate
        /// </summary>
        public int VideoFrameRate
        {
            // A value of 0 or less leaves the device's own frame rate in SetConfigParms.
            set { _iAVIVideoFrameRate = value; }
            get { return _iAVIVideoFrameRate; }
        }
        /// <summary>
        /// Output AVI file width
        /// </summary>
        public int AVIVideoWidth
        {
            // Used both for the capture pin format and for SetConfigParms. A value of 0 leaves the
            // device width.
            set { _iAVIVideoWidth = value; }
            get { return _iAVIVideoWidth; }
        }
        /// <summary>
        /// Output AVI file height
        /// </summary>
        public int AVIVideoHeight
        {
            set { _iAVIVideoHeight = value; }
            get { return _iAVIVideoHeight; }
        }
        /// <summary>
        /// Capture image width
        /// </summary>
        public int SampleWidth
        {
            // SaveSizeInfo overwrites this with the width the grabber actually connected at.
            set { _iVideoWidth = value; }
            get { return _iVideoWidth; }
        }
        /// <summary>
        /// Capture image height
        /// </summary>
        public int SampleHeight
        {
            set { _iVideoHeight = value; }
            get { return _iVideoHeight; }
        }
        /// <summary>
        /// Capture image stride
        /// </summary>
        public int SampleStride
        {
            // SaveSizeInfo computes this. Click sizes the snapshot buffer from it.
            set { _istride = value; }
            get { return _istride; }
        }
        /// <summary>
        /// 초기 생성자 함수
        /// </summary>
        public VideoCap()
        {
            this.InitializeComponent();
       
            this.VideoFrameRate = 15;
            this.AVIVideoWidth = 640;
            this.AVIVideoHeight = 480;
            // Defaults to preview only, 15 fps and 640x480. Those match the last preset added
            // below.
            this.CaptureType = 2;
            this._iVideoDeviceTypeIndex = 0;
            this._iAudioDeviceTypeIndex = 0;
            this.UseVideoCompression = false;
            this.UseAudioCompression = false;
            
            //Audio Input device
            DsDevice[] audioDevices = DsDevice.GetDevicesOfCat(DirectShowLib.FilterCategory.AudioInputDevice);
            int iTotalAudioCaptureCount = audioDevices.Count();
            for (int iTmp = 0; iTmp < iTotalAudioCaptureCount; iTmp++)
            {
                AudioDeviceList.Add(audioDevices[iTmp]);
            }
            DsDevice[] videoDevices = DsDevice.GetDevicesOfCat(DirectShowLib.FilterCategory.VideoInputDevice);
            int iTotalVideoCaptureCount = videoDevices.Count();
            for (int iTmp = 0; iTmp < iTotalVideoCaptureCount; iTmp++)
            {
                VideoDeviceList.Add(videoDevices[iTmp]);
            }
            // Video Compression
            DsDevice[] VCompressionList = DsDevice.GetDevicesOfCat(FilterCategory.VideoCompressorCategory);
            int iTotalVCompressionDevice = VCompressionList.Count();
            for (int iTmp = 0; iTmp < iTotalVCompressionDevice; iTmp++)
            {
                // The name match ignores case. If several entries match, the last one wins; if
                // none match, the index stays 0, meaning the first compressor.
                if (VCompressionList[iTmp].Name.ToLower() == "microsoft video 1")
                {
                    this.VideoCompression = iTmp;
                }
                this.VideoCompressionList.Add(VCompressionList[iTmp]);
            }
            // Audio Compression
            DsDevice[] ACompressionList = DsDevice.GetDevicesOfCat(FilterCategory.AudioCompressorCategory);
            int iTotalACompressionDevice = ACompressionList.Count();
            for (int iTmp = 0; iTmp < iTotalACompressionDevice; iTmp++)
            {
                // The same rule applies for the default audio compressor.
                if (ACompressionList[iTmp].Name.ToLower() == "pcm")
                {
                    this.AudioCompression = iTmp;
                }
                this.AudioCompressionList.Add(ACompressionList[iTmp]);
            }

            // Presets are kept in ascending size. Index 3 is 640x480.
            VideoFrameSizeList.Clear();
            SetVideoFormat(160, 120);
            SetVideoFormat(176, 144);
            SetVideoFormat(320, 240);
            SetVideoFormat(640, 480);
        }
        /// <summary>
        /// Video capture size list
        /// </summary>
        /// <param name="iWidth">width</param>
        /// <param name="iHeight">height</param>
        private void SetVideoFormat (int iWidth, int iHeight)
        {
            VideoFormat vTmp = new VideoFormat();
            vTmp.VideoWidth = iWidth;
            vTmp.VideoHeight = iHeight;
            this.VideoFrameSizeList.Add(vTmp);
        }
        /// <summary>
        /// Initial Capture Graph
        /// </summary>
        private void InitControl()
        {
            // The graph needs at least one audio and one video device. Otherwise nothing is built,
            // _mediaControl stays null and Start does nothing.
            int cnt_AudioDevice = AudioDeviceList.Count();
            int cnt_VideoDevice = VideoDeviceList.Count();
            if ((cnt_AudioDevice <= 0) || (cnt_VideoDevice <= 0))
                return;
            this.CloseInterfaces();
            _graphBuilder = new FilterGraph() as IGraphBuilder;
            _captureGraphBuilder = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;
            _mediaControl = _graphBuilder as IMediaControl;
            _videoWindow = _graphBuilder as IVideoWindow;
            _mediaEventEx = _graphBuilder as IMediaEventEx;
            // Reading Handle creates the control's window if it doesn't exist yet. Graph events
            // are posted to it as WM_GRAPHNOTIFY.
            _mediaEventEx.SetNotifyWindow(this.Handle, WM_GRAPHNOTIFY, IntPtr.Zero);

            VideoCapture();
        }
        /// <summary>
        /// Find instance handle from Filter Moniker(Device ID).
        /// </summary>
        /// <param name="mon">Filter Moniker pointers</param>
        /// <returns>Instance handle</returns>
        private IBaseFilter FindFilterByMoniker(System.Runtime.InteropServices.ComTypes.IMoniker mon)
        {
            object oTmp = null;
            Guid gBaseFilter = typeof(IBaseFilter).GUID;
            mon.BindToObject(null, null, ref gBaseFilter, out oTmp);
            return (IBaseFilter)oTmp;
        }
        /// <summary>
        /// Initial Video Capture Filter graph. 
        /// </summary>
        private void VideoCapture()
        {
            int hr = 0;
            hr = _captureGraphBuilder.SetFiltergraph(_graphBuilder);
            DsError.ThrowExceptionForHR(hr);

            m_PictureReady = new ManualResetEvent(false);

            IPin pSmartTee2In = null;
            IPin pSmartTee2Out0 = null;
            // The device and compressor indexes are not range-checked. An index outside the
            // enumerated list throws ArgumentOutOfRangeException from the List indexer.
            sourceFilter = FindFilterByMoniker(VideoDeviceList[_iVideoDeviceTypeIndex].Mon);
            _AudioCapDevice = FindFilterByMoniker(AudioDeviceList[_iAudioDeviceTypeIndex].Mon);
            if (this.UseVideoCompression == true)
                VideoCompressionFilter = FindFilterByMoniker(this.VideoCompressionList[_iVideoCompressionTypeIndex].Mon);
            if (this.UseAudioCompression == true)
                AudioCompressionFilter = FindFilterByMoniker(this.AudioCompressionList[_iAudioCompressionTypeIndex].Mon);

            hr = _graphBuilder.AddFilter(sourceFilter, "Video Capture");
            DsError.ThrowExceptionForHR(hr);
            hr = _graphBuilder.AddFilter(_AudioCapDevice, "Audio Capture");
            DsError.ThrowExceptionForHR(hr);


            _pSmartTee = (IBaseFilter)new SmartTee();
            hr = _graphBuilder.AddFilter(_pSmartTee, "Smart Tee");
            DsError.ThrowExceptionForHR(hr);


            // InitControl calls CloseInterfaces just before this, and that nulls m_pinStill, so
            // this branch runs on every build. pSmartTee2Out0 and m_pinStill come only from here,
            // and every writer and tee connection below depends on them.
            if (this.m_pinStill == null)
            {
                IPin pPin = null;
                pPin = DsFindPin.ByCategory(sourceFilter, PinCategory.Capture, 0);
                _pSmartTee2 = (IBaseFilter)new SmartTee();

                hr = _graphBuilder.AddFilter(_pSmartTee2, "Smart Tee2");

                DsError.ThrowExceptionForHR(hr);
                pSmartTee2In = DsFindPin.ByDirection(_pSmartTee2, PinDirection.Input, 0);
                hr = _graphBuilder.Connect(pPin, pSmartTee2In);
                // find pin
                m_pinStill = DsFindPin.ByName(_pSmartTee2, "Preview"); //configure Preview帧捕获时的引脚信息

                pSmartTee2Out0 = DsFindPin.ByDirection(_pSmartTee2, PinDirection.Output, 0);

                // Asks the device pin for 24 bits per pixel at the AVI size. A width or height of
                // 0 leaves the device's own value.
                SetPinConfigParms(pPin, _iAVIVideoWidth, _iAVIVideoHeight, 24);

                if (pPin != null)
                {
                    Marshal.ReleaseComObject(pPin);
                }
                pPin = null;
            }
            IPin pAudioOut = null;
            pAudioOut = DsFindPin.ByDirection(_AudioCapDevice, PinDirection.Output, 0);
            IPin pSmartTeeIn = null;
            IPin pSmartTeeCapture = null;
            IPin pSmartTeePreview = null;

            pSmartTeeIn = DsFindPin.ByDirection(_pSmartTee, PinDirection.Input, 0);
            hr = _graphBuilder.Connect(m_pinStill, pSmartTeeIn);

            pSmartTeeCapture = DsFindPin.ByName(_pSmartTee, "Capture");
            pSmartTeePreview = DsFindPin.ByName(_pSmartTee, "Preview");
            if (this._CaptureType == CaptureFormat.Wmv)
            {
                asfWriter = ConfigAsf(_captureGraphBuilder, _strCapFileName);

                IPin pAsfAudioIn = null;
                IPin pAsfVideoIn = null;
                // On the ASF writer, input 0 takes audio and input 1 takes video.
                pAsfAudioIn = DsFindPin.ByDirection(this.asfWriter, PinDirection.Input, 0);
                hr = _graphBuilder.Connect(pAudioOut, pAsfAudioIn);
                pAsfVideoIn = DsFindPin.ByDirection(this.asfWriter, PinDirection.Input, 1);
                hr = _graphBuilder.Connect(pSmartTee2Out0, pAsfVideoIn);

                if (pAsfAudioIn != null)
                {
                    Marshal.ReleaseComObject(pAsfAudioIn);
                }
                pAsfAudioIn = null;
            }
            IBaseFilter pMux = null;
            IPin audioIpin = null;
            IPin videoIpin = null;
            IFileSinkFilter pFileWriter = null;
            if (this._CaptureType == CaptureFormat.Avi)
            {
                if ((this.UseVideoCompression == false) && (this.UseAudioCompression == false))
                {
                    SetConfigParms(_captureGraphBuilder, sourceFilter,
                        this._iAVIVideoFrameRate, this._iAVIVideoWidth, this._iAVIVideoHeight);
                    hr = _captureGraphBuilder.SetOutputFileName(MediaSubType.Avi, _strCapFileName, out pMux, out pFileWriter);
                    videoIpin = DsFindPin.ByDirection(pMux, PinDirection.Input, 0);//Video input, pin 
                    hr = _graphBuilder.Connect(pSmartTee2Out0, videoIpin);

                    // Input 1 is looked up only after the video pin is connected, because the AVI
                    // mux adds a further input pin each time one gets connected.
                    audioIpin = DsFindPin.ByDirection(pMux, PinDirection.Input, 1);//Audio input pin
                    hr = _graphBuilder.Connect(pAudioOut, audioIpin);
                }
                else
                {
                    SetConfigParms(_captureGraphBuilder, sourceFilter,
                        this._iAVIVideoFrameRate, this._iAVIVideoWidth, this._iAVIVideoHeight);
                    hr = _captureGraphBuilder.SetOutputFileName(MediaSubType.Avi, _strCapFileName, out pMux, out pFileWriter);

                    if (this.UseVideoCompression == true)
                    {
                        hr = _graphBuilder.AddFilter(VideoCompressionFilter, "Video Compression Filter");
                        IPin pVFCIn = null;
                        IPin pVFCOut = null;
                        pVFCIn = DsFindPin.ByDirection(VideoCompressionFilter, PinDirection.Input, 0);
                        videoIpin = DsFindPin.ByDirection(pMux, PinDirection.Input, 0);
                        // If the chosen compressor cannot take the stream, video is connected
                        // straight to the mux and recorded uncompressed.
                        bool bHaveCompressionDevice = true;
                        try
                        {
                            hr = _graphBuilder.Connect(pSmartTee2Out0, pVFCIn);
                            // Throwing here is what routes a failed Connect into the fallback in
                            // the catch block.
                            DsError.ThrowExceptionForHR(hr);
                        }
                        catch
                        {
                            bHaveCompressionDevice = false;
                        }

                        pVFCOut = DsFindPin.ByDirection(VideoCompressionFilter, PinDirection.Output, 0);
                        IPin pMuxIpVid = null;
                        pMuxIpVid = DsFindPin.ByDirection(pMux, PinDirection.Input, 0);
                        if (bHaveCompressionDevice == true)
                        {
                            hr = _graphBuilder.Connect(pVFCOut, pMuxIpVid);
                        }
                        else
                        {
                            hr = _graphBuilder.Connect(pSmartTee2Out0, pMuxIpVid);
                        }

                        if (pVFCOut != null)
                        {
                            Marshal.ReleaseComObject(pVFCOut);
                        }
                        pVFCOut = null;

                        if (pVFCIn != null)
                        {
                            Marshal.ReleaseComObject(pVFCIn);
                        }
                        pVFCIn = null;

                        if (pMuxIpVid != null)
                        {
                            Marshal.ReleaseComObject(pMuxIpVid);
                        }
                        pMuxIpVid = null;
                    }
                    else
                    {
                        videoIpin = DsFindPin.ByDirection(pMux, PinDirection.Input, 0);
                        hr = _graphBuilder.Connect(pSmartTee2Out0, videoIpin);
                    }
                    if (this.UseAudioCompression == true)
                    {
                        hr = _graphBuilder.AddFilter(AudioCompressionFilter, "Audio Compression Filter");
                        IPin pACFIn = null;
                        IPin pACFOut = null;
                        pACFIn = DsFindPin.ByDirection(AudioCompressionFilter, PinDirection.Input, 0);
                        pACFOut = DsFindPin.ByDirection(AudioCompressionFilter, PinDirection.Output, 0);
                        audioIpin = DsFindPin.ByDirection(pMux, PinDirection.Input, 1);

                        // This is the same fallback for audio. If the compressor won't connect,
                        // the microphone goes straight into mux input 1.
                        bool bHaveCompressionDevice = true;
                        try
                        {
                            hr = _graphBuilder.Connect(pAudioOut, pACFIn);
                            DsError.ThrowExceptionForHR(hr);
                        }
                        catch
                        {
                            bHaveCompressionDevice = false;
                            hr = _graphBuilder.Connect(pAudioOut, audioIpin);
                        }
                        if (bHaveCompressionDevice == true)
                        {
                            hr = _graphBuilder.Connect(pACFOut, audioIpin);
                        }

                        if (pACFIn != null)
                        {
                            Marshal.ReleaseComObject(pACFIn);
                        }
                        pACFIn = null;

                        if (pACFOut != null)
                        {
                            Marshal.ReleaseComObject(pACFOut);
                        }
                        pACFOut = null;
                    }
                    else
                    {
                        audioIpin = DsFindPin.ByDirection(pMux, PinDirection.Input, 1);
                        hr = _graphBuilder.Connect(pAudioOut, audioIpin);
                    }
                }
            }
            Thread.Sleep(500);

            // The media type is set before the grabber is added and connected, so the Connect call
            // below is held to RGB24.
            _sampGrabber = new SampleGrabber() as ISampleGrabber;
            IBaseFilter _grabberFilter = _sampGrabber as IBaseFilter;
            ConfigureSampleGrabber(_sampGrabber);
           
            hr = _graphBuilder.AddFilter(_grabberFilter, "SampleGrabber");
            IPin pGrabberInput = DsFindPin.ByDirection(_grabberFilter, PinDirection.Input, 0);
            IPin pGrabberOutput = DsFindPin.ByDirection(_grabberFilter, PinDirection.Output, 0);
            // The grabber hangs off the first tee's Capture output. Every frame that reaches it
            // passes through BufferCB.
            hr = _graphBuilder.Connect(pSmartTeeCapture, pGrabberInput);
            DsError.ThrowExceptionForHR(hr);

            _pRenderer = new VideoRendererDefault() as IBaseFilter;
            hr = _graphBuilder.AddFilter(_pRenderer, "Video Render");
            IPin pRendererInput = null;
            pRendererInput = DsFindPin.ByDirection(_pRenderer, PinDirection.Input, 0);
            hr = _graphBuilder.Connect(pSmartTeePreview, pRendererInput);
            // The graph's IVideoWindow acts on the connected renderer, so the window is set up
            // only after the renderer is connected.
            SetupVideoWindow();
            SaveSizeInfo(_sampGrabber);

            if (pGrabberInput != null)
            {
                Marshal.ReleaseComObject(pGrabberInput);
            }
            pGrabberInput = null;

            if (pGrabberOutput != null)
            {
                Marshal.ReleaseComObject(pGrabberOutput);
            }
            pGrabberOutput = null;

            if (pSmartTee2Out0 != null)
            {
                Marshal.ReleaseComObject(pSmartTee2Out0);
            }
            pSmartTee2Out0 = null;

            if (pSmartTeeCapture != null)
            {
                Marshal.ReleaseComObject(pSmartTeeCapture);
            }
            pSmartTeeCapture = null;

            if (pSmartTeePreview != null)
            {
                Marshal.ReleaseComObject(pSmartTeePreview);
            }
            pSmartTeePreview = null;

            if (pMux != null)
            {
                Marshal.ReleaseComObject(pMux);
            }
            pMux = null;

            if (pFileWriter != null)
            {
                Marshal.ReleaseComObject(pFileWriter);
            }
            pFileWriter = null;

            if (pAudioOut != null)
            {
                Marshal.ReleaseComObject(pAudioOut);
            }
            pAudioOut = null;

            if (audioIpin != null)
            {
                Marshal.ReleaseComObject(audioIpin);
            }
            audioIpin = null;

            if (videoIpin != null)
            {
                Marshal.ReleaseComObject(videoIpin);
            }
            videoIpin = null;
        }
        /// <summary>
        /// 샘플 그랩 정보 설정.
        /// </summary>
        private void ConfigureSampleGrabber(ISampleGrabber sampGrabber)
        {
            int hr;
            AMMediaType media = new AMMediaType();
            media.majorType = MediaType.Video;
            // The grabber accepts only RGB24 video, so Connect has to reach it with that type.
            // GetCurBitmap relies on it when it assumes Format24bppRgb.
            media.subType = MediaSubType.RGB24;
            media.formatType = FormatType.VideoInfo;
            // Configure the samplegrabber
            hr = sampGrabber.SetMediaType(media);
            DsError.ThrowExceptionForHR(hr);
            DsUtils.FreeAMMediaType(media);
            media = null;
            // Configure the samplegrabber callback
            hr = sampGrabber.SetCallback(this, 1);
            DsError.ThrowExceptionForHR(hr);
        }
        /// <summary>
        /// 샘플 메모리 위치 설정.
        /// </summary>
        private void SaveSizeInfo(ISampleGrabber sampleGrabber)
        {
            int hr = 0;
            //	Get the media type from the SampleGrabber
            AMMediaType media = new AMMediaType();
            // GetConnectedMediaType only works once the grabber's input is connected. That is why
            // VideoCapture calls this method last.
            hr = sampleGrabber.GetConnectedMediaType(media);
            DsError.ThrowExceptionForHR(hr);
            if ((media.formatType != FormatType.VideoInfo) || (media.formatPtr == IntPtr.Zero))
            {
                throw new NotSupportedException("Unknown Grabber Media Format");
            }
            // Grab the size info
            VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
            // These overwrite whatever SampleWidth and SampleHeight the caller set. The values
            // come from the format the grabber actually connected with.
            SampleWidth = videoInfoHeader.BmiHeader.Width;
            SampleHeight = videoInfoHeader.BmiHeader.Height;
            // Stride is width times bytes per pixel, with no row padding added. For example, 640 *
            // (24 / 8) = 1920. The presets all give multiples of 4 (160*3=480, 176*3=528,
            // 320*3=960), which the Bitmap constructor in GetCurBitmap needs.
            SampleStride = _iVideoWidth * (videoInfoHeader.BmiHeader.BitCount/ 8);
            DsUtils.FreeAMMediaType(media);
            media = null;
        }
        /// <summary>
        /// 5분마다 데모 메시지 발생
        /// </summary>
        private void PopupDialog1_Tick(System.Object sender, EventArgs args)
        {
            // Shown each time PopupDialog1 fires, which is on the five-minute interval that
            // StartCapture sets.
            System.Windows.Forms.MessageBox.Show("This is demo version, please order Alleza .NET Video Capture SDK from http://www.capture-sdk.example");
        }
        /// <summary>
        /// 비디어 View Size 조정.
        /// </summary>
        private void SetupVideoWindow()
        {
            // Making this control the owner, with a child style, draws the video inside the
            // control rather than in a separate window.
            this._videoWindow.put_Owner(this.Handle);
            this._videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipChildren);
            ResizeVideoWindow();
            this._videoWindow.put_Visible(OABool.True);
        }
        /// <summary>
        /// 비디어 View Size 조정.
        /// </summary>
        private void ResizeVideoWindow()
        {
            if (this._videoWindow != null)
            {
                // The video fills the whole client area starting at the origin.
                this._videoWindow.SetWindowPosition(0, 0, this.ClientSize.Width, this.ClientSize.Height);
            }
        }
        /// <summary>
        /// Processing video window event.
        /// </summary>
        /// <param name="m">Windows message structure</param>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
        }
        /// <summary>
        /// Start capture. 
        /// </summary>
        private void Start()
        {
            int hr = 0;
            if (this._mediaControl != null)
            {
                try
                {
                    // Errors from Run are swallowed. currentState changes only if Run succeeds, so
                    // a failed start leaves GetCurBitmap returning null.
                    hr = this._mediaControl.Run();
                    DsError.ThrowExceptionForHR(hr);
                    currentState = PlayState.Running;
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Stop capture.
        /// </summary>
        public void StopCapture()
        {
            int hr = 0;
            if (this._mediaControl != null)
            {
                try
                {
                    // Stop errors are swallowed the same way. The graph stays built until the next
                    // StartCapture or Dispose.
                    hr = this._mediaControl.Stop();
                    DsError.ThrowExceptionForHR(hr);
                    currentState = PlayState.Stopped;
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Pause capture.
        /// </summary>
        public void Pause()
        {
            int hr = 0;
            if (this._mediaControl != null)
            {
                try
                {
                    hr = this._mediaControl.Pause();
                    DsError.ThrowExceptionForHR(hr);
                    currentState = PlayState.Paused;
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Clean out interface
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.CloseInterfaces();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Clean out interface
        /// </summary>
        private void CloseInterfaces()
        {
            if (this._mediaControl != null)
            {
                _mediaControl.Stop();
            }
            if (this.m_PictureReady != null)
            {
                this.m_PictureReady.Close();
            }
            if (this.m_VidControl != null)
            {
                Marshal.ReleaseComObject(m_VidControl); m_VidControl = null;
            }
            // The state goes back to Stopped here, so GetCurBitmap refuses to grab until the next
            // successful Start.
            currentState = PlayState.Stopped;
            if (this.rot != null)
            {
                this.rot.Dispose();
                rot = null;
            }
            if (this._mediaControl != null)
            {
                Marshal.ReleaseComObject(this._mediaControl);
            }
            _mediaControl = null;
            if (this._mediaEventEx != null)
            {
                Marshal.ReleaseComObject(this._mediaEventEx);
            }
            _mediaEventEx = null;
            if (this._videoWindow != null)
            {
                Marshal.ReleaseComObject(this._videoWindow);
            }
            _videoWindow = null;
            if (this._graphBuilder != null)
            {
                Marshal.ReleaseComObject(this._graphBuilder);
            }
            _graphBuilder = null;
            if (this._captureGraphBuilder != null)
            {
                Marshal.ReleaseComObject(this._captureGraphBuilder);
            }
            _captureGraphBuilder = null;
            if (this._pSmartTee != null)
            {
                Marshal.ReleaseComObject(this._pSmartTee);
            }
            _pSmartTee = null;
            if (this._pRenderer != null)
            {
                Marshal.ReleaseComObject(this._pRenderer);
            }
            _pRenderer = null;
            if (this.asfWriter != null)
            {
                Marshal.ReleaseComObject(this.asfWriter);
            }
            this.asfWriter = null;
            if (this._sampGrabber != null)
            {
                Marshal.ReleaseComObject(this._sampGrabber);
            }
            _sampGrabber = null;
            if (this._pSurOutPin != null)
            {
                Marshal.ReleaseComObject(this._pSurOutPin);
            }
            _pSurOutPin = null;
            if (this.sourceFilter != null)
            {
                Marshal.ReleaseComObject(this.sourceFilter);
            }
            sourceFilter = null;
            if (this._AudioCapDevice != null)
            {
                Marshal.ReleaseComObject(this._AudioCapDevice);
            }
            _AudioCapDevice = null;
            if (this.m_pinStill != null)
            {
                Marshal.ReleaseComObject(this.m_pinStill);
            }
            m_pinStill = null;

            if (this.AudioCompressionFilter != null)
            {
                Marshal.FinalReleaseComObject(this.AudioCompressionFilter);
            }
            this.AudioCompressionFilter = null;

            if (this.VideoCompressionFilter != null)
            {
                Marshal.FinalReleaseComObject(this.VideoCompressionFilter);
            }
            this.VideoCompressionFilter = null;

            if (this._pSmartTee2 != null)
            {
                Marshal.FinalReleaseComObject(this._pSmartTee2);
            }
            this._pSmartTee2 = null;
        }
        /// <summary>
        /// Get total number of Video compression device.
        /// </summary>
        /// <returns>total number of video compression</returns>
        public int GetVideoDeviceCount()
        {
            return VideoDeviceList.Count();
        }
        /// <summary>
        /// Get Video Device name by index.
        /// </summary>
        /// <param name="iIndex">Video Device index maximum number of device -1</param>
        /// <returns>null if over index</returns>
        public string GetVideoDeviceName(int iIndex)
        {
            // Indexes at or past the count return null. Negative indexes are clamped to the first
            // entry.
            int iMaxIndex = VideoDeviceList.Count();
            if (iIndex >= iMaxIndex)
            {
                return null;
            }
            if (iIndex < 0)
                iIndex = 0;
            return VideoDeviceList[iIndex].Name;
        }
        /// <summary>
        /// Get total number of Audio compression device.
        /// </summary>
        /// <returns>total number of video compression</returns>
        public int GetAudioDeviceCount()
        {
            return AudioDeviceList.Count();
        }
        /// <summary>
        /// Get Audio Device name by index.
        /// </summary>
        /// <param name="iIndex">Audio Device index maximum number of device -1</param>
        /// <returns>null if over index</returns>
        public string GetAudioDeviceName(int iIndex)
        {
            int iMaxIndex = AudioDeviceList.Count();
            if (iIndex >= iMaxIndex)
            {
                return null;
            }
            if (iIndex < 0)
                iIndex = 0;
            return AudioDeviceList[iIndex].Name;
        }
        /// <summary>
        /// Get total number of Video compression device.
        /// </summary>
        /// <returns>total number of video compression</returns>
        public int GetVideoCompressionCount()
        {
            return VideoCompressionList.Count();
        }
        /// <summary>
        /// Get video compression name by index.
        /// </summary>
        /// <param name="iIndex">index maximum number of video compression -1</param>
        /// <returns>null if over index</returns>
        public string GetVideoCompressionName(int iIndex)
        {
            int iMaxIndex = VideoCompressionList.Count();
            if (iIndex >= iMaxIndex)
            {
                return null;
            }
            if (iIndex < 0)
                iIndex = 0;
            return VideoCompressionList[iIndex].Name;
        }
        /// <summary>
        /// Get total number of Audio compression device.
        /// </summary>
        /// <returns>total number of video compression</returns>
        public int GetAudioCompressionCount()
        {
            return AudioCompressionList.Count();
        }
        /// <summary>
        /// Get audio compression name by index.
        /// </summary>
        /// <param name="iIndex">index maximum number of audio compression -1</param>
        /// <returns>null if over index</returns>
        public string GetAudioCompressionName(int iIndex)
        {
            int iMax = AudioCompressionList.Count();
            if (iIndex >= iMax)
            {
                return null;
            }
            if (iIndex < 0)
                iIndex = 0;
            return AudioCompressionList[iIndex].Name;
        }
        /// <summary>
        /// Config output format to wmv format. 
        /// </summary>
        /// <param name="capGraph">Current Video Capture Filter Graph.</param>
        /// <param name="szOutputFileName">Output file name.</param>
        /// <returns>Instance handle (Caller must be release this interface)</returns>
        private IBaseFilter ConfigAsf(ICaptureGraphBuilder2 capGraph, string szOutputFileName)
        {
            IBaseFilter baseFilter = null;
            // SetOutputFileName adds the ASF writer to the graph and returns it together with its
            // file sink. Only the writer is kept; the caller releases it through asfWriter in
            // CloseInterfaces.
            int hr = capGraph.SetOutputFileName(MediaSubType.Asf, szOutputFileName, out baseFilter, out pTmpSink);
            Marshal.ThrowExceptionForHR(hr);
            try
            {
                IConfigAsfWriter configAsfWriter = baseFilter as IConfigAsfWriter;
                Guid profileGuid = (new Guid(0x048439ba, 0x309c, 0x440e, 0x9c, 0xb4, 0x3d, 0xcc, 0xa3, 0x75, 0x64, 0x23));
                hr = configAsfWriter.ConfigureFilterUsingProfileGuid(profileGuid);
                Marshal.ThrowExceptionForHR(hr);
            }
            finally
            {
                // The sink is released even if profile configuration throws.
                if (pTmpSink != null)
                {
                    Marshal.ReleaseComObject(pTmpSink);
                }
                pTmpSink = null;
            }
            return baseFilter;
        }
        /// <summary>
        /// Set capture format to video capture device
        /// </summary>
        /// <param name="capGraph">Capture filter graph.</param>
        /// <param name="capFilter">Current capture filters.</param>
        /// <param name="iFrameRate">Video capture frame rate.</param>
        /// <param name="iWidth">Video capture width.</param>
        /// <param name="iHeight">Video capture height.</param>
        private void SetConfigParms(ICaptureGraphBuilder2 capGraph, IBaseFilter capFilter, int iFrameRate, int iWidth, int iHeight)
        {
            int hr;
            IAMVideoControl pVidControl = capFilter as IAMVideoControl;
            object o;
            hr = capGraph.FindInterface(PinCategory.Capture, MediaType.Video, capFilter, typeof(IAMStreamConfig).GUID, out o);
            IAMStreamConfig videoStreamConfig = o as IAMStreamConfig;
            try
            {
                if (videoStreamConfig == null)
                {
                    throw new Exception("Failed to get IAMStreamConfig");
                }
                AMMediaType media;
                // GetFormat returns the device's current format. Only frame time, width and height
                // are changed in it before it is written back.
                hr = videoStreamConfig.GetFormat(out media);
                DsError.ThrowExceptionForHR(hr);

                // copy out the videoinfoheader
                VideoInfoHeader v = new VideoInfoHeader();
                Marshal.PtrToStructure(media.formatPtr, v);

                // if overriding the framerate, set the frame rate
                if (iFrameRate > 0)
                {
                    // AvgTimePerFrame is in 100 ns units. For example, 15 fps gives 10000000 / 15
                    // = 666666, about 66.7 ms per frame. A rate of 0 or less keeps the device's
                    // rate.
                    v.AvgTimePerFrame = 10000000 / iFrameRate;
                }

                // if overriding the width, set the width
                if (iWidth > 0)
                {
                    v.BmiHeader.Width = iWidth;
                }

                // if overriding the Height, set the Height
                if (iHeight > 0)
                {
                    v.BmiHeader.Height = iHeight;
                }

                Marshal.StructureToPtr(v, media.formatPtr, false);
                hr = videoStreamConfig.SetFormat(media);
                DsError.ThrowExceptionForHR(hr);

                DsUtils.FreeAMMediaType(media);
                media = null;

                // Fix upsidedown video
                if (pVidControl != null)
                {
                    VideoControlFlags pCapsFlags;
                    IPin pPin = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
                    hr = pVidControl.GetCaps(pPin, out pCapsFlags);
                    DsError.ThrowExceptionForHR(hr);
                    // If the device supports FlipVertical, its mode is set to 0. That clears every
                    // control flag, flip included.
                    if ((pCapsFlags & VideoControlFlags.FlipVertical) > 0)
                    {
                        VideoControlFlags pMode;
                        hr = pVidControl.GetMode(pPin, out pMode);
                        DsError.ThrowExceptionForHR(hr);
                        hr = pVidControl.SetMode(pPin, 0);
                    }
                }
            }
            finally
            {
                Marshal.ReleaseComObject(videoStreamConfig);
            }
        }

        /// <summary>
        /// Set capture format to video capture device pin
        /// </summary>
        /// <param name="pPin">Capture filter Pins.</param>
        private void SetPinConfigParms(IPin pPin, int iWidth, int iHeight, short iBPP)
        {
            int hr;
            AMMediaType media;
            VideoInfoHeader v;

            // The capture pin of a capture device is asked directly for its stream configuration.
            // The media type is freed in finally whether or not SetFormat succeeds.
            IAMStreamConfig videoStreamConfig = pPin as IAMStreamConfig;

            hr = videoStreamConfig.GetFormat(out media);
            DsError.ThrowExceptionForHR(hr);

            try
            {
                // copy out the videoinfoheader
                v = new VideoInfoHeader();
                Marshal.PtrToStructure(media.formatPtr, v);

                // if overriding the width, set the width
                if (iWidth > 0)
                {
                    v.BmiHeader.Width = iWidth;
                }

                // if overriding the Height, set the Height
                if (iHeight > 0)
                {
                    v.BmiHeader.Height = iHeight;
                }

                // if overriding the bits per pixel
                if (iBPP > 0)
                {
                    v.BmiHeader.BitCount = iBPP;
                }

                // Copy the media structure back
                Marshal.StructureToPtr(v, media.formatPtr, false);

                // Set the new format
                hr = videoStreamConfig.SetFormat(media);
                DsError.ThrowExceptionForHR(hr);
            }
            finally
            {
                DsUtils.FreeAMMediaType(media);
                media = null;
            }
        }
        #endregion
        /// <summary>
        /// 여기 들어와서 지워함.
        /// </summary>
        /// <param name="SampleTime">Time which the sample is to start.</param>
        /// <param name="pSample">Pointer to a sample.</param>
        /// <returns>The function returns Zero if the operation succeeds; otherwise it returns E_POINTER</returns>
        int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
        {
            // Not called while the callback mode is 1, but if it is called it releases the sample
            // it was handed.
            Marshal.ReleaseComObject(pSample);
            return 0;
        }
        /// <summary>
        /// 주어진 프레임을 화면에 그리기.저정하기.
        /// </summary>
        /// <param name="pBuffer">A pointer to a buffer that contains the image data.</param>
        /// <param name="BufferLen">The number of bytes in the buffer.</param>
        /// <returns>The function returns Zero if the operation succeeds; otherwise it returns E_POINTER or VFW_E_WRONG_STATE.</returns>
        int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            // Runs on the DirectShow streaming thread, not the UI thread. The flag is cleared
            // before copying, so each Click gets exactly one frame; later frames fall through
            // until the flag is armed again.
            if (m_WantOne)
            {
                m_WantOne = false;
                // The copy is capped at the size Click allocated, so a larger sample cannot
                // overrun m_ipBuffer. For example, 640x480 RGB24 gives a stride of 1920, so at
                // most 1920 * 480 = 921600 bytes are copied.
                CopyMemory(m_ipBuffer, pBuffer, Math.Min(BufferLen, Math.Abs(_istride) * _iVideoHeight));
                // Wakes the thread blocked in Click. This Set is the only signal for that wait.
                m_PictureReady.Set();
            }
            return 0;
        }
        /// <summary>
        /// Get snap shot of current display image.
        /// </summary>
        private IntPtr Click()
        {
            if (m_PictureReady == null)
            {
                return IntPtr.Zero;
            }
	        //	reset the signal
	        m_PictureReady.Reset();
            //max consumer at a time at the video size is width*height*channel number  
            m_ipBuffer = Marshal.AllocCoTaskMem(Math.Abs(_istride) * _iVideoHeight);
	        try
	        {
		        m_WantOne = true;
		        //	Pulse the cameras strobe if it has one
		        if (m_VidControl != null)
		        {
			        int hr = m_VidControl.SetMode( m_pinStill, VideoControlFlags.Trigger);
			        DsError.ThrowExceptionForHR(hr);
		        }
		        //	Wait for the image (9 sec. Timeout)
		        if (!m_PictureReady.WaitOne(9000, false))
		        {
			        throw new Exception("Timeout waiting to get picture");
		        }
	        }
	        catch 
	        {
		        // The flag is cleared first so a late callback cannot copy into the buffer being
		        // freed on the next line.
		        m_WantOne = false;
		        Marshal.FreeCoTaskMem( m_ipBuffer );
		        m_ipBuffer = IntPtr.Zero;
		        throw;
	        }
	        return m_ipBuffer;
        }
        //同步方式实时获取图像数据
        /// <summary>
        /// Get image from video device
        /// </summary>
        /// <returns>current device bitmap</returns>
        public Bitmap GetCurBitmap()
        {
	        // Let the callback know to send one buffer

	        IntPtr pBuffer = IntPtr.Zero;
            // A frame is only requested while the graph is Running. After StopCapture or Pause
            // this returns null even though the graph is still built.
            if ((currentState == PlayState.Paused) || (currentState == PlayState.Stopped))
            {
                return null;
            }
	        pBuffer = Click();
	        if (pBuffer == IntPtr.Zero)
	        {
		        return null;
	        }

	        //	Save the image
            System.Drawing.Bitmap b = new Bitmap(_iVideoWidth, _iVideoHeight, this._istride, PixelFormat.Format24bppRgb, pBuffer);
            // Rotate180FlipX is the same as a vertical flip. It turns the bottom-up rows of the
            // grabbed DIB into a top-down image.
            b.RotateFlip(RotateFlipType.Rotate180FlipX);
            // the copy owns its pixels, so the buffer can be freed
            Bitmap picture = new Bitmap(b);
            b.Dispose();
            Marshal.FreeCoTaskMem(pBuffer);
            m_ipBuffer = IntPtr.Zero;
	        return picture;
	        
        }
        /// <summary>
        /// Start capture and save to file.
        /// </summary>
        /// <param name="strFilePath">Vidoe capture file path</param>
        public void StartCapture(string strFilePath)
        {
            System.DateTime today;
            today = System.DateTime.Today;

            string str1 = "";
            string str2 = "";
            string str3 = "";
            string str4 = "";
            int value = 1;

            int y = today.Year;
            str1 = y.ToString();
            int mo = today.Month;
            str2 = mo.ToString();
            str3 = today.Day.ToString();

            // Month and day are zero-padded to two digits so the concatenation keeps a fixed
            // eight-digit yyyymmdd layout. That lets the number compare in date order.
            if (str2.Length == 1)
            {
                str2 = "0" + str2;
            }
            if (str3.Length == 1)
            {
                str3 = "0" + str3;
            }
            str4 = str1 + str2 + str3;

            value = Convert.ToInt32(str4);
            // Past the built-in cutoff StartCapture returns silently. No graph is built and the
            // caller gets no error.
            if (value > 20141230)
            {
                return;
            }


            // 300000 ms is five minutes between popups.
            this.PopupDialog1.Interval = 300000;
            this.PopupDialog1.Tick += new EventHandler(PopupDialog1_Tick);
            this.PopupDialog1.Start();

            // The path must be stored before InitControl, because VideoCapture reads
            // _strCapFileName when it creates the writer. In Preview mode it is not used.
            _strCapFileName = strFilePath;
            // Each call tears down and rebuilds the whole graph. Settings changed since the last
            // call take effect only here.
            CloseInterfaces();
            InitControl();
            Start();
        }
        /// <summary>
        /// Set video format size
        /// </summary>
        public void SetVideoFormatSize(int iIndex)
        {
            // Out-of-range indexes are ignored and negative ones clamp to 0. The new size applies
            // at the next StartCapture.
            if (iIndex >= VideoFrameSizeList.Count())
            {
                return;
            }
            if (iIndex < 0)
                iIndex = 0;

            this.AVIVideoWidth = VideoFrameSizeList[iIndex].VideoWidth;
            this.AVIVideoHeight = VideoFrameSizeList[iIndex].VideoHeight;
        }
        /// <summary>
        /// Video preview size format count.
        /// </summary>
        public int GetVideoFormatCount()
        {
            return VideoFrameSizeList.Count();
        }
        /// <summary>
        /// Get video preview size format.
        /// </summary>
        public string GetVideoFormatSize(int iIndex)
        {
            if (iIndex >= VideoFrameSizeList.Count())
            {
                return null;
            }
            if (iIndex < 0)
                iIndex = 0;
            int iWidth = VideoFrameSizeList[iIndex].VideoWidth;
            int iHeight = VideoFrameSizeList[iIndex].VideoHeight;
            // Formats as, for example, "640 X 480".
            String strVideoFormat = iWidth.ToString() + " X " + iHeight.ToString();
            return strVideoFormat;
        }
        /// <summary>
        /// 미사용
        /// </summary>
        private void getVideoFrameSize()
        {
            VideoFrameSizeList.Clear();
        }
    }
}

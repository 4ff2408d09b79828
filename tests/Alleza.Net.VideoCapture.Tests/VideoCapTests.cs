using System;
using System.IO;
using Xunit;

namespace Alleza.Net.VideoCapture.Tests
{
    /// <summary>
    /// Jobs of the VideoCap control, its devices given to the DirectShow stand-in by DIRECTSHOW_DEVICES.
    /// </summary>
    public class VideoCapTests
    {
        public VideoCapTests()
        {
            Environment.SetEnvironmentVariable("DIRECTSHOW_DEVICES",
                "VideoInputDevice=USB Camera;AudioInputDevice=Microphone;VideoInputDevice=TV Tuner;" +
                "VideoCompressorCategory=Cinepak Codec;VideoCompressorCategory=MICROSOFT VIDEO 1;" +
                "AudioCompressorCategory=GSM 6.10;AudioCompressorCategory=IMA ADPCM;AudioCompressorCategory=PCM");
        }

        [Fact]
        public void ListsVideoAndAudioDevicesInOrder()
        {
            using (VideoCap videoCap = new VideoCap())
            {
                Assert.Equal(2, videoCap.GetVideoDeviceCount());
                Assert.Equal("USB Camera", videoCap.GetVideoDeviceName(0));
                Assert.Equal("TV Tuner", videoCap.GetVideoDeviceName(1));
                Assert.Null(videoCap.GetVideoDeviceName(2));
                Assert.Equal(1, videoCap.GetAudioDeviceCount());
                Assert.Equal("Microphone", videoCap.GetAudioDeviceName(-1));
                Assert.Null(videoCap.GetAudioDeviceName(1));
            }
        }

        [Fact]
        public void ListsCompressorsAndPicksMicrosoftVideo1AndPcm()
        {
            using (VideoCap videoCap = new VideoCap())
            {
                Assert.Equal(2, videoCap.GetVideoCompressionCount());
                Assert.Equal("Cinepak Codec", videoCap.GetVideoCompressionName(0));
                // Index 1 is MICROSOFT VIDEO 1, the second video compressor entry in the variable.
                Assert.Equal(1, videoCap.VideoCompression);
                Assert.Equal(3, videoCap.GetAudioCompressionCount());
                Assert.Equal("IMA ADPCM", videoCap.GetAudioCompressionName(1));
                Assert.Null(videoCap.GetAudioCompressionName(3));
                // Index 2 is PCM, the third audio compressor entry after GSM 6.10 and IMA ADPCM.
                Assert.Equal(2, videoCap.AudioCompression);
            }
        }

        [Fact]
        public void OffersFrameSizesAndSetsTheChosenOne()
        {
            using (VideoCap videoCap = new VideoCap())
            {
                Assert.Equal(4, videoCap.GetVideoFormatCount());
                Assert.Equal("320 X 240", videoCap.GetVideoFormatSize(2));
                videoCap.SetVideoFormatSize(1);
                videoCap.SetVideoFormatSize(4);
                Assert.Equal(176, videoCap.AVIVideoWidth);
                Assert.Equal(144, videoCap.AVIVideoHeight);
            }
        }

        [Fact]
        public void ExpiredTrialCapturesNothing()
        {
            // The GUID directory is new and is never created here, so no file can already exist at
            // this path. The later File.Exists check therefore shows only what capture wrote.
            string strFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "video.avi");
            using (VideoCap videoCap = new VideoCap())
            {
                videoCap.CaptureType = 0;
                videoCap.StartCapture(strFilePath);
                Assert.Null(videoCap.GetCurBitmap());
                // xUnit fails the test on any exception, so Pause and StopCapture must complete
                // even after a capture that produced no picture.
                videoCap.Pause();
                videoCap.StopCapture();
                Assert.False(File.Exists(strFilePath));
                Assert.Null(videoCap.GetCurBitmap());
            }
        }
    }
}

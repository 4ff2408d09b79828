using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Alleza.Net.VideoCapture;

namespace VideoCapExample
{
    /// <summary>
    /// Places a VideoCap on a form, lists its devices, captures to the file given while it is open and grabs a picture.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms controls and Application.Run need a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // The first argument is the video path; the picture is saved next to it under the same
            // name.
            string strFilePath = args.Length > 0 ? args[0] : "video.avi";
            Form form = new Form();
            VideoCap videoCap = new VideoCap();
            videoCap.Dock = DockStyle.Fill;
            // The control joins the form before Application.Run, so its window is created together
            // with the form's.
            form.Controls.Add(videoCap);

            // Initial video parameter
            videoCap.CaptureType = 0; // Avi    1-Wmv 2-preview(Display Only)
            videoCap.SampleWidth = 800;
            videoCap.SampleHeight = 600;
            videoCap.AVIVideoWidth = 800;
            videoCap.AVIVideoHeight = 600;
            videoCap.VideoFrameRate = 10;

            // all available video and audio devices, the first of each chosen
            for (int j = 0; j < videoCap.GetVideoDeviceCount(); j++)
            {
                Console.WriteLine("Video device " + j + ": " + videoCap.GetVideoDeviceName(j));
            }
            // Index 0 is chosen whatever the listing shows, even when the count is zero.
            videoCap.VideoDevice = 0;
            for (int j = 0; j < videoCap.GetAudioDeviceCount(); j++)
            {
                Console.WriteLine("Audio device " + j + ": " + videoCap.GetAudioDeviceName(j));
            }
            videoCap.AudioDevice = 0;
            for (int j = 0; j < videoCap.GetVideoCompressionCount(); j++)
            {
                Console.WriteLine("Video compressor " + j + ": " + videoCap.GetVideoCompressionName(j));
            }
            for (int j = 0; j < videoCap.GetAudioCompressionCount(); j++)
            {
                Console.WriteLine("Audio compressor " + j + ": " + videoCap.GetAudioCompressionName(j));
            }
            for (int j = 0; j < videoCap.GetVideoFormatCount(); j++)
            {
                Console.WriteLine("Frame size " + j + ": " + videoCap.GetVideoFormatSize(j));
            }

            // capture once the form and the control's window exist, until the form closes
            form.Shown += delegate
            {
                // start capture device and save as video file
                videoCap.StartCapture(strFilePath);
                Console.WriteLine("StartCapture: " + strFilePath);

                // Grab current capture device display view and save to local jpeg file.
                Bitmap picCap = videoCap.GetCurBitmap();
                // GetCurBitmap can return null when no frame is available, so the picture is saved
                // only when one came.
                if (picCap != null)
                {
                    // For example, "video.avi" becomes "video.jpeg".
                    string imgFileName = Path.ChangeExtension(strFilePath, ".jpeg");
                    picCap.Save(imgFileName, ImageFormat.Jpeg);
                    Console.WriteLine("Picture saved: " + imgFileName);
                }
                else
                {
                    Console.WriteLine("No picture came from the capture device.");
                }
            };

            // FormClosing fires while the control still exists, so capture stops before the form
            // and control go away.
            form.FormClosing += delegate
            {
                // stop capture
                videoCap.StopCapture();
                Console.WriteLine("StopCapture");
            };

            // Blocks until the form closes; the Shown and FormClosing handlers run on this thread.
            Application.Run(form);
        }
    }
}

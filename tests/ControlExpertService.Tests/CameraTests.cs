/*
 * Camera tests run against camera.py, which is started with an address, a port, a login, a
 * password and a picture file. They check that an event photo is stored in ExpertPhoto, that the
 * live preview shows the picture, and that wrong credentials store no photo and leave the preview
 * as it was.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using PelviRel;
using Xunit;

namespace ControlExpertService.Tests
{
    public class CameraTests
    {
        private static string Picture()
        {
            // Writes a 64x48 orange JPEG to the temp folder; the first test overwrites this same
            // file.
            string file = Path.Combine(Path.GetTempPath(), "camera.jpg");
            using (Bitmap bitmap = new Bitmap(64, 48))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(Color.Orange);
                bitmap.Save(file, ImageFormat.Jpeg);
            }
            return file;
        }

        private static Camera AddCamera(string password)
        {
            Camera camera = new Camera { mIp = "127.0.0.1", mPort = 18080, mLogin = "admin", mPassword = password, mUrl = "http://127.0.0.1:18080/snapshot.jpg" };
            camera.Insert();
            return camera;
        }

        [Fact]
        public void EventPhotoIsSavedInExpertPhoto()
        {
            Base.Open();
            Card card = Base.AddCard(0x1A2B3C);
            string file = Picture();
            Scanner scanner = Base.AddScanner("127.0.0.2", new ScannerItem { mReader = 1, mModeKD = ModeKD.None, mModeRCP1 = ModeRCP.Exit, mCamera = AddCamera("tajne") });
            byte[] picture = File.ReadAllBytes(file);
            // 600 KB of zeros replace the picture while the events at 08:13:00 and 08:14:00 are
            // sent; those times come from "2026121108" plus 13 or 14 plus "00".
            File.WriteAllBytes(file, new byte[600 * 1024]);
            using (new Stub("camera.py", "127.0.0.1 18080 admin tajne " + file))
            {
                // a picture over the 512 KB buffer is dropped, and frees its connection
                for (int i = 0; i < 2; i++)
                    Assert.True(scanner.AddEvent("2026121108" + (13 + i) + "00,c:1A2B3C,b:26,r:1"));
                File.WriteAllBytes(file, picture);
                Assert.True(scanner.AddEvent("20261211081500,c:1A2B3C,b:26,r:1"));
            }
            // The file is read after the picture was restored, so the single expected row holds
            // the photo of the 08:15 event.
            string hex = System.BitConverter.ToString(File.ReadAllBytes(file)).Replace("-", "").ToLower();
            Assert.Equal("2026-12-11 08:15:00|" + card.mId + "|" + scanner.mId + "|" + scanner.mItems[0].mId + "|1|" + hex,
                Base.Query("ExpertPhoto", "SELECT DateTime, Card, Scanner, ScannerItem, Event, encode(Photo, 'hex') FROM Photos"));
        }

        [Fact]
        public void LivePreviewShowsThePicture()
        {
            Base.Open();
            Camera camera = AddCamera("tajne");
            camera.mPictureBox = new PictureBox();
            using (new Stub("camera.py", "127.0.0.1 18080 admin tajne " + Picture()))
            {
                camera.GetPhoto();
                Assert.True(Base.WaitFor(() => camera.mPictureBox.Image != null));
            }
            Assert.Equal(new Size(64, 48), camera.mPictureBox.Image.Size);
            Color pixel = ((Bitmap)camera.mPictureBox.Image).GetPixel(32, 24);
            // JPEG shifts colours slightly, so the centre pixel is checked as mostly red with
            // little blue instead of exactly orange.
            Assert.True(pixel.R > 200 && pixel.B < 80, pixel.ToString());
        }

        [Fact]
        public void WrongCredentialsStoreNoPhotoAndKeepThePreview()
        {
            Base.Open();
            Base.AddCard(0x1A2B3C);
            // The camera gets the password zle, while the stub expects tajne.
            Camera camera = AddCamera("zle");
            Image shown = new Bitmap(8, 8);
            camera.mPictureBox = new PictureBox { Image = shown };
            Scanner scanner = Base.AddScanner("127.0.0.2", new ScannerItem { mReader = 1, mModeKD = ModeKD.Entry, mCamera = camera });
            using (new Stub("camera.py", "127.0.0.1 18080 admin tajne " + Picture()))
            {
                Assert.True(scanner.AddEvent("20261211081500,c:1A2B3C,b:26,r:1"));
                camera.GetPhotoProces();
            }
            Assert.Equal("0", Base.Query("ExpertPhoto", "SELECT count(*) FROM Photos"));
            // The same Image object must still be there, not a new or cleared one.
            Assert.Same(shown, camera.mPictureBox.Image);
        }
    }
}

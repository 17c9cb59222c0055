/*
 * Describes a network camera stored in the Cameras table and fetches single images from its mUrl
 * over HTTP, using the stored login and password. SaveFrame downloads one image and passes the raw
 * bytes to InsertPhoto together with the card, scanner and event they belong to. GetPhoto starts a
 * background thread that downloads an image, decodes it into a Bitmap and shows it in mPictureBox
 * on the UI thread. Both downloads take mPhotoLock, so each camera runs one request at a time.
 * Select loads the rows into the static mList, Get finds a camera by id, and Frame pairs a byte
 * buffer with a timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Drawing;
using System.Threading;


namespace PelviRel
{
    public class Camera : SqlBase
    {
        /// <summary>
        /// Each download goes into a fixed buffer of this size.
        /// </summary>
        private const int mBufSize = 512 * 1024; //максимальный размер файла (512кб)
        private const int mReadSize = 1024; //Порция на чтение


        public bool mActive = true; //Выполнять запросы фотографий на сервер
        /// <summary>
        /// A port of zero or less is shown as an empty string.
        /// </summary>
        public string Port { get { return mPort > 0 ?  mPort.ToString() : "";  } }
        public string mIp = "";
        public int mPort = 0;
        public string mCommand = "";
        public string mUrl = "";
        public int mX = 0;
        public int mY = 0;
        public int mSize = 320;
        public string mDescription = "";
        /// <summary>
        /// Falls back to the IP address when no description is set.
        /// </summary>
        public string Description { get { return mDescription != "" ? mDescription : mIp; } }
        public PictureBox mPictureBox = null;
        public CameraStreamType mStreamType = CameraStreamType.Jpeg;
        public string mLogin = "";
        public string mPassword = "";
        public bool mSeparateConnectionGroup = false;

        /// <summary>
        /// Makes the HTTP downloads in SaveFrame and GetPhotoProces for this camera run one at a
        /// time.
        /// </summary>
        object mPhotoLock = new object();
        /// <summary>
        /// Non-null while a preview download is running; GetPhoto checks it so that it does not
        /// start a second thread.
        /// </summary>
        protected Thread mPhotoThread = null;
        public Font mFont = new Font("Microsoft Sans Serif", 8.25F);
        public SolidBrush mBrushFont = new SolidBrush(System.Drawing.Color.Gray);


        /// <summary>
        /// The values are column indexes into mFields and mData, so their order must stay the same
        /// as mFields.
        /// </summary>
        public enum Base
        {
            Ip,
            Port,
            Login,
            Password,
            Command,
            Url,
            Active,
            X,
            Y,
            Size,
            Description,
        }

        private static string mTable = "Cameras";
        private static string[] mFields = new string[] 
        {
            "Ip",
            "Port",
            "Login",
            "Password",
            "Command",
            "Url",
            "Active",
            "X",
            "Y",
            "Size",
            "Description"
        };

        public static List<Camera> mList = new List<Camera>();
        public static List<Camera> mRunning = new List<Camera>();

        public static TimeSpan mFrameToOld = new TimeSpan(0, 0, 20);


        public Camera()
        {
            mBase = new string[mFields.Length];
            mData = new string[mFields.Length];
        }

        protected override void SetData(int index)
        {
            switch ((Base)index)
            {
                case Base.Ip: mData[index] = mIp; break;
                case Base.Port: mData[index] = mPort.ToString(); break;
                case Base.Login: mData[index] = mLogin; break;
                // The password goes through Helper.Code before it is stored, and Select passes the
                // stored value through Helper.Decode.
                case Base.Password: mData[index] = Helper.Code(mPassword); break;
                case Base.Command: mData[index] = mCommand; break;
                case Base.Url: mData[index] = mUrl; break;
                case Base.Active: mData[index] = Helper.ToBool(mActive); break;
                case Base.X: mData[index] = mX.ToString(); break;
                case Base.Y: mData[index] = mY.ToString(); break;
                case Base.Size: mData[index] = mSize.ToString(); break;
                case Base.Description: mData[index] = mDescription; break;
            }
        }
        public string CreateSource()
        {
            // A non-empty mUrl is returned as it is. Otherwise an address is built from the parts
            // as http, then the IP, a colon, the port, a slash and the command.
            return mUrl != "" ? mUrl : ("http://" + mIp + ":" + mPort.ToString() + "/" + mCommand);
        }
        public void Insert()
        {
            Insert(mTable, mFields, SetData());
            mList.Add(this);
        }
        public void Update()
        {
            Update(mTable, mFields, SetData());
        }
        public void Update(Base index)
        {
            SetData((int)index);
            Update(mTable, mFields, (int)index);
        }
        public void Delete()
        {
            Delete(mTable);
            mList.Remove(this);
        }
        public void SaveFrame(DateTime dt, Card card, int scanner, int scannerItem, string evt)
        {
            // Stays null if mUrl is empty or the download fails, and in that case nothing is
            // stored.
            MemoryStream ms = null;

            lock (mPhotoLock)
            {
                try
                {
                    // Only mUrl is used here, not the address built by CreateSource.
                    if (!String.IsNullOrEmpty(mUrl))
                    {
                        int i;
                        int size = 0;
                        byte[] b = new byte[mBufSize];
                        HttpWebRequest wrq = (HttpWebRequest)WebRequest.Create(mUrl);
                        wrq.Credentials = new NetworkCredential(mLogin, mPassword);
                        using (WebResponse wrp = wrq.GetResponse())
                        using (Stream s = wrp.GetResponseStream())
                        {
                            while ((i = s.Read(b, size, 1000)) != 0) size += i;
                            // Wraps only the bytes actually read. Each read takes up to 1000 bytes
                            // and starts at the current size.
                            ms = new MemoryStream(b, 0, size);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A download error is only written to the console, and the method then stores
                    // nothing.
                    Console.WriteLine(ex.Message);
                }
            }

            // The photo is written to the database outside the lock, so another download can start
            // while it is being saved.
            if (ms != null)
            {
                InsertPhoto(dt, card, scanner, scannerItem, evt, ms.ToArray());
                ms.Close();
            }
        }
        public void GetPhoto()
        {
            if (mPhotoThread == null)
            {
                // The thread runs GetPhotoProces, which sets mPhotoThread back to null when it
                // finishes so the next call can start a new thread.
                mPhotoThread = new Thread(GetPhotoProces);
                mPhotoThread.Start();
            }
        }
        public void GetPhotoProces()
        {
            Bitmap image = null;

            lock (mPhotoLock)
            {
                try
                {
                    if (!String.IsNullOrEmpty(mUrl))
                    {
                        byte[] b = new byte[mBufSize];
                        int i;
                        int size = 0;
                        HttpWebRequest wrq = (HttpWebRequest)WebRequest.Create(mUrl);
                        wrq.Credentials = new NetworkCredential(mLogin, mPassword);
                        using (WebResponse wrp = wrq.GetResponse())
                        using (Stream s = wrp.GetResponseStream())
                        {
                            while ((i = s.Read(b, size, 1000)) != 0)
                            { 
                                size += i; 
                            }
                            MemoryStream ms = new MemoryStream(b, 0, size);
                            // The decoded image is copied into a new Bitmap so the result does not
                            // depend on the memory stream, which is closed next.
                            using (Image frame = Image.FromStream(ms))
                                image = new Bitmap(frame);
                            ms.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            // Receives null on failure, and SetViewPhoto ignores null.
            SetViewPhoto(image);

            mPhotoThread = null;
        }

        private void SetViewPhoto(Bitmap bitmap)
        {
            if (bitmap == null || mPictureBox == null)
                return;

            // This runs on the worker thread, so the call is sent to the control's UI thread,
            // where the same method runs again and takes the else branch.
            if (mPictureBox.InvokeRequired)
            {
                mPictureBox.Invoke(new EventCallbackBitmap(SetViewPhoto), new object[] { bitmap });
            }
            else
            {
                // The previous image is disposed before it is replaced, which releases its
                // resources.
                if (mPictureBox.Image != null)
                    mPictureBox.Image.Dispose();
                mPictureBox.Image = bitmap;
            }
        }
        public static void Select()
        {
            // If the query fails, the list keeps its current contents. Rows are appended to mList
            // without clearing it first.
            if (!SqlBase.Select(mTable, mFields))
                return;

            while (SqlBase.Read())
            {
                Camera c = new Camera();
                // Column 0 is the row id, followed by the mFields columns in order from 1.
                c.mId = SqlBase.GetInt(00);
                c.mIp = SqlBase.GetString(01);
                c.mPort = SqlBase.GetInt(02);
                c.mLogin = SqlBase.GetString(03);
                c.mPassword = Helper.Decode(SqlBase.GetString(04));
                c.mCommand = SqlBase.GetString(05);
                c.mUrl = SqlBase.GetString(06);
                c.mActive = SqlBase.GetBool(07);
                c.mX = SqlBase.GetInt(08);
                c.mY = SqlBase.GetInt(09);
                c.mSize = SqlBase.GetInt(10);
                c.mDescription = SqlBase.GetString(11);
                c.SetBase(c.SetData());
                mList.Add(c);
            }
            SqlBase.CloseSelect();
        }
        /// <summary>
        /// Linear search; returns null when no camera has that id.
        /// </summary>
        public static Camera Get(int id)
        {
            foreach (Camera c in mList)
                if (c.mId == id)
                    return c;
            return null;
        }
    }


    /// <summary>
    /// Holds a frame's raw bytes together with a timestamp.
    /// </summary>
    public class Frame
    {
        public byte[] mData = null;
        public DateTime mDateTime = new DateTime(0);

        public Frame(byte[] data, DateTime dateTime)
        {
            mData = data;
            mDateTime = dateTime;
        }
    }
}

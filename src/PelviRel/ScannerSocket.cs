/*
 * Wraps one TCP connection to a scanner's IP and port that exchanges newline-terminated ASCII
 * text. Connect pings the host, opens the socket with 3-second timeouts and waits for a first
 * line, which GetInfo can parse for device type and version. WaitForData reads until a chunk ends
 * in '\n', strips that newline and splits '|'-separated replies, leaving the last part in
 * mReceived and the earlier parts in mReceivedList. Connection and receive failures are logged and
 * the socket is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace PelviRel
{
    public class ScannerSocket
    {
        public enum State
        {
            None,
            Connected,
            Error,
        }

        private Scanner mScanner = null;
        private int mPort = 0;
        
        private Socket mSocket = null;
        
        public State mState = State.None;

        /// <summary>
        /// A single receive chunk; longer replies arrive over several Receive calls and are joined
        /// in mReceivedData.
        /// </summary>
        public byte[] mBuffer = new byte[1024];

        public String mReceived = "";
        public int mReceivedCount = 0;
        
        public StringBuilder mReceivedData = new StringBuilder();
        public List<String> mReceivedList = new List<String>();
        public char[] mReceivedSplit = new char[] { '|' };

        public ScannerSocket(Scanner scanner, int port)
        {
            mScanner = scanner;
            mPort = port;
        }

        /// <summary>
        /// Returns true straight away when already connected. The 2-second ping must succeed before
        /// any TCP connect is tried. The connection counts only once the scanner has sent its first
        /// line.
        /// </summary>
        public Boolean Connect()
        {
            if (mState == State.Connected) return true;
            try
            {
                PingReply reply = new Ping().Send(IPAddress.Parse(mScanner.mIp), 2000, System.Text.Encoding.ASCII.GetBytes("grx"));
                if (reply.Status == IPStatus.Success)
                {
                    mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    mSocket.Connect(IPAddress.Parse(mScanner.mIp), mPort);
                    mSocket.ReceiveTimeout = 3000; // 3 s
                    mSocket.SendTimeout = 3000; // 3 s

                    if (WaitForData())
                    {
                        if (Log.mDebug) Log.Debug(mScanner, "connection successfully");
                        mState = State.Connected;
                        return true;
                    }
                }
                SetDisconnect("request timed out");
            }
            catch (Exception ex)
            {
                SetDisconnect(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Logs only when the state is not already Error. If no socket exists, Disconnect returns
        /// early and the state stays Error, so repeated failures produce one log entry.
        /// </summary>
        public void SetDisconnect(string error)
        {
            if (mState != State.Error)
            {
                mState = State.Error;
                Log.Error(mScanner, "Connect: " + error);
            }
            Disconnect();                     
        }

        /// <summary>
        /// Returns without changing mState when there is no socket; otherwise the state ends as
        /// None even when closing throws.
        /// </summary>
        public void Disconnect()
        {
            if (mSocket == null) return;
            try
            {
                if (mSocket != null)
                {
                    if (mSocket.Connected) mSocket.Shutdown(SocketShutdown.Both);
                    mSocket.Close();
                    mSocket = null;
                }
                if (Log.mDebug) Log.Debug(mScanner, "rozłączenie prawidłowe");
            }
            catch (Exception ex)
            {
                Log.Error(mScanner, "ScannerSocket: nieudana próba rozłączenia (" + ex.Message + ")");
            }
            mState = State.None;
        }

        public Boolean Send(string data)
        {
            if (mSocket == null || !mSocket.Connected) return false;
            // Appends '\n' as the line terminator and encodes the text as ASCII.
            byte[] buffer = Encoding.ASCII.GetBytes(data + '\n');
            return Send(buffer, buffer.Length);
        }

        /// <summary>
        /// Loops because Socket.Send may accept fewer bytes than requested; offset advances until
        /// all size bytes are sent.
        /// </summary>
        public Boolean Send(byte[] buffer, int size)
        {
            int offset = 0;
            try
            {
                do
                {
                    offset += mSocket.Send(buffer, offset, size - offset, SocketFlags.None);
                    if (!mSocket.Connected)
                    {
                        if (Log.mDebug) Log.Debug(mScanner, "ScannerSocket: błąd podczas wysyłania danych");
                        break;
                    }
                }
                while (offset < size);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(mScanner, "ScannerSocket: błąd podczas wysyłania danych [" + ex.Message + "]");
            }
            return false;
        }

        public Boolean SendAndWaitForData(string data)
        {
            return Send(data) && WaitForData();
        }

        /// <summary>
        /// Clears the previous reply first. Example: "a|b|OK\n" leaves mReceived = "OK" and
        /// mReceivedList = [a, b]. A reply without '|' stays whole in mReceived, and the list stays
        /// empty.
        /// </summary>
        public Boolean WaitForData()
        {
            mReceived = "";
            mReceivedCount = 0;
            mReceivedData.Clear();
            mReceivedList.Clear();
            try
            {
                do
                {
                    mReceivedCount = mSocket.Receive(mBuffer, mBuffer.Length, SocketFlags.None);
                    mReceived = Encoding.ASCII.GetString(mBuffer, 0, mReceivedCount);
                    mReceivedData.Append(mReceived);
                }
                while (mReceivedCount > 0 && mReceived[mReceivedCount - 1] != '\n');
                // Removes the trailing '\n' that ended the loop.
                mReceivedData.Length--;
                mReceived = mReceivedData.ToString();
                if (mReceived.IndexOf('|') != -1)
                {
                    mReceivedList.AddRange(mReceived.Split(mReceivedSplit));
                    if (mReceivedList.Count > 0)
                    {
                        mReceived = mReceivedList[mReceivedList.Count - 1];
                        mReceivedList.RemoveAt(mReceivedList.Count - 1);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(mScanner, "ScannerSocket: błąd podczas otrzymywania danych [" + ex.Message + "]");
                Disconnect();
            }
            return false;
        }

        /// <summary>
        /// The type is checked for GRXReader before GRXControl. The version is the text between the
        /// first two spaces, so "GRXReader abc ok" gives "abc". Without two spaces, the version
        /// falls back to "0.0.0".
        /// </summary>
        public void GetInfo(ref ScannerState type, ref string version)
        {
            if (mReceived.IndexOf("GRXReader") != -1) type = ScannerState.Reader;
            else if (mReceived.IndexOf("GRXControl") != -1) type = ScannerState.Control;
            else type = ScannerState.Unknown;

            int s1 = mReceived.IndexOf(' ');
            int s2 = mReceived.IndexOf(' ', s1 + 1);
            version = (s1 > 0 && s2 > s1 ? mReceived.Substring(s1 + 1, s2 - s1 - 1) : "0.0.0");
        }
    }
}

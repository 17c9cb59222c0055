/*
 * Runs a TCP server on loopback port 13579 and writes card events to the connected client as ASCII
 * lines of the form dateTime|cardNumber. Start opens the listener and a thread that keeps
 * accepting connections. Each new connection replaces mClient and mNetworkStream, so Send writes
 * to the most recent client. Stop closes the stream, the client and the listener.
 */
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PelviRel
{
    public class Door
    {
        private static TcpListener mServer = null;
        private static TcpClient mClient = null;
        public static NetworkStream mNetworkStream = null;
        private static Thread mThread = null;
        private static bool mWorking = false;

        public static void Start()
        {
            mWorking = true;

            mServer = new TcpListener(IPAddress.Loopback, 13579);
            mServer.Start();

            mThread = new Thread(WaitForClient);
            mThread.Start();
        }
        public static void Stop()
        {
            if (!mWorking)
                return;
            mWorking = false;

            if (mNetworkStream != null)
                mNetworkStream.Close();

            if (mClient != null && mClient.Connected)
                mClient.Close();

            if (mServer != null)
                mServer.Stop();

            // Closing the listener makes AcceptTcpClient throw, which ends the loop in the empty
            // catch below. Abort then stops the thread if it is still running.
            if (mThread != null)
                mThread.Abort();
        }

        private static void WaitForClient()
        {
            try
            {
                while (mWorking)
                {
                    mClient = mServer.AcceptTcpClient();
                    mNetworkStream = mClient.GetStream();
                }
            }
            catch
            {
            }
        }

        public static void Send(string dateTime, string cardNumber)
        {
            try
            {
                if (mClient != null && mClient.Connected)
                {
                    // Any failure while sending is caught and ignored.
                    byte[] buffer = Encoding.ASCII.GetBytes(dateTime + "|" + cardNumber + "\n");
                    mNetworkStream.Write(buffer, 0, buffer.Length);
                }
            }
            catch
            { 
            }
        }
    }
}

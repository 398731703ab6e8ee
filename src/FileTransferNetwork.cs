/*
 * Sends one file to a peer over TCP using a line-based text protocol. FileTransferNetwork connects
 * a socket in Start and runs the virtual ReceiveThread on a thread of its own. Dispose sets
 * bDisposing so that errors raised during shutdown are ignored. In SendFileNetwork, the receive
 * loop splits incoming text into lines ending in \r\n and acts on FILE commands: ACCEPT is
 * answered with the file's name and size, START launches a thread that streams the file, and END
 * records success and disposes. Status and progress reach the SendFile object through SetStatus
 * and NetworkEvent.
 */
using System;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;


namespace ZaldeNex
{
    /// <summary>
    /// Shared connection logic. A subclass constructor sets ip and port, Start connects, and the
    /// subclass overrides ReceiveThread to read the socket.
    /// </summary>
    public class FileTransferNetwork
    {
        protected string ip;
        protected int port;

        protected Socket socket;

        protected Thread receiveThread;

        protected bool bDisposing = false;

        protected TransferFile transferFile;

        /// <summary>
        /// Count of file bytes written so far, updated by the sending thread.
        /// </summary>
        public long progressSize;

        /// <summary>
        /// IPAddress.Parse accepts only an IPv4 literal, so a host name throws here. The connect is
        /// synchronous, and the receive thread starts only after it succeeds, so ReceiveThread
        /// always begins with a connected socket. A connect failure propagates to the caller.
        /// </summary>
        public void Start()
        {
            IPEndPoint ipep = new IPEndPoint(IPAddress.Parse(ip), port);

            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(ipep);

            receiveThread = new Thread(new ThreadStart(this.ReceiveThread));
            receiveThread.Start();
        }
        /// <summary>
        /// Writes the string as UTF-8 and adds no framing, so callers append the \r\n themselves. A
        /// null string or a missing socket (Start not yet called) makes this a no-op, and send
        /// errors are swallowed.
        /// </summary>
        public void Send(string str)
        {
            if(str == null) {
                return;
            }
            try {
                if (socket == null)
                {
                    return;
                }
                byte[] data = System.Text.Encoding.UTF8.GetBytes(str);
                socket.Send(data);
            } catch(Exception) {

                if (bDisposing) {
                    return;
                }


            }
        }

        /// <summary>
        /// bDisposing is set first so that the receive thread's catch returns quietly instead of
        /// reporting FAIL, whether it was reached through the abort or the closed socket. The
        /// socket is closed in finally even if Abort throws.
        /// </summary>
        public void Dispose()
        {
            bDisposing = true;

            try
            {

                if (receiveThread != null)
                {
                    receiveThread.Abort();
                }
            }
            catch { }
            finally
            {
                if (socket != null)
                {
                    socket.Close();
                }
            }
        }

        /// <summary>
        /// Empty here; subclasses supply the loop that runs on the thread Start creates.
        /// </summary>
        protected virtual void ReceiveThread()
        {
        }
    }
    public class SendFileNetwork:FileTransferNetwork
    {
        private SendFile sendFile;

        public SendFileNetwork(SendFile file, string ip, int port)
        {
            this.sendFile = file;
            this.ip = ip;
            this.port = port;
            
        }




        #region Receive

        
        /// <summary>
        /// Runs on its own thread after START. Each read of up to 4096 bytes is sent as one packet:
        /// a header "FILE &lt;n&gt; DATA &lt;len&gt;\r\n" followed by the raw bytes, with n
        /// counting chunks from 0. For example, a 10000-byte file goes out as chunks 0, 1 and 2 of
        /// 4096, 4096 and 1808 bytes.
        /// </summary>
        private void SendFile()
        {
            FileStream fs = null;
            try
            {
                byte[] data = new byte[4096];

                fs = new FileStream(sendFile.GetFilename(), FileMode.Open, FileAccess.Read);
                int count = 0;
                int nRead = 0;
                while ((nRead = fs.Read(data, 0, data.Length)) != 0)
                {
                    string headStr = "FILE " + (count++) + " " + "DATA " + (nRead) + "\r\n";
                    byte[] headerData = Encoding.UTF8.GetBytes(headStr);

                    byte[] packet = new byte[headerData.Length + nRead];
                    Array.Copy(headerData, 0, packet, 0, headerData.Length);
                    Array.Copy(data, 0, packet, headerData.Length, nRead);



                    this.socket.Send(packet);
                    this.progressSize += nRead;
                    // Reported after each chunk, once progressSize already includes that chunk.
                    sendFile.NetworkEvent("ING", null, null);

                }

                // When reading stops, the running total is replaced with the size that GetFileSize
                // reports.
                progressSize = sendFile.GetFileSize();

                sendFile.NetworkEvent("END", null, null);

            }
            catch(Exception e)
            {
                // Socket errors mark the transfer as failed; a file that can't be opened or read
                // fails it through FAIL, which also tells the peer and the chat window.
                if (e is SocketException) {
                    sendFile.SetStatus(FileStatus.SEND_FAIL);
                } else if (e is IOException || e is UnauthorizedAccessException) {
                    sendFile.NetworkEvent("FAIL", null, null);
                }
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        protected override void ReceiveThread()
        {
            // msg holds received text not yet split at '\n'. messageQueue holds the complete lines
            // found in the current receive.
            byte[] readBuffer = new byte[4096];

            Queue<string> messageQueue = new Queue<string>();
            string msg = "";

            try
            {
                while (true)
                {

                    int nRead = this.socket.Receive(readBuffer);
                    if (nRead == 0)
                    {
                        // The peer has closed the connection; the thread ends and closes its side.
                        break;
                    }

                    msg += Encoding.UTF8.GetString(readBuffer, 0, nRead);

                    while (true)
                    {
                        int offset = msg.IndexOf('\n');
                        if (offset == -1)
                        {
                            break;
                        }
                        // offset-1 drops the '\r' of a "\r\n" ending; text after the last '\n' in
                        // a receive is kept in msg for the next one.
                        string word = msg.Substring(0, offset-1);
                        msg = msg.Substring(offset + 1);
                        messageQueue.Enqueue(word);
                    }

                    // A receive without any '\n' leaves the queue empty and waits for the rest.
                    if (messageQueue.Count == 0)
                    {
                        continue;
                    }
                    // Handles every line taken from this receive. In a do-while, continue jumps to
                    // the count test, so ATHC lines are simply skipped.
                    do
                    {
                        string str = messageQueue.Dequeue();
                        if (str.StartsWith("ATHC"))
                        {
                            continue;
                        }
                        if (str.StartsWith("FILE"))
                        {
                            // Lines are split on spaces, and the third token is the command:
                            // ACCEPT, START or END.
                            string[] strParams = str.Split(' ');
                            if (strParams[2] == "ACCEPT")
                            {
                                StringBuilder sb = new StringBuilder();
                                // Spaces in the name become %20 so that the name stays a single
                                // token. The reply reads "FILE 0 INFO <name> <size> CHAT 0\r\n".
                                sb.Append("FILE 0 INFO " + sendFile.GetOnlyFilename().Replace(" ", "%20") + " ");
                                sb.Append(sendFile.GetFileSize() + " ");
                                sb.Append("CHAT 0");
                                sb.Append("\r\n");
                                this.Send(sb.ToString());
                            }
                            else if (strParams[2] == "START")
                            {
                                // Streaming runs on a separate thread so this loop keeps reading;
                                // the peer's END line arrives through this loop.
                                sendFile.SetStatus(FileStatus.SEND_SENDING);
                                sendFile.NetworkEvent("START", null, null);
                                Thread thread = new Thread(new ThreadStart(SendFile));
                                thread.Start();
                            }
                            else if (strParams[2] == "END")
                            {
                                sendFile.SetStatus(FileStatus.SEND_SUCCESS);
                                sendFile.NetworkEvent("END", null, null);
                                // This runs on the receive thread itself, so the Abort inside
                                // Dispose ends this loop. bDisposing is already set, so the catch
                                // below returns without reporting FAIL.
                                this.Dispose();
                            }
                        }
                        continue;
                    }
                    while (messageQueue.Count != 0);
                }
            }
            catch (Exception)
            {
                // Exceptions raised after Dispose, including the abort, end the loop quietly. Any
                // other receive error is reported as FAIL.
                if (bDisposing) {
                    return;
                }
                sendFile.NetworkEvent("FAIL", null, null);
            }
            finally
            {
                if (socket != null)
                {
                    socket.Close();
                }
            }

        }
        #endregion
    }
}

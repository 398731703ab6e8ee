/*
 * Receives a file over a socket in two phases. ReceiveThread reads CRLF-terminated text commands
 * and answers them until a FILE line with INFO arrives. It then starts ReceiveFile on a new
 * thread, clears receiveThread so its own finally block leaves the socket open, and returns.
 * ReceiveFile reads header-plus-data chunks into a file under a "down" folder beside the
 * executable and reports progress and outcome to the owning ReceiveFile.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Reflection;

namespace ZaldeNex {

	public class ReceiveFileNetwork : FileTransferNetwork {

		private ReceiveFile receiveFile;
	
		public ReceiveFileNetwork(ReceiveFile file, string ip, int port) {
			this.receiveFile = file;
			this.ip = ip;
			this.port = port;
		}

		private void ReceiveFile() {
			receiveFile.NetworkEvent("START", null, null);

			string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
			dir += @"\down";
			if(!Directory.Exists(dir)) {
				Directory.CreateDirectory(dir);
			}

			// Only the last path component of the name is kept, so the file lands directly in
			// down; FileMode.Create overwrites an existing file of that name.
			string file = dir + "\\" + Path.GetFileName(receiveFile.GetFilename());
			FileStream fs = null;

			long fileSize = receiveFile.GetFileSize();
			long current = 0;
			string info;
			int size;
			byte[] bufferData = null;

			byte[] header = new byte[30];
			int headerIndex = 0;
			byte[] one = new byte[1];

			try {
				fs = new FileStream(file, FileMode.Create);
				// Each chunk is a header line, read byte by byte up to '\n', whose fourth
				// space-separated field gives the byte count that follows. For example, a
				// 10000-byte file arriving as 4096, 4096 and 1808 raises ING after the first two
				// chunks, breaks at 10000, then raises ING and END once. A zero-size file skips
				// the loop but still ends with END.
				while(current < fileSize) {
					headerIndex = 0;
					do {
						if(socket.Receive(one) == 0) throw new SocketException((int)SocketError.ConnectionReset);
						header[headerIndex++] = one[0];
					} while(one[0] != '\n');
					info = Encoding.UTF8.GetString(header, 0, headerIndex).Trim();
					size = int.Parse(info.Split(' ')[3]);
					bufferData = new byte[size];
					for(int i = 0; i < size; i++) {
						if(socket.Receive(one) == 0) throw new SocketException((int)SocketError.ConnectionReset);
						bufferData[i] = one[0];
					}
					fs.Write(bufferData, 0, size);
					fs.Flush();

					current += size;
					progressSize = current;
					if(current == fileSize) break;
					receiveFile.NetworkEvent("ING", null, null);
				}
				receiveFile.NetworkEvent("ING", null, null);
				receiveFile.NetworkEvent("END", null, null);
				Send("FILE 2 END N 0\r\n");
			} catch(Exception) {
				// Errors caused by this object's own disposal are not reported as FAIL.
				if(bDisposing) return;
				receiveFile.NetworkEvent("FAIL", null, null);
			} finally {
				if(fs != null) fs.Close();
				Dispose();
			}
		}

		protected override void ReceiveThread() {
			byte[] data = new byte[4096];
			Queue<string> readQueue = new Queue<string>();
			string read = "";
			try {
				while(true) {
					int size = socket.Receive(data);
					if(size == 0) throw new SocketException((int)SocketError.ConnectionReset);
					read += Encoding.UTF8.GetString(data, 0, size);

					int index;
					while(true) {
						index = read.IndexOf('\n');
						if(index == -1) break;
						// Using index - 1 also drops the '\r' before the '\n'.
						string readCommand = read.Substring(0, index - 1);
						read = read.Substring(index + 1);
						readQueue.Enqueue(readCommand);
					}
					if(readQueue.Count == 0) continue;

					do {
						string readCommand = readQueue.Dequeue();

						if(readCommand.StartsWith("FRIN")) {
							MainForm.main.network.SendREQCFR(receiveFile);
						} else if(readCommand.StartsWith("ATHC")) {
							Send("ATHC 0 100 0\r\n");
							StringBuilder sb = new StringBuilder();
							sb.Append("FILE ");
							sb.Append("0 ");
							sb.Append("ACCEPT ");
							sb.Append(receiveFile.GetSSCookie() + " " + "0");
							sb.Append("\r\n");
							Send(sb.ToString());
						} else if(readCommand.StartsWith("FILE")) {
							string[] args = readCommand.Split(' ');
							if(args[2] == "INFO") {
								Thread thread = new Thread(ReceiveFile);
								thread.Start();
								// Clearing receiveThread before returning keeps the finally block
								// from closing the socket that the new thread reads from.
								receiveThread = null;
								Send("FILE 1 START 0 0\r\n");
								return;
							}
						}
					} while(readQueue.Count != 0);
				}
			} catch(Exception) {
				if(bDisposing) return;
				receiveFile.NetworkEvent("FAIL", null, null);
			} finally {
				if(receiveThread != null && socket != null) socket.Close();
			}
		}

	}
}

/*
 * Base class for a line-based text protocol over a TCP socket, sending UTF-8 strings and reading
 * replies either synchronously or through two cooperating threads. The receive thread splits
 * incoming bytes into lines and queues them. It then wakes the process thread through
 * `invokeProcessProtocolEvent` and blocks on `invokeWaitProtocolEvent` until that thread has
 * drained the queue into the overridable `ProcessReceiveData`. Send and receive failures are
 * reported to the listener as `ERROR` with `ERROR_NETWORK`. It also offers MD5 hex hashing.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace ZaldeNex{
	// 통신 처리를 담당한다
	public class NetworkBase {
		protected const string LOGIN_IP = "203.0.113.10";
		protected const int LOGIN_PORT = 5004;

		public const string ERROR = "ERROR";
		public const string PVER = "PVER";
		public const string AUTH = "AUTH";
		public const string REQS = "REQS";
		public const string LSIN = "LSIN";
		public const string CONF = "CONF";
		public const string LIST = "LIST";
		public const string GLST = "GLST";
		public const string INFY = "INFY";
		public const string ONST = "ONST";
		public const string NTFY = "NTFY";		
		public const string ERROR_NETWORK = "NETWORK";
		public const string LOGIN_SERVER = "LOGIN_SERVER";

		/// <summary>
		/// Must be set before any send or synchronous receive fails, because those catch blocks
		/// call it without a null check; only the thread loops test it.
		/// </summary>
		protected NetworkListener listener;
		
		protected NetworkSyncEvents syncEvents;
		protected Thread receiveThread;
		protected Thread processThread;
		protected Socket socket;
		
		/// <summary>
		/// Shared by both threads and locked by them while lines are added or removed.
		/// </summary>
		protected Queue<string> queue;
		protected bool bExitThread = false;

		/// <summary>
		/// Trailing text after the last line break of a read, prefixed to the next read; it starts
		/// null, which concatenates as nothing.
		/// </summary>
		protected string remainData;
		protected byte[] receivedData;
		protected string receivedString;


		protected void Send(Socket socket, string str){
			try{
				if(socket == null){
					return;
				}
			
				// Each message ends with CR LF.
				str += "\r\n";
				byte[] writeData = Encoding.UTF8.GetBytes(str);				
				socket.Send(writeData);
			}catch{
				listener.NetworkEvent(ERROR, ERROR_NETWORK, null);
			}
		}
		
		protected void SendWithoutLine(Socket socket, string str){
			try{
				if(socket == null){
					return;
				}
			
				byte[] writeData = Encoding.UTF8.GetBytes(str);				
				socket.Send(writeData);
			}catch{
				listener.NetworkEvent(ERROR, ERROR_NETWORK, null);
			}
		}
		
		protected void SendMemo(Socket socket, string str){
			try{
				if(socket == null){
					return;
				}
				
				byte[] writeData = Encoding.UTF8.GetBytes(str);		
				socket.Send(writeData);
				// Follows the text with a single space byte instead of a line ending, sent as a
				// second write.
				socket.Send(new byte[]{(byte)0x20});
			}catch{
				listener.NetworkEvent(ERROR, ERROR_NETWORK, null);
			}
		}
		
		protected void Send(Socket socket, byte[] data){
			try{
				if(socket == null){
					return;
				}
				
				socket.Send(data, 0, data.Length, SocketFlags.None);
			}catch{
				listener.NetworkEvent(ERROR, ERROR_NETWORK, null);
			}
		}
		
		/// <summary>
		/// Waits for data by polling `Available`, answers any chunk starting with PING with "PING
		/// 0" and keeps waiting. It returns the first non-blank other chunk, which may hold several
		/// lines or part of one.
		/// </summary>
		protected string ReceiveTotal(Socket socket){
			try{
				if(socket == null){
					return null;
				}
				int available = 0;
					string readData = null;
					
					while (true){
						available = socket.Available;
						if(available != 0){
							byte[] buffer = new byte[available];
							int readBytes = socket.Receive(buffer);
		
							readData = Encoding.UTF8.GetString(buffer, 0, readBytes);
							if(readData.Trim().Length != 0 ) {
								if(readData.StartsWith("PING")){
									Send(socket, "PING 0");
								}else{
									break;
								}
							}
						}else if(socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0){
							// Readable with nothing to read: the other side has closed the connection.
							throw new SocketException((int)SocketError.ConnectionReset);
						}
					}
					return readData;
				}catch{
					listener.NetworkEvent(ERROR, ERROR_NETWORK, null);
				}
			return null;
		}
		
		
		/// <summary>
		/// Reads one byte at a time up to and including LF, so the result keeps its CR LF and
		/// nothing past it is taken from the socket; decoding only after collection keeps
		/// multi-byte characters whole.
		/// </summary>
		protected string ReceiveLine(Socket socket){
			try{
				if(socket == null){
					return null;
				}
				
				List<byte> recData = new List<byte>();
			
				byte[] buffer = new byte[1];
			
				do{
					if(socket.Receive(buffer) == 0){
						throw new SocketException((int)SocketError.ConnectionReset);
					}
					recData.Add(buffer[0]);
				}while(buffer[0] != 0x0a);

				byte[] allData = recData.ToArray();
				string readData = Encoding.UTF8.GetString(allData, 0, allData.Length);

				return readData;
			}catch{
				listener.NetworkEvent(ERROR, ERROR_NETWORK, null);
			}
			return null;
		}
		
		/// <summary>
		/// Loops because `Receive` may return fewer bytes than asked; a count of 0 yields an empty
		/// string.
		/// </summary>
		protected string ReceiveDataCount(Socket socket, int count){
			try{
				if(socket == null){
					return null;
				}
				
				byte[] data = new byte[count];
				int readCount = 0;
			
				while(readCount < count){
					int read = socket.Receive(data, readCount, count-readCount, SocketFlags.None);
					if(read == 0){
						throw new SocketException((int)SocketError.ConnectionReset);
					}
					readCount += read;
				}		

				string readData = Encoding.UTF8.GetString(data,0, data.Length);
				
				return readData;
			}catch{
				listener.NetworkEvent(ERROR, ERROR_NETWORK, null);
			}
			return null;
		}
		
		protected void ReceiveThreadRun() {
			string str = "";

			byte[] buffer = new byte[4096];

			 try{
				while(true) {
			
					int nRet = socket.Receive(buffer);
						
					if(nRet != 0) {
						receivedData = buffer;
						// A line cut off by the end of the last read is completed by this one.
						str = remainData + Encoding.UTF8.GetString(buffer, 0, nRet);
						receivedString = str;
						
						if(str != "") {
							int nEndPos;
							string item;
		
							while(true) {			
								nEndPos = str.IndexOf('\n');
								if(nEndPos == -1) {
									break;
								}

								// Drops one more character when a CR is found, e.g. "LIST a\r\n"
								// has LF at 7 and gives "LIST a".
								item = str.Substring(0, nEndPos - (str.IndexOf('\r') == -1 ? 0 : 1));
								str = str.Substring(nEndPos + 1);
								
								lock(queue) {
									queue.Enqueue(item);
								}

								// Splitting stops after a line containing CTOC; the rest waits in
								// `remainData` for the next read.
								if(item.IndexOf("CTOC") != -1) {
									break;
								}
							}

							remainData = str;

							// Hands the queued lines to the process thread and blocks until it
							// signals back.
							while(queue.Count != 0) {
								syncEvents.invokeProcessProtocolEvent.Set();
								syncEvents.invokeWaitProtocolEvent.WaitOne();
							}
								
							// Exit is checked only after a read completes and its lines are
							// processed.
							if(bExitThread){
								break;
							}
						}
	 				} else {
						// 0 bytes means the other side has closed the connection, reported as any error.
						throw new SocketException((int)SocketError.ConnectionReset);
					}
				}
			}catch(Exception){
				if(listener != null){
					listener.NetworkEvent(ERROR, ERROR_NETWORK, true);
				}
			}
		}

		protected void ProcessThreadRun()  {
			try{
				do {
					syncEvents.invokeProcessProtocolEvent.WaitOne();

					lock(queue) {
						while(queue.Count != 0) {
							// Runs the handler while holding the queue lock, so no line is
							// enqueued during it.
							ProcessReceiveData(queue.Dequeue());
						}
					}

					syncEvents.invokeWaitProtocolEvent.Set();
				} while(!bExitThread);
			}catch(Exception){
				if(listener != null){
					listener.NetworkEvent(ERROR, ERROR_NETWORK, true);
				}
			}
		}		
		
		/// <summary>
		/// Called once per line, without its line ending; the base does nothing.
		/// </summary>
		protected virtual void ProcessReceiveData(string str) {
		}
		
		/// <summary>
		/// Hashes the ASCII bytes of the text and returns 32 uppercase hex digits.
		/// </summary>
		protected string MD5HashCrypt(string val) {
			//바이트 배열로 받아오기
			byte[] Source_arr = Encoding.ASCII.GetBytes(val);
			MD5 MD = new MD5CryptoServiceProvider();
			
			//해싱하기
			byte[] Hash_arr = MD.ComputeHash(Source_arr);

			//해싱값 스트링으로 바꾸기
			return BytesToHexString(Hash_arr);
		}
		
		/// <summary>
		/// Writes each byte as two uppercase hex digits, e.g. 0x0A as "0A"; 64 is only the starting
		/// capacity.
		/// </summary>
		protected string BytesToHexString(byte[] bytes) {
			StringBuilder hexString = new StringBuilder(64);

			for (int counter = 0; counter < bytes.Length; counter++) {
				hexString.Append(String.Format("{0:X2}", bytes[counter]));
			}
			return hexString.ToString();
		}
		
	}
}

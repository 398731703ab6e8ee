/*
 * Keeps one TCP connection to a chat server for a conversation with one friend and speaks a
 * line-based text protocol over it. Each outgoing command is a CRLF-terminated UTF-8 line that
 * carries a transaction id from trid, which SendChat, SendTyping, SendENTR, SendJOIN and SendFILE
 * each increment. A background thread started in the constructor splits incoming data into lines
 * and handles numeric replies and JOIN, USER, MESG, QUIT and WHSP FILE lines. It reports them to
 * the friend's chat form through NetworkEvent. bQuit and ReSendChat link sending and receiving: a
 * line sent after the other side quit triggers a new invitation, and the line is sent again when
 * the friend joins.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using ZaldeNex.Entity;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Net;

namespace ZaldeNex
{
	/// <summary>
	/// Summary description for ChatNetworkHandle.
	/// </summary>
	public class ChatNetworkHandle
	{
		private Friend friend;
		private Socket socket;
		/// <summary>
		/// Transaction id put in each outgoing command; it starts at 1 and is post-incremented, so
		/// the first command carries 1.
		/// </summary>
		private int trid;
		private Thread receiveThread;

		private NetworkListener listener;

		/// <summary>
		/// Value given to SendENTR, kept so INVT can be sent again with it.
		/// </summary>
		private string ress;
		private string ip;
		private string port;

		/// <summary>
		/// Set by a 201 reply or when the friend, or the last participant, leaves; cleared on JOIN
		/// or USER. While it is set, SendChat invites the friend again.
		/// </summary>
		private bool bQuit;

		private AutoResetEvent invokeSyncProtocolEvent = new AutoResetEvent(false);

		/// <summary>
		/// Chat line waiting to be sent again after the friend joins; it is emptied once sent.
		/// </summary>
		private string ReSendChat;

		/// <summary>
		/// Set by Dispose so that errors caused by closing the socket are not reported to the
		/// listener.
		/// </summary>
		private bool bDisposing = false;
		public ChatNetworkHandle(Friend friend, string ip, string port)
		{
			this.friend = friend;
			trid = 1;

			listener = friend.chatForm;

			this.ip = ip;
			this.port = port;
			IPEndPoint ep = new IPEndPoint(IPAddress.Parse(ip), int.Parse(port));
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			// Connect blocks until the connection is made or throws, so a failed connection fails
			// the constructor before any receive thread starts.
			socket.Connect(ep);

			// 통신 생성 
			receiveThread = new Thread(new ThreadStart(this.ChatReceiveThread));
			receiveThread.Start();

			Send("");
		}

		public void SendChat(string str)
		{
			Thread.Sleep(200);

			// MESG <TrId> MSG <Message>
			string chatString = "MESG " + (trid++) + " MSG " + str + "\r\n";
			Send(chatString);

			// The line is always sent first; if the other side has quit, an invitation goes out
			// through the main network and the line is stored so the JOIN handler sends it again.
			if (this.bQuit)
			{
				MainForm.main.network.SendINVT(friend, this.ip, this.port, this.ress);

				ReSendChat = chatString;
			}
		}

		
		public void SendTyping(bool isTyping)
		{
			// MESG <TrId> TYPING <0|1>
			string chatString = "MESG " + (trid++) + " TYPING " + (isTyping ? "1" : "0") + "\r\n";
			Send(chatString);
		}


		public void SendENTR(string ress)
		{
			Thread.Sleep(200);

			this.ress = ress;

			// ENTR <TrId> <IMid> <Nick> <Name> <ResolutionCode> <AccessP2P>
			string str = "ENTR " + (trid++) + " " + User.LoginUser.id + " " + User.LoginUser.nick.Replace(" ", "%20") + " ";
			str += User.LoginUser.name.Replace(" ", "%20") + " " + ress + " UTF8 P\r\n";

			Send(str);
		}

		public void SendJOIN()
		{
			Thread.Sleep(200);

			// JOIN <TrId> <IMid> <Nick> <Name>
			string str = "JOIN " + (trid++) + " " + User.LoginUser.id + " " + User.LoginUser.nick.Replace(" ", "%20") + " ";
			str += User.LoginUser.name.Replace(" ", "%20") + "\r\n";

			Send(str);
		}

		private static string GetLocalFileName(string name)
		{
			// Cuts after the last '\\', '/' or ':'; "C:\dir\a.txt" gives "a.txt", and a name with
			// none of them (cut = -1) is returned whole.
			int cut = name.LastIndexOfAny(new char[] { '\\', '/', ':' });
			return name.Substring(cut + 1);
		}

		private string Default2UTF(string str)
		{
			byte [] b;
			b = Encoding.Default.GetBytes(str);
			return Encoding.UTF8.GetString(b, 0, b.Length);
		}

		public void Send(string str)
		{
			// Null input and a socket nulled by Dispose both make Send do nothing; send failures
			// become an ERROR event unless disposing.
			if(str == null)
				return;

			try
			{
				if(socket == null)
					return;

				byte []utf8 = Encoding.UTF8.GetBytes(str);

				socket.Send(utf8);
			}
			catch(Exception e)
			{
				if (!this.bDisposing)
				{
					listener.NetworkEvent ("ERROR", "CHAT\r\n" + e.Message, null);
				}
			}
		}

		public void SendFILE(string filename)
		{
			SendFile sf = new SendFile(filename, this.friend);

			//210 : WHSP <TrId> <IMid> FILE <Cmd>
			Send(sf.GetRequestCommand(trid++));
		}

		private void ChatReceiveThread()
		{
			byte[] data = new byte[4096];
			Queue queue = new Queue ();
			// Text after the last '\n' of a read is kept for the next one.
			String tmpStr = "";

			try {
				while(true)
				{
					// Receive blocks until data arrives; up to 4096 bytes are decoded and appended
					// to the leftover text.
					int recv = socket.Receive(data);
					// 0 bytes: the chat server has closed the connection.
					if(recv == 0)
						throw new SocketException((int)SocketError.ConnectionReset);

					tmpStr += Encoding.UTF8.GetString(data, 0, recv);

					int idx = 0;
					while(true)
					{
						idx = tmpStr.IndexOf('\n');
						if(idx == -1)
							break;

						// Keeps the text before the two characters that end at '\n', which removes
						// the '\r' of a CRLF line; the rest stays in tmpStr until the next
						// complete line.
						string currStr = tmpStr.Substring(0, idx-1);
						tmpStr = tmpStr.Substring(idx+1);

						queue.Enqueue(currStr);						
					}

					while (queue.Count != 0)
					{ string msg = (string)queue.Dequeue();
						if (msg == null || msg == "")
							continue;

						// Numeric replies are checked before the command names: 270 raises an
						// ERROR event, 280 sends the invitation again through the main network,
						// and 201 marks the other side as gone.
						if (msg.StartsWith ("270"))
						{
							listener.NetworkEvent ("ERROR", "ENTR\r\n대화서버에 접속하지 못했습니다. 다시 시도하세요", null);
						}
						else if(msg.StartsWith("280"))
						{
							MainForm.main.network.SendINVT(this.friend, this.ip, this.port, this.ress);
						}
						else if (msg.StartsWith ("201"))
						{
							this.bQuit = true;
						}

						//ENTR <TrId> 200 OK
						if (msg.StartsWith ("ENTR"))
						{
						}
						//JOIN <TrId> <IMid> <Nick> <Name> <ResolutionCode> <FriendlyFlag> <CYMIURL>
						else if (msg.StartsWith ("JOIN")) {
							// Fields 2 to 4 of the space-split line go to the listener as a
							// three-element array; a pending ReSendChat line is then sent once and
							// cleared.
							string []temp = msg.Split (' ');
							String [] names = new String[3];

							names[0]=temp[2];
							names[1]=temp[3];
							names[2]=temp[4];

							listener.NetworkEvent ("JOIN", names, null);

							this.bQuit = false;

							if (this.ReSendChat != null && this.ReSendChat != "")
							{
								Send (ReSendChat);

								ReSendChat = "";
							}
						}
						// USER <TrId> <IMid> <Nick> <Name> <ResolutionCode> <FriendlyFlag> <CYMIURL>
						else if (msg.StartsWith ("USER")) {
							string []temp = msg.Split (' ');
							String [] names = new String[3];
							names[0]=temp[4];
							names[1]=temp[5];
							names[2]=temp[6];

							listener.NetworkEvent ("USER", names, null);

							this.bQuit = false;
						}
						else if (msg.StartsWith ("MESG")) {//MESG <TrId> <ImId> MSG <Text>
							string[] temp=msg.Split(' ');

							// A bare "MESG <TrId>" line raises MESG with no text; a MSG line
							// passes field 4 as the text and field 2 as the sender id.
							if (temp.Length == 2)
							{
								listener.NetworkEvent ("MESG", null, null);
							}
							else if (temp[3]=="MSG")
							{
								listener.NetworkEvent ("MESG", temp[4], temp[2]);
							}
						}		
						else if (msg.StartsWith ("QUIT")) {
							// Field 2 is the id that left; bQuit is set when it is this friend or
							// the chat form's participant list is empty.
							string[] temp = msg.Split();

							listener.NetworkEvent ("QUIT", temp[2], null);

							if (temp[2] == this.friend.id || this.friend.chatForm.chattingList.Count == 0)
							{
								this.bQuit = true;
							}
						}
						else if (msg.StartsWith("WHSP"))
						{
							string[] temp = msg.Split(' ');

							if (temp.Length != 2)
							{
								if (temp[3] == "FILE")
								{
									if (temp[4].StartsWith("REQUEST"))
									{
										// The REQUEST field is split on '|': part 0 holds the file
										// name after its last %09, part 1 the size and part 2 the
										// cookie that later finds this transfer.
										string[] cookie = temp[4].Split ('|');

										int pos = cookie[0].LastIndexOf ("%09");

										ReceiveFile rf = new ReceiveFile (GetLocalFileName (cookie[0].Substring (pos+3)), this.friend);				
										rf.SetFileSize (int.Parse (cookie[1]));
										rf.SetSSCookie(cookie[2]);

										rf.NetworkEvent ("REQUEST", null, null);
									}
									else if(temp[4].StartsWith("NACK"))
									{
										string ssCookie = temp[4].Split ('|')[2];
										// NACK and CANCEL look up an existing transfer by its
										// cookie in FileTransferManager; CANCEL goes to whichever
										// of SendFile or ReceiveFile it is.
										SendFile sf = (SendFile)FileTransferManager.Instance.GetFileBySSCookie (ssCookie);

										sf.NetworkEvent ("NACK", null, null);
									}
									else if(temp[4].StartsWith("CANCEL"))
									{
										int pos = temp[4].LastIndexOf ("%09");
										string ssCookie = temp[4].Substring (pos+3);

										TransferFile tf = FileTransferManager.Instance.GetFileBySSCookie (ssCookie);
										
										if (tf is SendFile)
											((SendFile)tf).NetworkEvent ("CANCEL", null, null);
										else
											((ReceiveFile)tf).NetworkEvent ("CANCEL", null, null);										
									}
								}
							}
						}
					}
				}
			}catch(Exception e)
			{
				if (!this.bDisposing)
				{
					listener.NetworkEvent ("ERROR", "CHAT\r\n" + e.Message, null);
				}
			}
			finally 
			{
				// Any exit from the loop, including a connection closed by the server, closes the
				// socket.
				if (socket != null)
				{
					socket.Close();
				}
			}
		}

		public void Dispose()
		{
			// bDisposing is set first so the exception that closing raises in the receive thread
			// is not reported; the socket is nulled so later Send calls return at once.
			this.bDisposing = true;

			try
			{
				if (socket != null)
				{
					socket.Close();
				}

				socket = null;
				
				if (receiveThread != null)
				{
					receiveThread.Abort ();
				}
			}
			catch(Exception e)
			{
			}
		}
	}
}

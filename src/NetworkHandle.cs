/*
 * Implements the client side of a messenger protocol over TCP: a staged login handshake, commands
 * for chat invitations, memos, nickname and status changes and file-transfer negotiation, and a
 * parser for lines from the server. Login talks to a login server synchronously (PVER, AUTH,
 * REQS), moves to the messenger server socket that REQS names, then loads configuration, friends
 * and groups. It then replays lines queued during that load, announces its status and only then
 * starts the receive and process threads. Most outgoing commands carry the shared counter trid,
 * and payloads for a friend are wrapped in CTOC with a byte length. Chat server lookups block on a
 * sync event that the RESS branch of ProcessReceiveData sets after storing its reply.
 */
namespace ZaldeNex
{
    using Microsoft.WindowsCE.Forms;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using ZaldeNex.Entity;

	public class NetworkHandle : NetworkBase
	{
        /// <summary>
        /// Latest RESS reply as a three-element string array {ip, port, ress}; ProcessReceiveData
        /// writes it before setting invokeSyncProtocolEvent, and OfflineResearch and ChatRequest
        /// read it after waiting on that event.
        /// </summary>
        private object chatRequestObject;
        /// <summary>
        /// Protocol version sent in both the PVER and LSIN commands.
        /// </summary>
        private const string VER = "3.871";
        /// <summary>
        /// Transaction id put into most commands; initialize resets it to 1, and each use
        /// post-increments it, so the first PVER of a login carries 1.
        /// </summary>
        private int trid;

		public NetworkHandle(NetworkListener listener)
		{
			this.listener = listener;
			this.initialize();
		}

		/// <summary>
		/// Resets per-session state, both from the constructor and at the start of every Login. It
		/// restarts transaction ids, drops the old socket and any queued lines, and aborts worker
		/// threads from an earlier session. The sync events are created only once and reused
		/// afterwards.
		/// </summary>
		public void initialize()
		{
			this.trid = 1;
			if (this.socket != null)
			{
				this.socket.Close();
			}
			this.socket = null;

			if (this.queue != null)
			{
				this.queue.Clear();
			}
			else
			{
				this.queue = new Queue<string>(100);
			}

			if (this.syncEvents == null)
			{
				this.syncEvents = new NetworkSyncEvents();
			}
			else
			{
				if (this.receiveThread != null)
				{
					this.receiveThread.Abort();
				}
				if (this.processThread != null)
				{
					this.processThread.Abort();
				}
			}
		}

		/// <summary>
		/// 앱 종료시 스레드를 종료한다.
		/// </summary>
		public void Dispose()
		{
            // Raised before the aborts so thread loops that check the flag can stop.
            this.bExitThread = true;
			try
			{
                if (this.receiveThread != null)
				{
                    this.receiveThread.Abort();
				}
				if (this.processThread != null)
				{
                    this.processThread.Abort();
				}
                if (this.socket != null)
				{
                    this.socket.Close();
				}
                this.socket = null;
			}
			catch
			{
			}
			finally
			{
                // Set in finally even when closing fails, so any thread blocked on these events
                // wakes up instead of waiting forever.
                this.syncEvents.invokeProcessProtocolEvent.Set();
                this.syncEvents.invokeWaitProtocolEvent.Set();
			}

            this.listener = null;

			if (this.queue != null)
			{
				this.queue.Clear();
			}
			this.queue = null;
		}

		/// <summary>
		/// 네이트온 서버와 연결을 시도한다.
		/// </summary>
		/// <returns></returns>
		public bool ConnectNetwork()
		{
			try
			{
				// A plain HTTP GET to defaultURL is used only as a reachability check; any
				// exception, including a non-success status, yields false and the response body is
				// ignored.
				WebRequest request = WebRequest.Create(((MainForm) this.listener).defaultURL);
				request.Method = "GET";
				HttpWebResponse response = (HttpWebResponse) request.GetResponse();
				response.Close();
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// 네이트온 로그인
		/// </summary>
		/// <param name="id"></param>
		/// <param name="pw"></param>
		/// <param name="bShadowLogin"></param>
		/// <returns></returns>
		public bool Login(string id, string pw, bool bShadowLogin)
		{
			// Resets trid to 1 and clears the queue, so every login starts with a clean
			// transaction sequence.
			this.initialize();

			Socket s = null;

			if (pw != null)
			{
				// The password is lowercased before ProcessLSIN hashes it.
				pw = pw.ToLower();
			}

			try
			{
				IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(((MainForm) this.listener).loginServer), LOGIN_PORT);
				s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				s.Connect(remoteEP);
				this.listener.NetworkEvent(LOGIN_SERVER, null, null);
				// PVER, AUTH and REQS run on the login-server socket s; a false result returns
				// here, and finally still closes s.
				if (!this.ProcessPVER(s))
				{
					return false;
				}
				if (!this.ProcessAUTH(s))
				{
					return false;
				}
				// From here on this.socket is the messenger server connection that REQS supplied,
				// and the login socket is no longer needed.
				this.socket = this.ProcessREQS(s, id);
				if (this.socket == null)
				{
					return false;
				}
				s.Close();
				this.ProcessLSIN(id, pw, bShadowLogin);
				this.ProcessCONF();
				this.ProcessLIST();
				this.ProcessGLST();

				// ProcessLIST and ProcessGLST enqueue lines that were not part of their replies;
				// they are handled here before status is sent.
				while (this.queue.Count != 0)
				{
					this.ProcessReceiveData(this.queue.Dequeue());
				}

				this.ProcessONST(bShadowLogin);

				// The threads start only after the synchronous handshake, so nothing else reads
				// from the socket while the Process* steps call ReceiveLine and ReceiveTotal.
				this.receiveThread = new Thread(new ThreadStart(this.ReceiveThreadRun));
				this.processThread = new Thread(new ThreadStart(this.ProcessThreadRun));
				this.receiveThread.Start();
				this.processThread.Start();

				return true;
			}
			catch (Exception exception)
			{
				// Each Process* step rethrows its failure as an Exception whose message names the
				// step, so the error text shows where login stopped.
				this.listener.NetworkEvent(ERROR, "LOGIN\n" + exception.Message, null);
				s = null;
			}
			finally
			{
				if (s != null)
				{
					s.Close();
				}
			}
			return false;
		}

		/// <summary>
		/// 대화리스트 요청
		/// </summary>
		/// <returns></returns>
        public object OfflineResearch()
		{
			// Blocks until a RESS reply arrives; the returned object is the {ip, port, ress}
			// array, or whatever an earlier RESS left in the field.
			this.Send(this.socket, "RESS " + this.trid++);

            this.syncEvents.invokeSyncProtocolEvent.WaitOne();

            return this.chatRequestObject;
        }

		/// <summary>
		/// 대화하기 요청
		/// </summary>
		/// <param name="friend"></param>
		/// <returns></returns>
		public bool ChatRequest(Friend friend)
		{
			try
			{
			    // The wait ends only when ProcessReceiveData handles a RESS line, and the reply
			    // must have at least five space-separated fields.
			    this.Send(this.socket, "RESS " + this.trid++);
			    syncEvents.invokeSyncProtocolEvent.WaitOne();

			    string[] arr = (string[]) this.chatRequestObject;

				// This side opens its chat connection first (bRequest true) and then invites the
				// friend with the same ip, port and ress, so both ends join the same chat server.
				this.ConnectChat(friend, arr[0], arr[1], arr[2], true);
			    this.SendINVT(friend, arr[0], arr[1], arr[2]);
			    return true;
			}
			catch (Exception exception)
			{
				this.listener.NetworkEvent(ERROR, "CHAT\n" + exception.Message, null);
			}
			return false;
		}

		/// <summary>
		/// 대화 요청시 서버에 보내는 메시지
		/// </summary>
		/// <param name="friend"></param>
		/// <param name="ip"></param>
		/// <param name="port"></param>
		/// <param name="ress"></param>
		public void SendINVT(Friend friend, string ip, string port, string ress)
		{
			string s = "INVT " + User.LoginUser.id + " " + ip + " " + port + " " + ress;
			this.SendWithoutLine(this.socket, "CTOC " + this.trid++ + " " + friend.id + " N " + s.Length + "\r\n" + s);
		}

		/// <summary>
		/// 대화서버에 접속
		/// </summary>
		/// <param name="friend"></param>
		/// <param name="ip"></param>
		/// <param name="port"></param>
		/// <param name="ress"></param>
		/// <param name="bRequest"></param>
		private void ConnectChat(Friend friend, string ip, string port, string ress, bool bRequest)
		{
			try
			{
				// Reuses an existing chat window; only a new one is started and added to
				// chatFriendList, so a friend appears there once per open form.
				if (friend.chatForm == null)
				{
					friend.chatForm = new ChatForm((MainForm) this.listener, friend);
					friend.StartChatForm();
					((MainForm) this.listener).chatFriendList.Add(friend);
				}
				// bRequest is true when this side asked for the chat (ChatRequest) and false when
				// it answers an incoming INVT.
				friend.chatForm.StartNetwork(ip, port, ress, bRequest);
			}
			catch (Exception exception)
			{
				this.listener.NetworkEvent(ERROR, friend.name + "님과의 대화서버에 접속하지 못하였습니다.\r\n" + exception.Message, null);
			}
		}

		/// <summary>
		/// Pads to two digits: 7 becomes "07", 12 stays "12".
		/// </summary>
		private string GetDate(int i)
		{
			if (i < 10)
			{
				return ("0" + i);
			}
			return ("" + i);
		}

		/// <summary>
		/// 날짜 리턴
		/// </summary>
		/// <returns></returns>
		public string GetDate()
		{
			// Builds year followed by two-digit month, day, hour, minute and second, so a
			// four-digit year gives a 14-character timestamp such as month 3 becoming "03".
			DateTime time = DateTime.Now;
			string str = "";
			str = str + time.Year;

			str = str + this.GetDate(time.Month);

			str = str + this.GetDate(time.Day);

			str = str + this.GetDate(time.Hour);

			str = str + this.GetDate(time.Minute);

			str = str + this.GetDate(time.Second);
			return str;
		}

		/// <summary>
		/// 쪽지보내기
		/// </summary>
		/// <param name="memo"></param>
		/// <returns></returns>
		public bool SendMemo(Memo memo)
		{
			string date = this.GetDate();

			// Carriage returns are removed first, so the title split and both byte counts use the
			// same LF-only text.
			memo.content = memo.content.Replace("\r", "");
			byte[] bytes = Encoding.UTF8.GetBytes(memo.content);

			string title = "";
			// The title is the first line of the memo, or the whole memo if it has only one line.
			int index = memo.content.IndexOf("\n");
			if (index == -1)
				title = memo.content;
			else
				title = memo.content.Substring(0, index);

			string command = "";
			command += "IMSG\r\n";
			command += "contenttype:text\r\n";
			command = command + "date:" + date + "\r\n";
			command += "font-name:굴림\r\n";
			command += "font-style:\r\n";
			command += "font-size:9\r\n";
			command += "font-color:#050505\r\n";
			command = command + "from:" + User.LoginUser.id + "\r\n";
			// One is added for the single space appended after the body below; for example
			// "hi\nyo" is 5 UTF-8 bytes, so the header says length:6 and the title is "hi".
			command = command + "length:" + (bytes.Length + 1) + "\r\n";
			command = command + "ref:" + memo.friend.id + "\r\n";
			command += "session_id:658810\r\n";
			command = command + "title:" + title + "\r\n";
			command = command + "uuid:" + this.CreateUuid() + "\r\n";
			command += "\r\n";
			command = command + memo.content + " ";
			// The CTOC length counts UTF-8 bytes of the whole header-and-body block, not
			// characters, because the Korean font name and message text can take several bytes per
			// character.
			string request = "CTOC " + 11 + " " + memo.friend.id + " N " + Encoding.UTF8.GetByteCount(command) + "\r\n";
			
			this.SendWithoutLine(this.socket, request + command);
			return true;
		}

		/// <summary>
		/// 수신 파일 전송 명령 전송
		/// </summary>
		/// <param name="receiveFile"></param>
		public void SendReceiveFileCommand(ReceiveFile receiveFile)
		{
			// The command text, including its transaction id, comes from
			// ReceiveFile.GetNEWCommand.
			this.SendWithoutLine(this.socket, receiveFile.GetNEWCommand(this.trid++));
		}

		/// <summary>
		/// 수신 파일 전송 명령 전송
		/// </summary>
		/// <param name="file"></param>
		public void SendREQCFR(ReceiveFile file)
		{
			StringBuilder str = new StringBuilder();
			str.Append("REQC FR ");
			str.Append(file.GetFRIPInfo() + " ");
			str.Append(file.GetDPCookie() + " ");
			// The inner REQC FR line carries the FR address, DP cookie and FR cookie; the CTOC
			// wrapper below states its UTF-8 byte length.
			str.Append(file.GetFRCookie() + "\r\n");

			string command = str.ToString();

			str = new StringBuilder();
			str.Append("CTOC ");
			str.Append(this.trid++ + " ");
			str.Append(file.friend.id + " ");
			str.Append("N ");
			str.Append(Encoding.UTF8.GetBytes(command).Length);
			str.Append("\r\n");
			str.Append(command);

			this.SendWithoutLine(this.socket, str.ToString());
		}

		/// <summary>
		/// 받기 요청(REQC NEW)에 대한 응답 전송
		/// </summary>
		/// <param name="file"></param>
		public void SendREQCRES(SendFile file)
		{
			// Advertises the first address the local host name resolves to, with the fixed port
			// 5004, as the endpoint for the friend.
			IPAddress[] addressList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;

			StringBuilder str = new StringBuilder();
			str.Append("REQC RES ");
			str.Append(addressList[0].ToString() + ":5004 ");
			str.Append(file.GetDPCookie() + "\r\n");

			string command = str.ToString();

			str = new StringBuilder();
			str.Append("CTOC ");
			str.Append(this.trid++ + " ");
			str.Append(file.friend.id + " ");
			str.Append("N ");
			str.Append(Encoding.UTF8.GetBytes(command).Length);
			str.Append("\r\n");
			str.Append(command);

			this.SendWithoutLine(this.socket, str.ToString());
		}

		/// <summary>
		/// 파일전송 중지
		/// </summary>
		/// <param name="file"></param>
		public void SendFileTransferCancel(TransferFile file)
		{
			StringBuilder str = new StringBuilder();
			// Uses transaction id 0 and does not advance trid; the cancel is identified by the
			// file's SS cookie.
			str.Append("WHSP 0 ");
			str.Append(file.friend.id + " ");
			str.Append("FILE CANCEL%091%09");
			str.Append(file.GetSSCookie());
			str.Append("\r\n");

			this.SendWithoutLine(this.socket, str.ToString());
		}

		/// <summary>
		/// uuid 생성 명령
		/// </summary>
		/// <returns></returns>
		private string CreateUuid()
		{
			// Produces lowercase hex groups of 8, 4, 4, 4 and 12 characters joined by hyphens, 36
			// characters in all.
			StringBuilder builder = new StringBuilder();
			builder.Append(this.CreateHexString(8) + "-");
			builder.Append(this.CreateHexString(4) + "-");
			builder.Append(this.CreateHexString(4) + "-");
			builder.Append(this.CreateHexString(4) + "-");
			builder.Append(this.CreateHexString(12));

			return builder.ToString();
		}

		// One generator for every segment: new ones made in quick succession share a seed.
		private Random random = new Random();

		/// <summary>
		/// uuid 생성 시 길이에 따른 자리수 결정
		/// </summary>
		/// <param name="length"></param>
		/// <returns></returns>
		private string CreateHexString(int length)
		{
			StringBuilder builder = new StringBuilder(length);
			for (int i = 0; i < length; i++)
			{
				int value = random.Next();
				// Each character comes from a separate random number reduced to 0 to 15; for
				// example 11 is written as "b".
				int digit = value % 0x10;
				if (digit < 0)
				{
					digit *= -1;
				}
				if (digit < 10)
				{
					builder.Append(digit);
				}
				else if (digit == 10)
				{
					builder.Append("a");
				}
				else if (digit == 11)
				{
					builder.Append("b");
				}
				else if (digit == 12)
				{
					builder.Append("c");
				}
				else if (digit == 13)
				{
					builder.Append("d");
				}
				else if (digit == 14)
				{
					builder.Append("e");
				}
				else if (digit == 15)
				{
					builder.Append("f");
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// 네이트온 서버로 받은 명령을 분석한다.
		/// </summary>
		/// <param name="str"></param>
		protected override void ProcessReceiveData(string str)
		{
			try
			{
				string code;
				// The first four characters are the command code; shorter lines are ignored.
				if (str.Length < 4)
				{
					return;
				}

				code = str.Substring(0, 4);

				if (code.StartsWith("PING"))
				{
                    // Keep-alive: every server PING is answered straight away.
                    this.Send(this.socket, "PING 0");
					return;
				}

                if (code.StartsWith(ONST))
                {
                    string[] header = str.Split(' ');
                    // The event argument is the first character of the third field, the status
                    // letter.
                    this.listener.NetworkEvent(ONST, header[2][0], null);
                }
				else if (code.StartsWith(NTFY) || code.StartsWith(INFY))
				{
					string[] strArray = str.Split(' ');
					Friend friendByID = Friend.GetFriendByID(strArray[2]);
					if (friendByID != null)
					{
						char prev = friendByID.status;
						// Status 'F' is stored as 'X', so both mean offline to the rest of the
						// client.
						friendByID.status = (strArray[3][0] == 'F') ? 'X' : strArray[3][0];
                        if (code.StartsWith(NTFY))
						{
							// Only NTFY raises an event; its flag is true when the friend was 'X'
							// and is now anything else, i.e. has just come online. INFY only
							// updates the stored status.
							this.listener.NetworkEvent(NTFY, friendByID, (prev == 'X') && (friendByID.status != 'X'));
						}
					}
				}
				else if (code.StartsWith("RESS"))
				{
					string[] strArray = str.Split(' ');
					// Fields 2 to 4 are ip, port and ress; the array is stored before Set so the
					// waiting thread sees it.
					string[] result = new string[] { strArray[2], strArray[3], strArray[4] };
                    this.chatRequestObject = result;
					this.syncEvents.invokeSyncProtocolEvent.Set();
				}
				else
				{
					if (!code.StartsWith("PACK"))
					{
						if (code.StartsWith("CTOC"))
						{
							// 새로운 대화 요청
							string[] strArray = str.Split(' ');
							// For CTOC the inner command is found in receivedString and its
							// arguments are read from remainData, both filled by the receiving
							// code before this call.
							Friend friend = Friend.GetFriendByID(strArray[2]);
							if (this.receivedString.IndexOf("INVT") != -1)
							{
								strArray = this.remainData.Split(' ');
								// ConnectChat creates a form, so it is marshalled to the UI thread
								// with BeginInvoke; the lambda captures strArray after it was
								// reassigned to the remainData fields.
								EventHandler eventHandler = (sender, e) => {
									this.ConnectChat(friend, strArray[2], strArray[3], strArray[4], false);
								};
								((MainForm) this.listener).BeginInvoke(eventHandler);
								MainForm.main.soundHandle.SoundPlayRecvChat();
							}
							// 대화 수신
							else if (this.receivedString.IndexOf("IMSG") != -1)
							{
								Memo memo = new Memo();
								memo.friend = friend;

								MemoryStream ms = new MemoryStream(this.receivedData);
								StreamReader sr = new StreamReader(ms, Encoding.UTF8);

								try
								{
									string temp = "";
									// Header lines are read until the first empty line; date, from
									// and length are taken from the text after the first colon.
									while ((temp = sr.ReadLine()) != null)
									{
										if (temp.StartsWith("date"))
										{
											memo.date = temp.Substring(temp.IndexOf(":") + 1);
										}
										else if (temp.StartsWith("from"))
										{
											memo.friend = Friend.GetFriendByID(temp.Substring(temp.IndexOf(":") + 1));
										}
										else if (temp.StartsWith("length"))
										{
											memo.length = int.Parse(temp.Substring(temp.IndexOf(":") + 1));
										}
										else if (temp == "")
										{
											break;
										}
									}
									string content = sr.ReadToEnd();
									byte[] byteContent = Encoding.Default.GetBytes(content);
									MainForm.main.soundHandle.SoundPlayRecvMemo();
									// The length header caps how many body bytes are kept: a
									// negative length becomes 0 and a length past the end is cut
									// to the body size, so length 6 on a 4-byte body keeps 4.
									int count = Math.Min(Math.Max(memo.length, 0), byteContent.Length);
									memo.content = Encoding.Default.GetString(byteContent, 0, count);
									// Line breaks are turned back into CRLF for display.
									memo.content = memo.content.Replace("\n", "\r\n");

									this.listener.NetworkEvent("IMSG", memo, null);
								}
								finally
								{
									sr.Close();
									ms.Close();
								}
							}
							// 파일 전송(NEW 수신)
							else if (this.receivedString.IndexOf("REQC NEW") != -1)
							{
								strArray = this.remainData.Split(' ');
								// Answers the friend's REQC NEW: its address and DP cookie are
								// stored on the current outgoing file, and a REQC RES with the
								// local endpoint is sent.
								SendFile.CURRENT_FILE.SetIPInfo(strArray[2]);
								SendFile.CURRENT_FILE.SetDPCookie(strArray[3]);
								this.SendREQCRES(SendFile.CURRENT_FILE);
							}
							// 파일 전송, 받기 시작 명령
							else if (this.receivedString.IndexOf("REQC RES") != -1)
							{
								strArray = this.remainData.Split(' ');
								ReceiveFile file = ReceiveFile.CURRENT_FILE;
								file.SetIPInfo(strArray[2]);
								file.SetDPCookie(strArray[3]);
                                // After the friend's REQC RES, a REFR request is sent for this
                                // friend; the REFR reply is handled in its own branch below.
                                this.Send(this.socket, "REFR " + this.trid++ + " " + file.friend.id);
                            }
                            // 파일 전송 시작 명령, 받기를 위한 준비
							else if (this.receivedString.IndexOf("REQC FR") != -1)
							{
								strArray = this.remainData.Split(' ');
								SendFile.CURRENT_FILE.SetFRIPInfo(strArray[2]);
								// Field 3 is skipped; field 4 is the FR cookie, after which
								// sending over the FR path begins.
								SendFile.CURRENT_FILE.SetFRCookie(strArray[4]);
								SendFile.CURRENT_FILE.StartSendFR();
                            }

							// After any CTOC, the leftover payload is cleared and any lines still
							// queued are discarded.
							this.remainData = "";
							this.queue.Clear();
						}
						else if (code.StartsWith("INVT"))
						{
                            this.Send(this.socket, "PING 0");
						}
						else if (code.StartsWith("NNIK"))
						{
							// Split with no arguments splits on any whitespace; field 2 and field
							// 3 go to the listener.
							string[] strArray = str.Split();
							this.listener.NetworkEvent("NNIK", strArray[2], strArray[3]);
						}
                        else if (code.StartsWith("KILL"))
						{
                            // Kill runs on the UI thread through BeginInvoke because this code is
                            // not on that thread.
                            EventHandler eventHandler = (sender, e) =>
                            {
                                MainForm.main.Kill();
                            };
                            ((MainForm) this.listener).BeginInvoke(eventHandler);
						}
						else if (code.StartsWith("PNAK"))
						{
						
						}
						else if (code.StartsWith("REFR"))
						{
							string[] strArray = str.Split(' ');
							// The address is put together from field 2 and field 3 as "ip:port",
							// and field 4 is the FR cookie for the incoming transfer.
							ReceiveFile.CURRENT_FILE.SetFRIPInfo(strArray[2] + ":" + strArray[3]);
							ReceiveFile.CURRENT_FILE.SetFRCookie(strArray[4]);
							ReceiveFile.CURRENT_FILE.StartReceiveFR();
						}
					}
				}
			}
			catch (Exception exception)
			{
				// Parse errors are reported to the listener rather than thrown, so one bad line
				// does not stop the processing of later lines.
				this.listener.NetworkEvent(ERROR, "PARSE\n" + exception.Message, true);
			}
		}

		/// <summary>
		/// 닉네임 바꾸기
		/// </summary>
		public void ChangeUserNick()
		{
			// The nickname is first converted by GetProtocolString before being sent.
			string newNick = MainForm.main.GetProtocolString(User.LoginUser.nick);
			this.Send(this.socket, "CNIK " + this.trid++ + " " + newNick);
		}

		/// <summary>
		/// 로그인 한 상태 알림
		/// </summary>
		/// <param name="c"></param>
		public void SendONST(char c)
		{
			// Sends the status letter c with a trailing 0, the same format ProcessONST uses at
			// login.
			this.Send(this.socket, "ONST " + this.trid++ + " " + c + " 0");
		}

		/// <summary>
		/// 처음 인터넷 서버와 연결시 서버가 보내오는 명령
		/// </summary>
		/// <param name="client"></param>
		/// <returns></returns>
		private bool ProcessPVER(Socket client)
		{
			string result;
			try
			{
                // The client version VER and "3.0" are sent; a reply that does not start with PVER
                // returns false, while an I/O failure is rethrown as Exception(PVER).
                this.Send(client, "PVER " + this.trid++ + " " + VER + " 3.0");
				result = this.ReceiveTotal(client);
				if (result.StartsWith(PVER))
				{
					this.listener.NetworkEvent(PVER, null, null);
					return true;
				}
			}
			catch
			{
				throw new Exception(PVER);
			}

			return false;
		}

		/// <summary>
		/// 네트워크 연결후 서버가 보내오는 명령
		/// 로그인서버로 요청
		/// </summary>
		/// <param name="client"></param>
		/// <returns></returns>
		private bool ProcessAUTH(Socket client)
		{
			string result;
			try
			{
                // Requests DES authentication; the handling of replies and failures is the same as
                // in ProcessPVER.
                this.Send(client, "AUTH " + this.trid++ + " DES");
				result = this.ReceiveTotal(client);
				if (result.StartsWith(AUTH))
				{
					this.listener.NetworkEvent(AUTH, null, null);
					return true;
				}
			}
			catch
			{
				throw new Exception(AUTH);
			}

			return false;
		}

		/// <summary>
		/// 직접 메신저로 연결하는 명령
		/// </summary>
		/// <param name="client"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		private Socket ProcessREQS(Socket client, string id)
		{
			string c;
			Socket returnSocket;
			try
			{
                this.Send(client, "REQS " + this.trid++ + " DES " + id);
                c = this.ReceiveTotal(client);
                if (!c.StartsWith(REQS))
				{
					return null;
				}
				string[] strArray = c.Split(' ');
				string address = strArray[3];
				int port = int.Parse(strArray[4]);

				IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(address), port);
				Socket reqsTargetIPSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				reqsTargetIPSocket.Connect(remoteEP);

				if (!reqsTargetIPSocket.Connected)
				{
					return null;
				}

				this.listener.NetworkEvent(REQS, null, null);
				returnSocket = reqsTargetIPSocket;
			}
			catch (Exception ex)
			{
				throw new Exception("REQS\n" + ex.Message);
			}
			return returnSocket;
		}

		/// <summary>
		/// 로그인 시도
		/// </summary>
		/// <param name="id"></param>
		/// <param name="pw"></param>
		/// <param name="isOffline"></param>
		private void ProcessLSIN(string id, string pw, bool isOffline)
		{
			try
			{
				// An id without '@' makes strArray[1] throw, which ends up as the generic login
				// failure below.
				string[] strArray = id.Split('@');
				string str = "";
				if (strArray[1] == "nate.com")
				{
					// For the one domain checked, only the local part is appended to the password;
					// for other ids the full id is used. The result is MD5-hashed and sent as
					// lowercase hex.
					str = pw + strArray[0];
				}
				else
				{
					str = pw + id;
				}

				str = this.MD5HashCrypt(str).ToLower();
				this.Send(this.socket, "LSIN " + this.trid++ + " " + id + " " + str + " MD5 " + VER + " UTF8");
				str = this.ReceiveTotal(this.socket);

				strArray = str.Split(' ');
				// The whole reply, split on spaces, is passed to User, together with the
				// shadow-login flag as isOffline.
				User user = new User(strArray, isOffline);
				this.listener.NetworkEvent(LSIN, user, null);
			}
			catch
			{
				throw new Exception("로그인 실패");
			}
		}

		/// <summary>
		/// 서버 정보를 가져옴
		/// </summary>
		private void ProcessCONF()
		{
			try
			{
                this.Send(this.socket, "CONF " + this.trid++ + " 276 0");
				string result = this.ReceiveLine(this.socket);
				// The last token of the header line is the byte length of the body; for "CONF 4
				// 1234" the next 1234 bytes are read and then discarded.
				int length = int.Parse(result.Substring(result.LastIndexOf(' ')).Trim());
				result = this.ReceiveDataCount(this.socket, length);
				this.listener.NetworkEvent(CONF, null, null);
			}
			catch
			{
				throw new Exception(CONF);
			}
		}

		/// <summary>
		/// Received the full friends list
		/// </summary>
		private void ProcessLIST()
		{
			try
			{
				// The friend list is rebuilt from scratch; each reply line is passed to new
				// Friend, and a line with exactly four fields ends the loop early.
				Friend.FriendList.Clear();
                this.Send(this.socket, "LIST " + this.trid++);

				string str;
				string[] strArray;
				do
				{
					str = this.ReceiveLine(this.socket);
					strArray = str.Split(' ');
					if (strArray.Length == 4)
                        break;
                    
					new Friend(strArray);
				}
				while (int.Parse(strArray[2]) != (int.Parse(strArray[3]) - 1));
				// Lines already buffered are drained: INFY updates status directly (without the
				// F-to-X mapping), and the first other line is queued for Login to replay, which
				// ends the drain.
				while (this.socket.Available != 0)
				{
					str = this.ReceiveLine(this.socket);
					if (str.StartsWith(INFY))
					{
						string[] strArray2 = str.Split(' ');
						Friend friendByID = Friend.GetFriendByID(strArray2[2]);
						if (friendByID != null)
						{
							friendByID.status = strArray2[3][0];
						}
						continue;
					}
					lock (this.queue)
					{
						this.queue.Enqueue(str);
					}
					break;
				}
				this.listener.NetworkEvent(LIST, Friend.FriendList, null);
			}
			catch
			{
				throw new Exception(LIST);
			}
		}

		/// <summary>
		/// Received the full groups list
		/// </summary>
		private void ProcessGLST()
		{
			try
			{
				Group.GroupList.Clear();
                this.Send(this.socket, "GLST " + this.trid++);
				// Lines before the first one starting with GLST are queued for later; that GLST
				// line ends this loop and is not parsed as an entry.
				while (true)
				{
					string str = this.ReceiveLine(this.socket);
					if (str.StartsWith(GLST))
					{
						break;
					}
					lock (this.queue)
					{
						this.queue.Enqueue(str);
					}
				}
				
				string str2;
				string[] strArray;
				do
				{
					str2 = this.ReceiveLine(this.socket);
					strArray = str2.Split(' ');
					// Field 4 equal to "Y" marks a group definition; other lines pass fields 6 and
					// 5 to Group.AddFriend. The loop ends with the same last-index test as
					// ProcessLIST.
					if (strArray[4] == "Y")
					{
						new Group(strArray);
					}
					else
					{
						Group.AddFriend(strArray[6].Trim(), strArray[5]);
					}
				}
				while (int.Parse(strArray[2]) != (int.Parse(strArray[3]) - 1));
				this.listener.NetworkEvent(GLST, null, null);
			}
			catch
			{
				throw new Exception(GLST);
			}
		}

		private void ProcessINFY()
		{
            this.Send(this.socket, "INFY " + this.trid++);
		}

		/// <summary>
		/// 로그인 후 접속 상태 전송
		/// </summary>
		/// <param name="bShadowLogin"></param>
		private void ProcessONST(bool bShadowLogin)
		{
			try
			{
				// Shadow login sends status 'X', the letter this client also uses for offline
				// friends; otherwise 'O' is sent. The one-line reply is read and ignored.
				char status = bShadowLogin ? 'X' : 'O';
                this.Send(this.socket, "ONST " + this.trid++ + " " + status + " 0");
				this.ReceiveLine(this.socket);
				this.listener.NetworkEvent(ONST, null, null);
			}
			catch
			{
				throw new Exception(ONST);
			}
		}
	}
}

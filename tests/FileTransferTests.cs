/*
 * End-to-end tests of file transfer for a logged-in client. In each test, a scripted friend
 * account invites the client into a chat. The test then plays the friend's part over the chat,
 * main server and relay connections, and checks the SendFile or ReceiveFile status, the bytes that
 * arrive and the chat lines. OfferThroughTheRelay brings an outgoing file, and TakeThroughTheRelay
 * an incoming one, up to the relay exchange.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ZaldeNex.Tests
{
	public class FileTransferTests : IClassFixture<StandIn>
	{
		/// <summary>
		/// Account ids: the client logs in as the first, and the scripted friend uses the second.
		/// </summary>
		private const string Minsu = "minsu@example.com", Jiyoung = "jiyoung@example.com";

		/// <summary>
		/// Seeding Random with the size gives the same bytes for the same size on every run.
		/// </summary>
		private static byte[] Data(int size)
		{
			byte[] data = new byte[size];
			new Random(size).NextBytes(data);
			return data;
		}

		/// <summary>
		/// Offers the file from the client's chat window and answers as the friend up to the relay,
		/// where the client's ATHC has come; returns the friend's side of the relay.
		/// </summary>
		private static Wire OfferThroughTheRelay(RawUser jiyoung, ChatForm form, Wire chat, string path, out SendFile sent, out string request)
		{
			form.network.SendFILE(path);
			// Read right after SendFILE, so it is the SendFile that this offer made.
			sent = SendFile.CURRENT_FILE;
			// The returned WHSP ends in name|size|cookie, and tests take the cookie as field 2 of
			// a split on '|'.
			request = chat.Expect("WHSP");
			jiyoung.SendCtoc(Minsu, "REQC NEW 127.0.0.1:5004 1002:1");
			// The client must answer REQC NEW with REQC RES, found on the second line of the CTOC.
			Assert.StartsWith("REQC RES ", jiyoung.Main.Expect("CTOC").Split('\n')[1]);
			jiyoung.Send("REFR # " + Minsu);
			string[] relay = jiyoung.Main.Expect("REFR").Split(' ');
			// In the REFR reply, field 3 is the relay port, and field 4 is a value the friend then
			// passes in FRIN and REQC FR.
			Wire wire = new Wire(int.Parse(relay[3]));
			wire.Send("FRIN 0 " + Minsu + " " + relay[4] + "\r\n");
			wire.Expect("FRIN");
			jiyoung.SendCtoc(Minsu, "REQC FR 127.0.0.1:" + relay[3] + " 1002:1 " + relay[4] + "\r\n");
			// The client's ATHC on the relay must carry both ids, the value from REQC and field 4
			// of REFR.
			Assert.Equal("ATHC 0 " + Minsu + " " + Jiyoung + " 1002:1 " + relay[4] + " 6004 0", wire.Expect("ATHC"));
			return wire;
		}

		/// <summary>
		/// Has the friend offer a file in the chat, takes it in the transfer window, and answers as
		/// the friend up to the relay, where the client's ACCEPT has come; returns the friend's side.
		/// </summary>
		private static Wire TakeThroughTheRelay(RawUser jiyoung, MainForm main, Wire chat, string name, int size, string cookie)
		{
			TreeNode files = main.fileTransferForm.receiveNode;
			int count = files.Nodes.Count;
			// Fields of the offer are joined with %09, the escaped tab, and the file part is
			// name|size|cookie.
			chat.Send("WHSP 5 " + Minsu + " FILE REQUEST%091%09" + name + "|" + size + "|" + cookie + "\r\n");
			Ui.WaitFor(() => files.Nodes.Count == count + 1, "the request");
			main.fileTransferForm.Show();
			Ui.Field<TreeView>(main.fileTransferForm, "fileTreeView").SelectedNode = files.Nodes[count];
			Ui.Click(main.fileTransferForm, "receiveStartMenu");
			string[] reqc = jiyoung.Main.Expect("CTOC").Split('\n')[1].Split(' ');
			Assert.Equal("NEW", reqc[1]);
			jiyoung.SendCtoc(Minsu, "REQC RES 127.0.0.1:5004 " + reqc[3] + "\r\n");
			string[] fr = jiyoung.Main.Expect("CTOC").Split('\n')[1].Trim().Split(' ');
			Assert.Equal("FR", fr[1]);
			// fr[2] is host:port, and the part after the colon is the relay port the friend
			// connects to.
			Wire wire = new Wire(int.Parse(fr[2].Split(':')[1]));
			wire.Send("ATHC 0 " + Jiyoung + " " + Minsu + " " + fr[3] + " " + fr[4] + " 6004 0\r\n");
			Assert.Equal("FILE 0 ACCEPT " + cookie + " 0", wire.Expect("FILE"));
			return wire;
		}

		[Fact]
		public void SentFileArrivesWholeThroughTheRelay()
		{
			Ui.Run(() =>
			{
				using (RawUser jiyoung = new RawUser(Jiyoung, "jiyoung123"))
				{
					Client.Login("minsu", "minsu123");
					ChatForm form;
					Wire chat = jiyoung.InviteClient(Minsu, out form);
					byte[] data = Data(10000);
					string path = Path.Combine(Path.GetTempPath(), "send file.bin");
					File.WriteAllBytes(path, data);
					SendFile sent;
					string request;

					// Held open for reading alone, the file can only be read, as a read-only one.
					using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
					using (Wire wire = OfferThroughTheRelay(jiyoung, form, chat, path, out sent, out request))
					{
						// The space in the file name goes out as %20.
						Assert.Contains(" " + Minsu + " FILE REQUEST%091%09send%20file.bin|10000|", request);
						wire.Send("ATHC 0 100 0\r\n");
						Ui.Pump(300);
						// ACCEPT is written in two pieces with pauses between, so the client has
						// to join a line that arrives split before it answers INFO.
						wire.Send("FILE 0 ACC");
						Ui.Pump(300);
						wire.Send("EPT " + request.Split('|')[2] + " 0\r\n");
						Assert.Equal("FILE 0 INFO send%20file.bin 10000 CHAT 0", wire.Expect("FILE"));
						wire.Send("FILE 1 START 0 0\r\n");
						MemoryStream received = new MemoryStream();
						// Each chunk is a header line with DATA as field 2 and its byte count as
						// field 3, followed by that many raw bytes. Reading stops at 10000.
						while (received.Length < data.Length)
						{
							string[] head = wire.ReadLine().Split(' ');
							Assert.Equal("DATA", head[2]);
							received.Write(wire.ReadBytes(int.Parse(head[3])), 0, int.Parse(head[3]));
						}
						Assert.Equal(data, received.ToArray());
						wire.Send("FILE 2 END N 0\r\n");
						Ui.WaitFor(() => sent.GetStatus() == FileStatus.SEND_SUCCESS, "SEND_SUCCESS");
					}
				}
			});
		}

		[Fact]
		public void SendEndsWhenTheFriendClosesOrTheFileIsGone()
		{
			Ui.Run(() =>
			{
				using (RawUser jiyoung = new RawUser(Jiyoung, "jiyoung123"))
				{
					Client.Login("minsu", "minsu123");
					ChatForm form;
					Wire chat = jiyoung.InviteClient(Minsu, out form);
					string path = Path.Combine(Path.GetTempPath(), "gone.bin");
					File.WriteAllBytes(path, Data(100));
					SendFile sent;
					string request;

					// Closing the relay right after ATHC must end the sending side's receive
					// thread within five seconds.
					using (OfferThroughTheRelay(jiyoung, form, chat, path, out sent, out request))
					{
					}
					Assert.True(Ui.Field<Thread>(sent.network, "receiveThread").Join(5000));

					using (Wire wire = OfferThroughTheRelay(jiyoung, form, chat, path, out sent, out request))
					{
						wire.Send("ATHC 0 100 0\r\nFILE 0 ACCEPT " + request.Split('|')[2] + " 0\r\n");
						wire.Expect("FILE 0 INFO");
						// Removed after INFO but before START, so reading the file at START fails,
						// which sets SEND_FAIL and adds a failure line.
						File.Delete(path);
						wire.Send("FILE 1 START 0 0\r\n");
						Ui.WaitFor(() => sent.GetStatus() == FileStatus.SEND_FAIL, "SEND_FAIL");
						Ui.WaitFor(() => Ui.Field<TextBox>(form, "chatTextBox").Text.Contains("gone.bin : 파일 전송 실패"), "the failure line");
					}
				}
			});
		}

		[Fact]
		public void FileTakenInTheTransferWindowLandsInDown()
		{
			Ui.Run(() =>
			{
				using (RawUser jiyoung = new RawUser(Jiyoung, "jiyoung123"))
				{
					MainForm main = Client.Login("minsu", "minsu123");
					ChatForm form;
					Wire chat = jiyoung.InviteClient(Minsu, out form);
					byte[] data = Data(5000);
					// Any photo.bin from an earlier run is removed first so it cannot pass the
					// check. File.Delete does nothing when the file is missing.
					string down = Path.Combine(Client.ExeDir, "down");
					File.Delete(Path.Combine(down, "photo.bin"));

					using (Wire wire = TakeThroughTheRelay(jiyoung, main, chat, "photo.bin", 5000, "111:1002:222"))
					{
						Ui.WaitFor(() => Ui.Field<TextBox>(form, "chatTextBox").Text.Contains("파일전송창"), "the request line");
						wire.Send("FILE 0 INFO photo");
						Ui.Pump(300);
						wire.Send(".bin 5000 CHAT 0\r\n");
						wire.Expect("FILE 1 START");
						// The 5000 bytes go as chunks of 4096 and 904, after which the client
						// answers END.
						wire.Send("FILE 0 DATA 4096\r\n");
						wire.Send(data.Take(4096).ToArray());
						wire.Send("FILE 1 DATA 904\r\n");
						wire.Send(data.Skip(4096).ToArray());
						Assert.Equal("FILE 2 END N 0", wire.Expect("FILE"));
					}
					Ui.WaitFor(() => ReceiveFile.CURRENT_FILE.GetStatus() == FileStatus.RECEIVE_SUCCESS, "RECEIVE_SUCCESS");
					Assert.Equal(data, File.ReadAllBytes(Path.Combine(down, "photo.bin")));

					// A zero-length file must still end in success, a full progress bar and an
					// empty file in down.
					using (Wire wire = TakeThroughTheRelay(jiyoung, main, chat, "empty.bin", 0, "111:1002:333"))
					{
						// With nothing to wait for, END may come before START.
						wire.Send("FILE 0 INFO empty.bin 0 CHAT 0\r\n");
						wire.Expect("FILE 2 END");
					}
					Ui.WaitFor(() => ReceiveFile.CURRENT_FILE.GetStatus() == FileStatus.RECEIVE_SUCCESS, "RECEIVE_SUCCESS of the empty file");
					Ui.WaitFor(() => Ui.Field<ProgressBar>(main.fileTransferForm, "progressBar").Value == 100, "the progress of the empty file");
					Assert.Empty(File.ReadAllBytes(Path.Combine(down, "empty.bin")));
				}
			});
		}

		[Fact]
		public void ReceiveFailsWhenTheFriendClosesBeforeTheInfoOrInTheFile()
		{
			Ui.Run(() =>
			{
				using (RawUser jiyoung = new RawUser(Jiyoung, "jiyoung123"))
				{
					MainForm main = Client.Login("minsu", "minsu123");
					ChatForm form;
					Wire chat = jiyoung.InviteClient(Minsu, out form);

					// Closing right after ACCEPT, before any INFO, must fail the receive.
					using (TakeThroughTheRelay(jiyoung, main, chat, "early.bin", 100, "111:1002:444"))
					{
					}
					Ui.WaitFor(() => ReceiveFile.CURRENT_FILE.GetStatus() == FileStatus.RECEIVE_FAIL, "RECEIVE_FAIL before the info");

					using (Wire wire = TakeThroughTheRelay(jiyoung, main, chat, "cut.bin", 1000, "111:1002:555"))
					{
						wire.Send("FILE 0 INFO cut.bin 1000 CHAT 0\r\n");
						wire.Expect("FILE 1 START");
						// 1000 bytes are announced, but only 100 are sent before the relay closes.
						wire.Send("FILE 0 DATA 1000\r\n");
						wire.Send(Data(100));
					}
					Ui.WaitFor(() => ReceiveFile.CURRENT_FILE.GetStatus() == FileStatus.RECEIVE_FAIL, "RECEIVE_FAIL in the file");
				}
			});
		}

		[Fact]
		public void RefusalThroughTheChatAndCancelThroughTheServerEndTheSender()
		{
			Ui.Run(() =>
			{
				using (RawUser jiyoung = new RawUser(Jiyoung, "jiyoung123"))
				{
					Client.Login("minsu", "minsu123");
					ChatForm form;
					Wire chat = jiyoung.InviteClient(Minsu, out form);
					string path = Path.Combine(Path.GetTempPath(), "refused.bin");
					File.WriteAllBytes(path, Data(100));
					form.network.SendFILE(path);
					SendFile sent = SendFile.CURRENT_FILE;

					string request = chat.Expect("WHSP");
					// A NACK in the chat carrying the offer's cookie marks the send as refused and
					// adds a refusal line.
					chat.Send("WHSP 0 " + Minsu + " FILE NACK%091%09refused.bin|100|" + request.Split('|')[2] + "\r\n");
					Ui.WaitFor(() => sent.GetStatus() == FileStatus.SEND_FRIEND_REJECT, "SEND_FRIEND_REJECT");
					Ui.WaitFor(() => Ui.Field<TextBox>(form, "chatTextBox").Text.Contains("받기를 거절"), "the refusal line");

					form.network.SendFILE(path);
					SendFile cancelled = SendFile.CURRENT_FILE;
					string cookie = chat.Expect("WHSP").Split('|')[2];
					jiyoung.Send("WHSP 0 " + Minsu + " FILE CANCEL%091%09" + cookie);
					Ui.WaitFor(() => cancelled.GetStatus() == FileStatus.SEND_FRIEND_CANCEL, "SEND_FRIEND_CANCEL");
					// Cancelling the second offer leaves the first offer's refusal status as it
					// was.
					Assert.Equal(FileStatus.SEND_FRIEND_REJECT, sent.GetStatus());
				}
			});
		}
	}
}

using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ZaldeNex.Tests
{
	public class FileTransferTests : IClassFixture<StandIn>
	{
		private const string Minsu = "minsu@example.com", Jiyoung = "jiyoung@example.com";

		private static byte[] Data(int size)
		{
			byte[] data = new byte[size];
			new Random(size).NextBytes(data);
			return data;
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
					form.network.SendFILE(path);
					SendFile sent = SendFile.CURRENT_FILE;

					string request = chat.Expect("WHSP");
					Assert.Contains(" " + Minsu + " FILE REQUEST%091%09send%20file.bin|10000|", request);
					string cookie = request.Split('|')[2];
					jiyoung.SendCtoc(Minsu, "REQC NEW 127.0.0.1:5004 1002:1");
					Assert.StartsWith("REQC RES ", jiyoung.Main.Expect("CTOC").Split('\n')[1]);
					jiyoung.Send("REFR # " + Minsu);
					string[] relay = jiyoung.Main.Expect("REFR").Split(' ');
					using (Wire wire = new Wire(int.Parse(relay[3])))
					{
						wire.Send("FRIN 0 " + Minsu + " " + relay[4] + "\r\n");
						wire.Expect("FRIN");
						jiyoung.SendCtoc(Minsu, "REQC FR 127.0.0.1:" + relay[3] + " 1002:1 " + relay[4] + "\r\n");
						Assert.Equal("ATHC 0 " + Minsu + " " + Jiyoung + " 1002:1 " + relay[4] + " 6004 0", wire.Expect("ATHC"));
						wire.Send("ATHC 0 100 0\r\nFILE 0 ACCEPT " + cookie + " 0\r\n");
						Assert.Equal("FILE 0 INFO FILENAME 10000 CHAT 0", wire.Expect("FILE"));
						wire.Send("FILE 1 START 0 0\r\n");
						MemoryStream received = new MemoryStream();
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
					string target = Path.Combine(Client.ExeDir, "down", "photo.bin");
					File.Delete(target);
					chat.Send("WHSP 5 " + Minsu + " FILE REQUEST%091%09photo.bin|5000|111:1002:222\r\n");
					Ui.WaitFor(() => ReceiveFile.CURRENT_FILE != null && ReceiveFile.CURRENT_FILE.GetFilename() == "photo.bin"
						&& main.fileTransferForm.receiveNode.Nodes.Count == 1, "the request");
					Ui.WaitFor(() => Ui.Field<TextBox>(form, "chatTextBox").Text.Contains("파일전송창"), "the request line");

					main.fileTransferForm.Show();
					Ui.Field<TreeView>(main.fileTransferForm, "fileTreeView").SelectedNode = main.fileTransferForm.receiveNode.Nodes[0];
					Ui.Click(main.fileTransferForm, "receiveStartMenu");
					string[] reqc = jiyoung.Main.Expect("CTOC").Split('\n')[1].Split(' ');
					Assert.Equal("NEW", reqc[1]);
					jiyoung.SendCtoc(Minsu, "REQC RES 127.0.0.1:5004 " + reqc[3] + "\r\n");
					string[] fr = jiyoung.Main.Expect("CTOC").Split('\n')[1].Trim().Split(' ');
					Assert.Equal("FR", fr[1]);
					using (Wire wire = new Wire(int.Parse(fr[2].Split(':')[1])))
					{
						wire.Send("ATHC 0 " + Jiyoung + " " + Minsu + " " + fr[3] + " " + fr[4] + " 6004 0\r\n");
						Assert.Equal("FILE 0 ACCEPT 111:1002:222 0", wire.Expect("FILE"));
						wire.Send("FILE 0 INFO FILENAME 5000 CHAT 0\r\n");
						wire.Expect("FILE 1 START");
						wire.Send("FILE 0 DATA 4096\r\n");
						wire.Send(data.Take(4096).ToArray());
						wire.Send("FILE 1 DATA 904\r\n");
						wire.Send(data.Skip(4096).ToArray());
						Assert.Equal("FILE 2 END N 0", wire.Expect("FILE"));
					}
					Ui.WaitFor(() => ReceiveFile.CURRENT_FILE.GetStatus() == FileStatus.RECEIVE_SUCCESS, "RECEIVE_SUCCESS");
					Assert.Equal(data, File.ReadAllBytes(target));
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
					chat.Send("WHSP 0 " + Minsu + " FILE NACK%091%09refused.bin|100|" + request.Split('|')[2] + "\r\n");
					Ui.WaitFor(() => sent.GetStatus() == FileStatus.SEND_FRIEND_REJECT, "SEND_FRIEND_REJECT");
					Ui.WaitFor(() => Ui.Field<TextBox>(form, "chatTextBox").Text.Contains("받기를 거절"), "the refusal line");

					form.network.SendFILE(path);
					SendFile cancelled = SendFile.CURRENT_FILE;
					string cookie = chat.Expect("WHSP").Split('|')[2];
					jiyoung.Send("WHSP 0 " + Minsu + " FILE CANCEL%091%09" + cookie);
					Ui.WaitFor(() => cancelled.GetStatus() == FileStatus.SEND_FRIEND_CANCEL, "SEND_FRIEND_CANCEL");
					Assert.Equal(FileStatus.SEND_FRIEND_REJECT, sent.GetStatus());
				}
			});
		}
	}
}

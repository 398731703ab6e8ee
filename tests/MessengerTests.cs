using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZaldeNex.Entity;

namespace ZaldeNex.Tests
{
	public class MessengerTests : IClassFixture<StandIn>
	{
		private const string Minsu = "minsu@example.com", Jiyoung = "jiyoung@example.com";

		[Fact]
		public void StartsOnTheLoginView()
		{
			Ui.Run(() =>
			{
				// An image that may only be read, here held open for reading alone, still loads.
				MainForm main;
				using (new FileStream(Path.Combine(Client.ExeDir, "image", "bi.png"), FileMode.Open, FileAccess.Read, FileShare.Read))
					main = Client.Start();
				// The status images are loaded when the form is built, before any login.
				Assert.NotNull(main.imageUtil.StatusImage[0]);
				Assert.Contains(main.loginPanel, main.Controls.Cast<Control>());
				// Before login the main menu holds only the two items checked here.
				Assert.Equal(new[] { "로그인", "종료" }, main.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
			});
		}

		[Fact]
		public void LoginBuildsTheFriendTreeWithGroupsCountsAndStatuses()
		{
			Ui.Run(() =>
			{
				using (new RawUser(Jiyoung, "jiyoung123", 'A'))
				{
					MainForm main = Client.Login("minsu", "minsu123");
					TreeView tree = Ui.Field<TreeView>(main, "friendListView");
					// Group headers count online friends only, so the second user, online as 'A',
					// makes the first header read 1.
					Assert.Equal(new[] { "친구 (1)", "회사 동료 (0)" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
					Assert.Equal(new[] { "이지영 이지영" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
					Assert.Equal('A', Friend.GetFriendByID(Jiyoung).status);
					Assert.Equal('X', Friend.GetFriendByID("hojun@example.com").status);
					Assert.Equal("민수 입니다", Ui.Field<Label>(main, "nickLabel").Text);
				}
			});
		}

		[Fact]
		public void WrongPasswordLogsNobodyIn()
		{
			Ui.Run(() =>
			{
				MainForm main = Client.Login("minsu", "wrong");
				Assert.Null(User.LoginUser);
				Assert.Contains(main.loginPanel, main.Controls.Cast<Control>());
				// The failure message box is closed by the Ui timer, which keeps its text in
				// Ui.Messages.
				Assert.Contains(Ui.Messages, m => m.Contains("로그인 실패"));
			});
		}

		[Fact]
		public void StatusChangeReachesFriendsAndComesBackAsTheTitleStatus()
		{
			Ui.Run(() =>
			{
				using (RawUser jiyoung = new RawUser(Jiyoung, "jiyoung123"))
				{
					MainForm main = Client.Login("minsu", "minsu123");
					Ui.Click(main, "statusAmenu");
					// The server passes the change to the second user as an NTFY with transaction
					// id 0; the menu check is awaited rather than asserted at once.
					jiyoung.Main.Expect("NTFY 0 " + Minsu + " A");
					Ui.WaitFor(() => Ui.Field<MenuItem>(main, "statusAmenu").Checked, "the status menu");
					Assert.Equal('A', User.LoginUser.status);
					Assert.False(Ui.Field<MenuItem>(main, "statusOmenu").Checked);
				}
			});
		}

		[Fact]
		public void FriendStatusNickAndLeavingArrive()
		{
			Ui.Run(() =>
			{
				// Not in a using block, because the test disposes it midway to take the friend
				// offline.
				RawUser jiyoung = new RawUser(Jiyoung, "jiyoung123");
				MainForm main = Client.Login("minsu", "minsu123");
				Friend friend = Friend.GetFriendByID(Jiyoung);
				TreeNode group = friend.owner.node;

				jiyoung.Send("ONST # B 0");
				// Status B must both reach the friend entity and switch its tree icon to index 1.
				Ui.WaitFor(() => friend.status == 'B' && friend.node.ImageIndex == 1, "NTFY");

				jiyoung.Send("CNIK # 새%20별명");
				Ui.WaitFor(() => friend.node.Text == "이지영 새 별명", "NNIK");

				// Closing the raw connection logs the second user out; the client marks the friend
				// X, removes its node and lowers the group count to 0.
				jiyoung.Dispose();
				Ui.WaitFor(() => friend.status == 'X', "the friend going offline");
				Ui.WaitFor(() => group.Text == "친구 (0)" && group.Nodes.Count == 0, "the group count");
			});
		}

		[Fact]
		public void StatusGroupingKeepsABusyFriendOnlineAndCountsTheRoots()
		{
			Ui.Run(() =>
			{
				RawUser jiyoung = new RawUser(Jiyoung, "jiyoung123");
				MainForm main = Client.Login("minsu", "minsu123");
				main.optionForm.Show();
				// Grouping index 2 sorts friends into the three status roots checked below.
				Ui.Field<ComboBox>(main.optionForm, "groupingComboBox").SelectedIndex = 2;
				Ui.Click(main.optionForm, "saveMenu");
				TreeView tree = Ui.Field<TreeView>(main, "friendListView");
				Friend friend = Friend.GetFriendByID(Jiyoung);

				jiyoung.Send("ONST # B 0");
				Ui.WaitFor(() => friend.status == 'B' && friend.node.ImageIndex == 1, "NTFY");
				// A busy friend counts as online and stays under the first root.
				Assert.Same(tree.Nodes[0], friend.node.Parent);
				Assert.Equal("온라인 (1)", tree.Nodes[0].Text);

				jiyoung.Dispose();
				Ui.WaitFor(() => friend.node.Parent == tree.Nodes[1], "the friend going offline");
				// Going offline moves the friend under the second root, giving counts of 0, 1 and
				// 1.
				Assert.Equal(new[] { "온라인 (0)", "휴대폰 (1)", "오프라인 (1)" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
			});
		}

		[Fact]
		public void MemoSentReachesTheOtherUserWhole()
		{
			Ui.Run(() =>
			{
				using (RawUser jiyoung = new RawUser(Jiyoung, "jiyoung123"))
				{
					MainForm main = Client.Login("minsu", "minsu123");
					// The selected tree node tells the memo menu whom to write to.
					Ui.Field<TreeView>(main, "friendListView").SelectedNode = Friend.GetFriendByID(Jiyoung).node;
					Ui.Click(main, "memoMenu");
					MemoSendForm form = Application.OpenForms.OfType<MemoSendForm>().Single();
					Ui.Field<TextBox>(form, "sendTextBox").Text = "첫 줄\r\n둘째 줄";
					Ui.Click(form, "sendMenu");

					string memo = jiyoung.Main.Expect("CTOC");
					Assert.StartsWith("CTOC 11 " + Minsu + " N ", memo);
					Assert.Contains("\nIMSG\r\n", memo);
					Assert.Contains("from:" + Minsu + "\r\n", memo);
					// The memo's '\r\n' is sent as '\n', and the client adds a trailing space
					// after the body.
					Assert.EndsWith("\r\n\r\n첫 줄\n둘째 줄 ", memo);
				}
			});
		}

		[Fact]
		public void InvitationOpensAChatWhereMessagesAndLeavingShow()
		{
			Ui.Run(() =>
			{
				using (RawUser jiyoung = new RawUser(Jiyoung, "jiyoung123"))
				{
					Client.Login("minsu", "minsu123");
					ChatForm form;
					// InviteClient opens a room, sends INVT through CTOC and returns once the
					// client has joined.
					Wire chat = jiyoung.InviteClient(Minsu, out form);
					TextBox text = Ui.Field<TextBox>(form, "chatTextBox");

					// The chat line is percent-encoded: %20 is a space, %0A a newline and %25 a
					// percent sign, and all are decoded before display.
					chat.Send("MESG 2 MSG 잘%20지내요?%0A100%25\r\n");
					Ui.WaitFor(() => text.Text.Contains("이지영 이지영 : 잘 지내요?\n100%"), "the message");

					chat.Dispose();
					Ui.WaitFor(() => form.chattingList.Count == 0, "QUIT");
					Ui.WaitFor(() => text.Text.Contains("님이 나갔습니다."), "the leaving line");
				}
			});
		}

		[Fact]
		public void ChatSendsEncodedAndInvitesTheFriendBackAfterLeaving()
		{
			Ui.Run(() =>
			{
				using (RawUser jiyoung = new RawUser(Jiyoung, "jiyoung123"))
				{
					Client.Login("minsu", "minsu123");
					ChatForm form;
					Wire chat = jiyoung.InviteClient(Minsu, out form);
					TextBox input = Ui.Field<TextBox>(form, "inputTextBox");

					// Typing alone sends TYPING 1; sending then sends MSG, sends TYPING 0 and
					// clears the input.
					input.Text = "안녕 하세요";
					Assert.EndsWith(" " + Minsu + " TYPING 1", chat.Expect("MESG"));
					Ui.Click(form, "sendMenu");
					Assert.EndsWith(" " + Minsu + " MSG 안녕%20하세요", chat.Expect("MESG"));
					Assert.EndsWith(" TYPING 0", chat.Expect("MESG"));
					Assert.Equal("", input.Text);
					Assert.Contains("민수 입니다 : 안녕 하세요", Ui.Field<TextBox>(form, "chatTextBox").Text);

					chat.Dispose();
					Ui.WaitFor(() => form.chattingList.Count == 0, "QUIT");
					// With nobody left in the room, sending a line invites the friend again
					// through CTOC, and the line is resent once they enter. The split INVT payload
					// carries the port at index 3 and the room at index 4.
					input.Text = "돌아와";
					Ui.Click(form, "sendMenu");
					string[] invite = jiyoung.Main.Expect("CTOC").Split('\n')[1].Split(' ');
					Assert.Equal("INVT", invite[0]);
					using (Wire again = new Wire(int.Parse(invite[3])))
					{
						again.Send("ENTR 1 " + Jiyoung + " raw raw " + invite[4] + " UTF8 P\r\n");
						string resent;
						// TYPING lines may come first, so MESG lines are skipped until the MSG
						// one.
						while (!(resent = again.Expect("MESG")).Contains(" MSG "))
						{
						}
						Assert.EndsWith(" " + Minsu + " MSG 돌아와", resent);
					}
				}
			});
		}

		[Fact]
		public void ChatJoinsALineSplitAcrossReadsAndReportsAClosedConnection()
		{
			Ui.Run(() =>
			{
				using (RawUser jiyoung = new RawUser(Jiyoung, "jiyoung123"))
				{
					Client.Login("minsu", "minsu123");
					// A chat server of the test's own, which splits a line and closes the connection.
					TcpListener room = new TcpListener(IPAddress.Loopback, 0);
					room.Start();
					// Port 0 lets the system pick a free port, which the invitation then carries.
					jiyoung.SendCtoc(Minsu, "INVT " + Jiyoung + " 127.0.0.1 " + ((IPEndPoint)room.LocalEndpoint).Port + " room");
					Ui.WaitFor(() => room.Pending(), "the chat connection");
					Wire chat = new Wire(room.AcceptSocket());
					room.Stop();
					chat.Expect("ENTR");
					ChatForm form = RawUser.Friend(Jiyoung).chatForm;
					TextBox text = Ui.Field<TextBox>(form, "chatTextBox");

					// The first half is sent without CRLF and pumped alone for 300 ms, so the
					// client must hold it until the rest arrives.
					chat.Send("MESG 2 " + Jiyoung + " MSG 반");
					Ui.Pump(300);
					chat.Send("가워요\r\n");
					Ui.WaitFor(() => text.Text.Contains("이지영 이지영 : 반가워요"), "the message sent in two pieces");

					chat.Socket.Shutdown(SocketShutdown.Both);
					// Shutting the socket must end the chat's receive thread within five seconds
					// and put a line mentioning CHAT in the chat text.
					Assert.True(Ui.Field<Thread>(form.network, "receiveThread").Join(5000));
					Ui.WaitFor(() => text.Text.Contains("CHAT"), "the line on the closed connection");
				}
			});
		}

		[Fact]
		public void ExitWithAChatOpenEndsTheMessageLoop()
		{
			// Runs outside Ui.Run because the test needs Application.Run's own message loop. A
			// timer clicks exit 300 ms in, and returned is set only if that loop ends within the
			// 20-second join.
			bool returned = false;
			Thread thread = new Thread(() =>
			{
				using (RawUser jiyoung = new RawUser(Jiyoung, "jiyoung123"))
				{
					MainForm main = Client.Login("minsu", "minsu123");
					ChatForm form;
					jiyoung.InviteClient(Minsu, out form);
					System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
					timer.Tick += (s, e) => { timer.Stop(); Ui.Click(main, "exitMenu"); };
					timer.Start();
					Application.Run(main);
					returned = true;
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			thread.Join(20000);
			Assert.True(returned);
		}

		[Fact]
		public void MainConnectionJoinsALineSplitAcrossReadsAndSendsTheClientBackToTheLoginViewWhenClosed()
		{
			Ui.Run(() =>
			{
				// The test's own servers pass the client's main connection on to the stand-in, so the
				// test can write to that connection and close it.
				using (OwnServer server = new OwnServer(OwnServer.Relay))
				{
					MainForm main = Client.Start();
					main.loginServer = "127.0.0.2";
					Client.Login(main, "minsu", "minsu123");
					Assert.NotNull(User.LoginUser);
					Thread receive = Ui.Field<Thread>(main.network, "receiveThread");

					// The NTFY line is written in two parts 300 ms apart and must still be joined
					// into one.
					server.Main.Send(Encoding.ASCII.GetBytes("NTFY 0 " + Jiyoung + " "));
					Ui.Pump(300);
					server.Main.Send(Encoding.ASCII.GetBytes("A\r\n"));
					Ui.WaitFor(() => Friend.GetFriendByID(Jiyoung).status == 'A', "the NTFY sent in two pieces");

					server.Main.Shutdown(SocketShutdown.Both);
					// A closed main connection must bring back the login view, clear the login
					// user, end the receive thread and show exactly one message.
					Ui.WaitFor(() => main.Controls.Contains(main.loginPanel) && Ui.Messages.Any(), "the login view and the message");
					Assert.Null(User.LoginUser);
					Assert.True(receive.Join(5000));
					Ui.Pump(300);
					Assert.Contains("네트워크 연결이 해제되었거나 에러가 발생하였습니다.", Assert.Single(Ui.Messages));
				}
			});
		}

		[Fact]
		public void LoginCutShortByTheServerEndsWithAMessage()
		{
			Ui.Run(() =>
			{
				// The test's main server closes the connection before the LSIN answer, inside the CONF
				// line, and inside the CONF body, which the client only finds out at LIST.
				string lsin = "LSIN 4 1001 김민수 %00 %00 " + Minsu + " ticket %00 0 0 0 N 0 " + Minsu + " 0\r\n";
				// Each login attempt takes the next cut in order; the third declares a 20-byte
				// CONF body but sends only the 8 bytes of mobile=1.
				Queue<string> cuts = new Queue<string>(new[] { null, "CONF 5 0", "CONF 5 0 20\r\nmobile=1" });
				using (new OwnServer(connection =>
				{
					string cut = cuts.Dequeue();
					connection.Receive(new byte[256]);
					if (cut != null)
					{
						connection.Send(Encoding.UTF8.GetBytes(lsin));
						connection.Receive(new byte[256]);
						connection.Send(Encoding.ASCII.GetBytes(cut));
					}
					connection.Shutdown(SocketShutdown.Both);
				}))
				{
					MainForm main = Client.Start();
					main.loginServer = "127.0.0.2";
					foreach (string message in new[] { "LOGIN\n로그인 실패", "LOGIN\nCONF", "LOGIN\nLIST" })
					{
						Ui.Messages.Clear();
						Client.Login(main, "minsu", "minsu123");
						Assert.Contains(main.loginPanel, main.Controls.Cast<Control>());
						Assert.Contains(Ui.Messages, m => m.Contains(message));
					}
				}
			});
		}

		[Fact]
		public void SecondLoginOfTheSameIdSendsTheFirstBackToTheLoginView()
		{
			Ui.Run(() =>
			{
				MainForm main = Client.Login("minsu", "minsu123");
				Assert.NotNull(User.LoginUser);
				// Logging the same id in again from raw sockets must send the client back to the
				// login view with a message.
				using (new RawUser(Minsu, "minsu123"))
				{
					Ui.WaitFor(() => main.Controls.Contains(main.loginPanel), "the login view");
					Assert.Null(User.LoginUser);
					Ui.WaitFor(() => Ui.Messages.Any(m => m.Contains("다른 곳에서 로그인 하셨습니다.")), "the message");
				}
			});
		}
	}
}

/*
 * Drives the client's option, settings-file, nick-change and memo windows against the fixture's
 * server. Each body runs through Ui.Run on the single form thread, which closes the client
 * afterwards. Where a RawUser is used, it is a second logged-in user whose raw connection reads
 * what the client sends and injects what the client receives.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZaldeNex.Entity;

namespace ZaldeNex.Tests
{
	public class FormTests : IClassFixture<StandIn>
	{
		private const string Minsu = "minsu@example.com", Jiyoung = "jiyoung@example.com";

		[Fact]
		public void OptionSaveRegroupsTheTreeAndSavesTheSetting()
		{
			Ui.Run(() =>
			{
				MainForm main = Client.Login("minsu", "minsu123");
				TreeView tree = Ui.Field<TreeView>(main, "friendListView");
				// With the shipped grouping and no second user online, the first group starts with
				// no child nodes.
				Assert.Empty(tree.Nodes[0].Nodes);

				main.optionForm.Show();
				Assert.Equal(1, Ui.Field<ComboBox>(main.optionForm, "groupingComboBox").SelectedIndex);
				Ui.Field<ComboBox>(main.optionForm, "groupingComboBox").SelectedIndex = 0;
				Ui.Field<ComboBox>(main.optionForm, "nameShowComboBox").SelectedIndex = 0;
				// Saving hides the option window, regroups the tree at once and rewrites
				// property.txt, as the asserts below check.
				Ui.Click(main.optionForm, "saveMenu");

				Assert.False(main.optionForm.Visible);
				// Under grouping 0 the header reads online over total, 0/1 here, and the offline
				// friend now appears under it.
				Assert.Equal("친구 (0/1)", tree.Nodes[0].Text);
				Assert.Equal(new[] { "이지영" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
				string saved = File.ReadAllText(Path.Combine(Client.ExeDir, "property.txt"));
				Assert.Contains("HowToGrouping : 0", saved);
				Assert.Contains("HowToFriendNameShow : 0", saved);
			});
		}

		[Fact]
		public void SettingsKeepThePasswordEncryptedAndTakeDefaultsForMissingEntries()
		{
			Ui.Run(() =>
			{
				MainForm main = Client.Login("minsu", "minsu123");
				string path = Path.Combine(Client.ExeDir, "property.txt");
				// The saved password must not appear as plain text, yet a fresh MainForm reads it
				// back into the password box.
				Assert.DoesNotContain("minsu123", File.ReadAllText(path));
				main.Logout();
				main.Dispose();
				main = new MainForm();
				Assert.Equal("minsu123", Ui.Field<TextBox>(main.loginPanel, "pwTextBox").Text);

				main.Dispose();
				// Dropping every line that starts with HowTo removes both display settings, so the
				// next form falls back to 3 and 1.
				File.WriteAllLines(path, File.ReadAllLines(path).Where(line => !line.StartsWith("HowTo")));
				main = new MainForm();
				Assert.Equal(3, main.howToFriendNameShow);
				Assert.Equal(1, main.howToGrouping);
			});
		}

		[Fact]
		public void ChangeNickSendsTheNickAndShowsItInTheTitle()
		{
			Ui.Run(() =>
			{
				using (RawUser jiyoung = new RawUser(Jiyoung, "jiyoung123"))
				{
					MainForm main = Client.Login("minsu", "minsu123");
					main.changeNickForm.Show();
					TextBox box = Ui.Field<TextBox>(main.changeNickForm, "nickTextBox");
					Assert.Equal("민수 입니다", box.Text);

					// A nick of only a space is refused with a message and leaves the login user's
					// nick unchanged.
					box.Text = " ";
					Ui.Click(main.changeNickForm, "okMenu");
					Assert.Contains(Ui.Messages, m => m.Contains("대화명이 없습니다."));
					Assert.Equal("민수 입니다", User.LoginUser.nick);

					box.Text = "100% 민수";
					Ui.Click(main.changeNickForm, "okMenu");
					Assert.Equal("100% 민수", Ui.Field<Label>(main, "nickLabel").Text);
					// The second user receives the change with percent escaping: % becomes %25 and
					// the space %20, while the Korean letters pass unchanged.
					Assert.Equal("NNIK 0 " + Minsu + " 100%25%20민수", jiyoung.Main.Expect("NNIK"));
				}
			});
		}

		[Fact]
		public void ReceivedMemoShowsAndRepliesToItsSender()
		{
			Ui.Run(() =>
			{
				using (RawUser jiyoung = new RawUser(Jiyoung, "jiyoung123"))
				{
					Client.Login("minsu", "minsu123");
					string content = "점심 먹었어?\n나는 아직 ";
					// The length header counts UTF-8 bytes, not characters, since the body is
					// Korean.
					jiyoung.SendCtoc(Minsu, "IMSG\r\ndate:20261213120000\r\nfrom:" + Jiyoung + "\r\nlength:"
						+ System.Text.Encoding.UTF8.GetByteCount(content) + "\r\n\r\n" + content);
					Ui.WaitFor(() => Application.OpenForms.OfType<MemoReceiveForm>().Any(), "the memo window");
					MemoReceiveForm form = Application.OpenForms.OfType<MemoReceiveForm>().Single();
					// The sender's '\n' is shown as '\r\n' in the text box, and the trailing space
					// is kept.
					Assert.Equal("점심 먹었어?\r\n나는 아직 ", Ui.Field<TextBox>(form, "contentTextBox").Text);
					Assert.Equal("보낸이 : 이지영 이지영", Ui.Field<Label>(form, "friendLabel").Text);

					Ui.Click(form, "replyMenu");
					MemoSendForm reply = Application.OpenForms.OfType<MemoSendForm>().Single();
					Assert.Equal("수신 : 이지영 이지영", Ui.Field<Label>(reply, "friendLabel").Text);
				}
			});
		}
	}
}

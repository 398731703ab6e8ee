/*
 * Checks the SMS window and the homepage menu against the fixture's web side, which records each
 * sent SMS in sms.txt and each opened browser address in browser.txt. StandIn.Record reads those
 * files and returns an empty string for a missing one.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZaldeNex.Entity;

namespace ZaldeNex.Tests
{
	public class WebTests : IClassFixture<StandIn>
	{
		private readonly StandIn standIn;

		public WebTests(StandIn standIn)
		{
			this.standIn = standIn;
		}

		[Fact]
		public void FreeCountThenKoreanSmsIsRecordedAndTheCountDrops()
		{
			Ui.Run(() =>
			{
				MainForm main = Client.Login("minsu", "minsu123");
				SMSSendForm form = main.smsSendForm;
				form.SetFriend(Friend.GetFriendByID("jiyoung@example.com"));
				form.Show();
				Ui.Field<Button>(form, "freeCntButton").PerformClick();
				// Clicking the free-count button fetches the remaining count, 5 for this user, and
				// must come before any send.
				Assert.Equal(5, form.remainCount);

				Ui.Field<TextBox>(form, "contentTextBox").Text = "안녕하세요 반가워요";
				Ui.Click(form, "sendMenu");
				Assert.Contains(Ui.Messages, m => m.Contains("SMS를 전송하였습니다."));
				Assert.Equal(4, form.remainCount);
				// A send drops the count by one and appends one JSON line with both numbers and
				// the text to sms.txt.
				Assert.Contains("{\"to\": \"01033334444\", \"from\": \"01011112222\", \"text\": \"안녕하세요 반가워요\"}\n", standIn.Record("sms.txt"));
			});
		}

		[Fact]
		public void SmsFormClosedWithItsCloseMenuOpensAgainForTheNextSms()
		{
			Ui.Run(() =>
			{
				MainForm main = Client.Login("jiyoung", "jiyoung123");
				Ui.Field<TreeView>(main, "friendListView").SelectedNode = Friend.GetFriendByID("minsu@example.com").node;
				Ui.Click(main, "smsMenu");
				SMSSendForm form = main.smsSendForm;
				Ui.Field<Button>(form, "freeCntButton").PerformClick();
				Ui.Field<TextBox>(form, "contentTextBox").Text = "첫 번째";
				Ui.Click(form, "sendMenu");
				// The close menu leaves main.smsSendForm reusable: reopening it shows the same
				// instance with its count of 2 kept, without another free-count click, and the
				// next send takes it to 1.
				Ui.Click(form, "closeMenu");
				Assert.True(main.Visible);

				Ui.Click(main, "smsMenu");
				Assert.Equal("2 건", Ui.Field<Label>(form, "remainLabel").Text);
				Ui.Field<TextBox>(form, "contentTextBox").Text = "두 번째";
				Ui.Click(form, "sendMenu");
				Assert.Equal(1, form.remainCount);
				Assert.Contains("{\"to\": \"01011112222\", \"from\": \"01033334444\", \"text\": \"두 번째\"}\n", standIn.Record("sms.txt"));
			});
		}

		[Fact]
		public void SmsBeforeTheFreeCountOrToAShortNumberIsRefused()
		{
			Ui.Run(() =>
			{
				MainForm main = Client.Login("minsu", "minsu123");
				SMSSendForm form = main.smsSendForm;
				form.SetFriend(Friend.GetFriendByID("jiyoung@example.com"));
				form.Show();
				Ui.Field<TextBox>(form, "contentTextBox").Text = "안녕";
				Ui.Click(form, "sendMenu");
				Assert.Contains(Ui.Messages, m => m.Contains("먼저 무료문자를 확인하세요."));

				Ui.Field<Button>(form, "freeCntButton").PerformClick();
				// Six digits are refused as a receiving number, and neither refused send reaches
				// sms.txt.
				Ui.Field<TextBox>(form, "toTextBox").Text = "010123";
				Ui.Click(form, "sendMenu");
				Assert.Contains(Ui.Messages, m => m.Contains("수신번호가 잘못되었습니다."));
				Assert.DoesNotContain("\"text\": \"안녕\"", standIn.Record("sms.txt"));
			});
		}

		[Fact]
		public void HomepageOpensTheFriendsAddressOrSaysThereIsNone()
		{
			Ui.Run(() =>
			{
				MainForm main = Client.Login("minsu", "minsu123");
				TreeView tree = Ui.Field<TreeView>(main, "friendListView");
				tree.SelectedNode = Friend.GetFriendByID("hojun@example.com").node;
				Ui.Click(main, "cyMenu");
				// A friend with homepage data opens the browser with hpid=30003; a friend without
				// it gets a message instead.
				Ui.WaitFor(() => standIn.Record("browser.txt").EndsWith("hpid=30003\n"), "the browser");

				tree.SelectedNode = Friend.GetFriendByID("jiyoung@example.com").node;
				Ui.Click(main, "cyMenu");
				Assert.Contains(Ui.Messages, m => m.Contains("싸이월드 정보가 없습니다."));
			});
		}
	}
}

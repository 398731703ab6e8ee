using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZaldeNex.Entity;

namespace ZaldeNex.Tests
{
	public class MessengerTests : IClassFixture<StandIn>
	{
		[Fact]
		public void StartsOnTheLoginView()
		{
			Ui.Run(() =>
			{
				MainForm main = Client.Start();
				Assert.Contains(main.loginPanel, main.Controls.Cast<Control>());
				Assert.Equal(new[] { "로그인", "종료" }, main.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
			});
		}

		[Fact]
		public void LoginBuildsTheFriendTreeWithGroupsCountsAndStatuses()
		{
			Ui.Run(() =>
			{
				using (new RawUser("jiyoung@example.com", "jiyoung123", 'A'))
				{
					MainForm main = Client.Login("minsu", "minsu123");
					TreeView tree = Ui.Field<TreeView>(main, "friendListView");
					Assert.Equal(new[] { "친구 (1)", "회사 동료 (0)" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
					Assert.Equal(new[] { "이지영 이지영" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
					Assert.Equal('A', Friend.GetFriendByID("jiyoung@example.com").status);
					Assert.Equal('X', Friend.GetFriendByID("hojun@example.com").status);
					Assert.Equal("민수 입니다", Ui.Field<Label>(main, "nickLabel").Text);
				}
			});
		}
	}
}

/*
 * Holds one memo: its date, friend, text content and length.
 */
namespace ZaldeNex.Entity
{
	public class Memo
	{
		public string date;
		public Friend friend;
		public string content;
        public int length;

		public Memo()
		{
		}
	}
}

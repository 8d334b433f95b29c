/*
 * Concrete post type that ngFeed parses into; it adds nothing to ngItem.
 */
using System.Windows.Forms;

namespace ZalbeRio.NewsGatorAPI
{
	public class ngFeedItem : ngItem
	{
		public ngFeedItem()
		{
		}
	}
}

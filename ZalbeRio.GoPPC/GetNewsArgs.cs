/*
 * Holds a feed and a feed web service client together so both can be passed as one argument; the
 * properties only store and return them.
 */
using ZalbeRio.NewsGatorAPI;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.feed;

namespace ZalbeRio.GoPPC {
	public class GetNewsArgs {
		private ngFeed feed;
		private FeedWebService feedWebService;

		public ngFeed Feed {
			get {
				return feed;
			}
			set {
				feed = value;
			}
		}

		public FeedWebService FeedWebService {
			get {
				return feedWebService;
			}
			set {
				feedWebService = value;
			}
		}
	}
}

/*
 * Orders PostState items by FeedID for sorts that take a non-generic IComparer, such as
 * ArrayList.Sort. An argument that is not a PostState, including null, raises ArgumentException,
 * since "is" is false for null.
 */
using System;
using System.Collections;

namespace ZalbeRio.GoPPC {
	/// <summary>
	/// <para>Sorts PostState objects alpha-numerically</para>
	/// </summary>
	public class PostStateComparer : IComparer {
		/// <summary>
		/// <para>Compare function that compares Post State feed ids against each other.</para>
		/// </summary>
		public int Compare(Object x, Object y) {
			ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.PostState pstate1;
			ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.PostState pstate2;

			if (x is ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.PostState) {
				pstate1 = x as ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.PostState;
			} else {	
				throw new ArgumentException("Object is not of type Post State.");
			}

			if (y is ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.PostState) {
				pstate2 = y as ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.PostState;
			} else {
				throw new ArgumentException("Object is not of type Post State.");
			}

			// The result is FeedID's own CompareTo, so a negative value puts x first. Equal ids
			// return zero, and this comparer then leaves their order after a sort unspecified.
			return pstate1.FeedID.CompareTo(pstate2.FeedID);
		}
	}
}

/*
 * Keeps ngItem objects in list order and, beside the list, a Hashtable that maps each item's Id to
 * its current index. The map gives lookup by Id and stops Add and Insert from storing an Id twice.
 * Every member that shifts positions also rewrites the affected indexes in the map. The map and
 * the list stay in step only while changes go through these members.
 */
using System;
using System.Collections;

namespace ZalbeRio.NewsGatorAPI {
	public class ngItemCollection : CollectionBase {
		#region Class Level Variables
        private Hashtable keyMaps; 
		#endregion

		#region Constructors
		
		public  ngItemCollection() {
			keyMaps = new Hashtable ();
		}

		#endregion

		#region Class methods

		public int Add(ngItem value) {
			int index = -1;

			// Ids, not object identity, decide uniqueness: a different object that has an Id
			// already present counts as already added.
			if ( ! keyMaps.ContainsKey ( value.Id ) ){
				index = List.Add (value);
				keyMaps.Add ( value.Id, index );
				return index;	
			}

			// did not add because the news item already exists
			index = (int) keyMaps [ value.Id ];
			return index;

		}

		public void Insert(int index, ngItem value) {
			// An item whose Id is already mapped is ignored without notice, and no index is
			// reported back.
			if ( ! keyMaps.ContainsKey ( value.Id ) ){
				List.Insert (index, value);

				// The new indexes are gathered first and applied after the loop, because changing
				// a Hashtable while enumerating its Keys throws. Example: A at 0 and B at 1, then
				// Insert(1, D), gives D 1 and B 2.
				Hashtable pendingList = new Hashtable ();
				int pos;
				foreach ( string key in keyMaps.Keys ) {
					pos = (int)keyMaps [ key ];    
					if ( pos >= index ) {
						pendingList.Add ( key, pos + 1  );
					}
				}

				keyMaps.Add ( value.Id, index );

				foreach ( string key in pendingList.Keys ) {
					keyMaps [ key ] = pendingList[ key ];
				}
			}
		}

		public void  Remove( ngItem value  ) {
			int index = List.IndexOf (value);
			List.Remove(value);
            keyMaps.Remove ( value.Id );

			Hashtable pendingList = new Hashtable ();
			int pos;
			foreach ( string key in keyMaps.Keys ) {
				pos = (int)keyMaps [ key ];
				// Only the items after the removed one move down by one. The removed Id was
				// dropped from the map before this scan.
				if ( pos > index ) {
					pendingList.Add ( key, pos - 1 );
				}
			}

			foreach ( string key in pendingList.Keys ) {
				keyMaps [ key ] = pendingList[ key ];
			}
		}

		public bool Contains(ngItem value) {
			return List.Contains(value);
		}

		public bool Contains(string key) {
			return keyMaps.ContainsKey (key);
		}

		public ngItem this[int index] {
			get {
				return (ngItem) List[index];
			}
			set {
				// The Id map follows the item now held at index.
				keyMaps.Remove ( ((ngItem) List[index]).Id );
				List[index] = value;
				keyMaps [ value.Id ] = index;

			}
		}

		public ngItem this[string id] {
			get {
                // If the id is not in the map, the lookup yields null, and unboxing null to int
                // throws.
                int index = (int) keyMaps[id];
				return (ngItem) List[index];
			}
			set {
                int index = (int) keyMaps[id] ;
				ngItem old = (ngItem) List[index];
				List[index] = value;
				keyMaps.Remove ( old.Id );
				keyMaps [ value.Id ] = index;

			}
		}

		public int IndexOf(ngItem value) 
		{
			return List.IndexOf(value);
		}

		/// <summary>
		/// This hides CollectionBase.Clear instead of overriding it. The Id map is emptied only
		/// when Clear is called through an ngItemCollection reference.
		/// </summary>
		public void Clear () {
			base.Clear ();
			keyMaps.Clear ();
		}

		#endregion
		
	}
}

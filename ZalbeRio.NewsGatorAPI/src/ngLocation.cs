/*
 * Holds an integer id and a name for a location; they start as -1 and an empty string until they
 * are set.
 */
using System;

namespace ZalbeRio.NewsGatorAPI
{
	public class ngLocation
	{
		#region Class Level Variables
		
		private int id;
		private string name;
		#endregion 

		#region Properties

		public int Id {
			get { return id; }
			set { id = value; }
		}

		public string Name {
			get { return name; }
			set { name = value; }
		}

		#endregion

		#region Constructors
	
		public ngLocation() {
			id = -1;
			name = String.Empty;
		}

		#endregion

	}
}

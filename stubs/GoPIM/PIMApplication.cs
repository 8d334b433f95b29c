// Stand-in for the device's contact store ZalbeRio.GoPIM, read from contacts.txt (see the class comment).
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace ZalbeRio.GoPIM
{
	/// <summary>
	/// Stand-in for the device's contact store (Pocket Outlook). The contacts folder is read from
	/// contacts.txt beside the program: UTF-8, one contact a line, its fields separated by tabs in
	/// the order FirstName, LastName, Email1Address, Email2Address, Email3Address (missing fields
	/// are empty, blank lines are skipped). No file means no contacts.
	/// </summary>
	public class PIMApplication : IDisposable
	{
		#region Local Enumerators
		private const int folderContacts = 10;
		#endregion

		#region Class Methods
		/// <summary>
		/// The store is a local file, so there is no session to open or close.
		/// </summary>
		public void Logon()
		{
		}

		public void Logoff()
		{
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// The contacts folder (10) holds the file's contacts; this store has no other items.
		/// </summary>
		public Folder GetDefaultFolder(int folder)
		{
			ArrayList items = new ArrayList();
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "contacts.txt");
			if (folder == folderContacts && File.Exists(file))
			{
				foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
				{
					if (line.Trim().Length > 0)
					{
						items.Add(new Contact(line.Split('\t')));
					}
				}
			}
			return new Folder(new ItemCollection(items));
		}
		#endregion
	}

	/// <summary>
	/// A folder of the store and its items.
	/// </summary>
	public class Folder
	{
		private ItemCollection items;

		public Folder(ItemCollection items)
		{
			this.items = items;
		}

		public ItemCollection Items
		{
			get { return items; }
		}
	}

	public class ItemCollection
	{
		private ArrayList items;

		public ItemCollection(ArrayList items)
		{
			this.items = items;
		}

		public int Count
		{
			get { return items.Count; }
		}

		/// <summary>
		/// Items are numbered from 1.
		/// </summary>
		public object Item(int index)
		{
			return items[index - 1];
		}
	}

	public class Contact
	{
		private string[] fields = new string[5];

		/// <summary>
		/// The fields of a contacts.txt line, in the order of the properties below.
		/// </summary>
		public Contact(string[] values)
		{
			for (int i = 0; i < fields.Length; i++)
			{
				fields[i] = (i < values.Length) ? values[i].Trim() : String.Empty;
			}
		}

		public string FirstName
		{
			get { return fields[0]; }
		}

		public string LastName
		{
			get { return fields[1]; }
		}

		public string Email1Address
		{
			get { return fields[2]; }
		}

		public string Email2Address
		{
			get { return fields[3]; }
		}

		public string Email3Address
		{
			get { return fields[4]; }
		}
	}
}

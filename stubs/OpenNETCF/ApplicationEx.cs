// Stand-in for IMessageFilter and ApplicationEx of the library OpenNETCF.Windows.Forms.
using System;
using System.Collections;
using System.Windows.Forms;

namespace OpenNETCF.Windows.Forms
{
	/// <summary>
	/// Stand-in for OpenNETCF's message filter, which sees each window message before it is
	/// dispatched. Returning true consumes the message.
	/// </summary>
	public interface IMessageFilter
	{
		bool PreFilterMessage(ref Microsoft.WindowsCE.Forms.Message m);
	}

	/// <summary>
	/// Stand-in for OpenNETCF's ApplicationEx: runs the message loop of Windows Forms, and hands
	/// each message that loop dispatches to the added filters, as the device's message number and
	/// WParam (key messages carry the virtual key code, e.g. 0x25 Left, 0x27 Right).
	/// </summary>
	public class ApplicationEx
	{
		#region Class Level Variables
		// The Windows Forms filter that stands for each added filter, so that it can be removed.
		private static Hashtable filters = new Hashtable();
		#endregion

		#region Class Methods
		public static void Run(Form mainForm)
		{
			Application.Run(mainForm);
		}

		public static void AddMessageFilter(IMessageFilter filter)
		{
			FilterAdapter adapter = new FilterAdapter(filter);
			lock (filters)
			{
				filters[filter] = adapter;
			}
			Application.AddMessageFilter(adapter);
		}

		public static void RemoveMessageFilter(IMessageFilter filter)
		{
			FilterAdapter adapter;
			lock (filters)
			{
				adapter = (FilterAdapter)filters[filter];
				filters.Remove(filter);
			}
			if (adapter != null)
			{
				Application.RemoveMessageFilter(adapter);
			}
		}
		#endregion

		#region Internal Classes
		private class FilterAdapter : System.Windows.Forms.IMessageFilter
		{
			private IMessageFilter filter;

			public FilterAdapter(IMessageFilter filter)
			{
				this.filter = filter;
			}

			public bool PreFilterMessage(ref System.Windows.Forms.Message m)
			{
				Microsoft.WindowsCE.Forms.Message message = new Microsoft.WindowsCE.Forms.Message();
				message.Msg = m.Msg;
				message.WParam = m.WParam;
				return filter.PreFilterMessage(ref message);
			}
		}
		#endregion
	}
}

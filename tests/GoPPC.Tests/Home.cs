using System;
using System.IO;
using System.Reflection;
using ZalbeRio.GoPPC;
using ZalbeRio.GoPPC.Utils;

namespace GoPPC.Tests
{
	/// <summary>
	/// A FrmHome built as Main builds it, with the globals and settings its first activation would
	/// set, and a temporary feed storage folder.
	/// </summary>
	public class Home : IDisposable
	{
		public readonly FrmHome Form;
		public readonly string FeedStorage;

		public Home()
		{
			FeedStorage = Path.Combine(Path.GetTempPath(), "goppc-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(FeedStorage);
			Form = new FrmHome();
			Form.MySettings.Fetch();
			Form.MySettings.SetSetting("FeedStorage", FeedStorage);
			Form.MyGlobals = new Globals(10);
		}

		/// <summary>  Calls a private method of FrmHome. </summary>
		public object Call(string method, params object[] args)
		{
			try
			{
				return typeof(FrmHome).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Form, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		public T Field<T>(string name)
		{
			return (T)typeof(FrmHome).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
		}

		public void Dispose()
		{
			Form.Dispose();
			Directory.Delete(FeedStorage, true);
		}
	}
}

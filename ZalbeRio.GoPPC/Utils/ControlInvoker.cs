using System;
using System.Collections;
using System.Windows.Forms;

namespace ZalbeRio.GoPPC.Utils
{
	/// <summary>
	/// Every marshalled call takes its arguments as a single object array.
	/// </summary>
	public delegate void MethodCallInvoker(object[] o);

	/// <summary>
	/// Runs a MethodCallInvoker with its arguments on the control's UI thread. The arguments go
	/// through a queue because the EventHandler passed to Control.Invoke carries none.
	/// </summary>
	public class ControlInvoker
	{

		private class MethodCall
		{
			public MethodCallInvoker invoker;
			public object[] arguments;

			public MethodCall(MethodCallInvoker invoker, object[] arguments)
			{
				this.invoker = invoker;
				this.arguments = arguments;
			}
		}



		Control control;
		// Worker threads enqueue and the UI thread dequeues at the same time, so the queue is
		// synchronized.
		Queue argumentInvokeList = Queue.Synchronized(new Queue());

		public ControlInvoker(Control control)
		{
			this.control = control;
		}

		public void Invoke(MethodCallInvoker invoker, params object[] arguments)
		{
			try
			{
				argumentInvokeList.Enqueue(new MethodCall(invoker, arguments));
				control.Invoke(new EventHandler(ControlInvoke));
			}
			catch(Exception)
			{
				// ControlInvoke never ran for this call: one queued call is taken back, so the
				// queue and the later dequeues still pair up.
				if (argumentInvokeList.Count > 0)
					argumentInvokeList.Dequeue();
			}
		}

		void ControlInvoke(object sender, EventArgs e)
		{
			try
			{
				// Takes calls in FIFO order, one queued entry for each Invoke call.
				MethodCall mc = (MethodCall)argumentInvokeList.Dequeue();
				mc.invoker(mc.arguments);
			}
			catch(Exception)
			{
			}
		}
	}
}

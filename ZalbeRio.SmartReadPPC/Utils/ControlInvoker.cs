using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZalbeRio.SmartReadPPC.Utils
{
    /// <summary>
    /// Every marshalled call takes its arguments as a single object array.
    /// </summary>
    public delegate void MethodCallInvoker(object[] o);
    public class ControlInvoker
    {
        Control control;
        class MethodCall
        {
            public MethodCallInvoker invoker;
            public object[] arguments;
            public MethodCall(MethodCallInvoker invoker, object[] arguments)
            {
                this.invoker = invoker;
                this.arguments = arguments;
            }
        }
        /// <summary>
        /// Calls are queued in FIFO order. Each Invoke adds one call and triggers exactly one
        /// dequeue on the UI thread, so they pair up in order. The queue is synchronized, as
        /// worker threads enqueue while the UI thread dequeues.
        /// </summary>
        System.Collections.Queue argumentInvokeList = System.Collections.Queue.Synchronized(new System.Collections.Queue());

        public ControlInvoker(Control control)
        {
            this.control = control;
        }
        public void Invoke(MethodCallInvoker invoker, params object[] arguments)
        {
            try
            {
                this.argumentInvokeList.Enqueue(new MethodCall(invoker, arguments));
                // Control.Invoke blocks the calling thread until the UI thread has run
                // ControlInvoke. Any exception is swallowed, so the caller is never told about a
                // failed call.
                this.control.Invoke(new EventHandler(ControlInvoke));
            }
            catch (Exception)
            {
                // ControlInvoke never ran for this call: one queued call is taken back, so the
                // queue and the later dequeues still pair up.
                if (this.argumentInvokeList.Count > 0)
                    this.argumentInvokeList.Dequeue();
            }
        }
        /// <summary>
        /// Runs on the UI thread. It takes the oldest queued call, which is the one matching this
        /// Invoke.
        /// </summary>
        void ControlInvoke(object sender, EventArgs e)
        {
            try
            {

                MethodCall method;

                method = (MethodCall)this.argumentInvokeList.Dequeue();

                //invoke with arguments
                method.invoker(method.arguments);
            }
            catch (Exception)
            {
            }
        }
    }
}

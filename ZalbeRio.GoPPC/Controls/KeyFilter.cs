/*
 * Filters window messages before dispatch and turns certain key codes into events: one code raises
 * MessageCaught and two others raise Navigate with false or true. PreFilterMessage returns true to
 * consume a message and false to let it pass on. Only messages 0x312 and 0x101 are examined and
 * every other message passes through. Handler lists are kept in private delegate fields, and
 * subscribing or unsubscribing is serialized per instance.
 */
using System.Runtime.CompilerServices;

namespace ZalbeRio.GoPPC.Controls
{
    public class KeyFilter : OpenNETCF.Windows.Forms.IMessageFilter
    {
        public delegate void MessageEvent();
        public delegate void NavigateEvent(bool next);
        public delegate void TapEvent();

        private TapEvent kEvent_Tap;
        private MessageEvent kEvent_Command;
        private NavigateEvent kEvent_Navigate;

        public event TapEvent TapCaught
        {
            // Synchronized makes add and remove lock on this instance, so handlers attached from
            // different threads are not lost in the delegate combine.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.kEvent_Tap += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.kEvent_Tap -= value;
            }
        }

        public event MessageEvent MessageCaught
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.kEvent_Command += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.kEvent_Command -= value;
            }
        }

        public event NavigateEvent Navigate
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.kEvent_Navigate += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.kEvent_Navigate -= value;
            }
        }

        public bool PreFilterMessage(ref Microsoft.WindowsCE.Forms.Message m)
        {
            int wParam;
            if (m.Msg == 0x312)
            {
                wParam = ((int)m.WParam);
                // Message 0x312 is consumed only when WParam is 2; any other value lets it pass
                // on.
                if (wParam != 2)
                {
                    return false;
                }
                return true;
            }
            // Past this point only message 0x101 is handled, and its WParam selects the event.
            if (m.Msg != 0x101)
            {
                return false;
            }
            wParam = ((int)m.WParam);
            switch (wParam)
            {
                case 0x1b:
                    // The null check skips the call when nobody has subscribed, but the message is
                    // still consumed.
                    if (this.kEvent_Command != null)
                    {
                        this.kEvent_Command();
                    }
                    return true;

                // 0x25 navigates with false and 0x27 with true; codes other than the three cases
                // fall through and pass on.
                case 0x25:
                    if (this.kEvent_Navigate != null)
                    {
                        this.kEvent_Navigate(false);
                    }
                    return true;

                case 0x27:
                    if (this.kEvent_Navigate != null)
                    {
                        this.kEvent_Navigate(true);
                    }
                    return true;
            }
            return false;
        }
    }
}

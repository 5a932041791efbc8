/*
 * Base control for the integration modes: a subclass overrides DoWork, CancelWork and IsBusy and
 * reports back through the Send methods, which raise static events. Being static, the events reach
 * every subscriber from any instance.
 */
using IntegracaoB2B.Common;
using System.Text.Json;
using System.Windows.Forms;

namespace IntegracaoB2B.Components
{
    public partial class ucIntegrador : UserControl
    {
        // event to signal log message
        public delegate void LogEventHandler(string message, bool success);
        public static event LogEventHandler LogEvent;
        public void SendLogEvent(string msg, bool success)
        {
            LogEvent.Invoke(msg, success);
        }

        // event to signal cancel work
        public delegate void CancelWorkHandler(string message);
        public static event CancelWorkHandler CancelWorkEvent;
        public void SendCancelWorkEvent(string msg)
        {
            CancelWorkEvent.Invoke(msg);
        }

        // event to signal work completed
        public delegate void WorkCompletedHandler();
        public static event WorkCompletedHandler WorkCompletedEvent;
        public void SendWorkCompletedEvent()
        {
            WorkCompletedEvent.Invoke();
        }

        public ucIntegrador()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called on a thread-pool thread from the form's timer callback.
        /// </summary>
        public virtual void DoWork()
        { }

        public virtual void CancelWork()
        { }

        /// <summary>
        /// The default reports idle, so a subclass that does not override it never makes a timer
        /// tick skip its cycle.
        /// </summary>
        public virtual bool IsBusy()
        {
            return false;
        }
    }
}

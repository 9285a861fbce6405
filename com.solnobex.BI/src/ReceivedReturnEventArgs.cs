/*
 * Event data that pairs a ReceivedAcion value with a ReplyObject. Both are fixed by the
 * constructor and exposed read-only, so handlers cannot replace them, though the ReplyObject
 * itself stays mutable.
 */
using System;

namespace com.solnobex.BI
{
    public class ReceivedReturnEventArgs : EventArgs
    {
        private ReplyObject m_ReplyObject;
        private ReceivedAcion m_ReceiveAcion;

        public ReceivedReturnEventArgs(ReceivedAcion ReceiveAcion, ReplyObject ReplyObject)
        {
            m_ReplyObject = ReplyObject;
            m_ReceiveAcion = ReceiveAcion;
        }

        public ReceivedAcion ReceiveAcion
        {
            get
            {
                return m_ReceiveAcion;
            }
        }

        public ReplyObject ReplyObject
        {
            get
            {
                return m_ReplyObject;
            }
        }
    }
}

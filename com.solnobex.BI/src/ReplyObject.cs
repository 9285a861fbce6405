/*
 * Mutable holder carried by ReceivedReturnEventArgs, holding an Exectype string, OldSeq and NewSeq
 * strings, and the ReplyDr and ReplyMatchDr rows. Each property is a plain get and set over its
 * own field with no checks, so any value, null included, can be stored or replaced at any time.
 */
using System;
using System.Data;
namespace com.solnobex.BI
{
    public class ReplyObject
    {
        private String m_Exectype;
        private DataRow m_ReplyDr;
        private String m_OldSeq, m_NewSeq;

        private DataRow m_ReplyMatchDr;

        #region 成员屬性

        public String Exectype
        {
            get { return m_Exectype; }
            set { m_Exectype = value; }
        }

        public String OldSeq
        {
            get { return m_OldSeq; }
            set { m_OldSeq = value; }
        }

        public String NewSeq
        {
            get { return m_NewSeq; }
            set { m_NewSeq = value; }
        }

        public DataRow ReplyDr
        {
            get { return m_ReplyDr; }
            set { m_ReplyDr = value; }
        }

        public DataRow ReplyMatchDr
        {
            get { return m_ReplyMatchDr; }
            set { m_ReplyMatchDr = value; }
        }
        #endregion
    }
}

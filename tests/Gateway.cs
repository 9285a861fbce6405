/*
 * Lets the tests play the gateway. Packet wraps any body in a 50-byte header and the tail byte.
 * Reply, Fill and Error build bodies whose keys match the ones Order sends, so a test can send an
 * order and answer it with matching packets by reusing the seq Order returns. Connected prepares a
 * client that has already had the connected message.
 */
using System.Collections.Generic;
using System.Text;
using com.solnobex.BI;
using S = com.solnobex.BI.SockClientParserFunction;

namespace Tests
{
    /// <summary>
    /// Plays the gateway's part: builds its packets with the project's own structs.
    /// </summary>
    static class Gateway
    {
        public const string DATE = "20261214", WEB = "WEB", NET = "N0000001", BROKER = "F000000";

        /// <summary>
        /// Pads with spaces; a longer string is kept whole.
        /// </summary>
        public static byte[] A(string s, int n) => Encoding.ASCII.GetBytes(s.PadRight(n));

        /// <summary>Header (big-endian LENGTH) + body + tail.</summary>
        public static byte[] Packet(byte head, string seq, object body)
        {
            // A null body gives a packet of header and tail only, with LENGTH 0 0.
            byte[] b = body == null ? new byte[0] : S.StructureToByteArray(body);
            // Only head, seq and length vary; MESSAGETIME and USERID are fixed. LENGTH is high
            // byte first, so a 105-byte body gives 0x00 0x69.
            var p = new List<byte>(S.StructureToByteArray(new S.SOLNOBEXHead
            {
                HEAD = new[] { head }, MESSAGETIME = A("093000000", 9), OLDSEQ = A(seq, 9), NEWSEQ = A(seq, 9),
                USERID = A("GATEWAY", 20), LENGTH = new[] { (byte)(b.Length >> 8), (byte)b.Length }
            }));
            p.AddRange(b);
            p.Add(S.INFO_TAIL);
            return p.ToArray();
        }

        /// <summary>
        /// The price is the text "12345.5", matching Order's 12345.5m. net can be overridden to
        /// answer an order that was sent with another network id.
        /// </summary>
        public static S.Reply Reply(string exec, string orderno, int qty, int before, int after, string net = NET) => new S.Reply
        {
            NETWORKID = A(net, 8), PRODUCTKIND = A("1", 1), INVESTORACNO = A("1234567", 7), SUBACT = A("", 7),
            EXECTYPE = A(exec, 1), ORDERNO = A(orderno, 5), BS = A("B", 1), COMMODITYID = A("TXFL6", 20),
            ORDERTYPE = A("L", 1), ORDERPRICE = A("12345.5", 14), ORDERQUANTITY = A(qty.ToString(), 4),
            AFTERQUANTITY = A(after.ToString(), 4), BEFOREQUANTITY = A(before.ToString(), 4), OPENOFFSETFLAG = A("0", 1),
            ORDERCONDITION = A("R", 1), BROKERID = A(BROKER, 7), SOURCECODE = A("1", 1), TRADEDATE = A(DATE, 8),
            ORDERTIME = A("093001", 6), WEBCODE = A(WEB, 3), ORDERKIND = A("", 1)
        };

        /// <summary>
        /// matchseq goes into SEQUENCENO, so a test can send fills with equal or different sequence
        /// numbers.
        /// </summary>
        public static S.MatchReply Fill(string orderno, int qty, string matchseq, string net = NET) => new S.MatchReply
        {
            MATCHTIME = A("093002", 6), NETWORKID = A(net, 8), PRODUCTKIND = A("1", 1), BROKERID = A(BROKER, 7),
            ORDERNO = A(orderno, 5), INVESTORACNO = A("1234567", 7), SUBACT = A("", 7), COMMODITYID = A("TXFL6", 20),
            BS = A("B", 1), ORDERTYPE = A("L", 1), ORDERCONDITION = A("R", 1), OPENOFFSETFLAG = A("0", 1),
            MATCHPRICE = A("12345", 14), MATCHQUNTITY = A(qty.ToString(), 4), BS1 = A("", 1), MATCHPRICE1 = A("0", 14),
            MATCHQUNTITY1 = A("0", 4), BS2 = A("", 1), MATCHPRICE2 = A("0", 14), MATCHQUNTITY2 = A("0", 4),
            SEQUENCENO = A(matchseq, 8), TRADEDATE = A(DATE, 8), WEBCODE = A(WEB, 3), ORDERKIND = A("", 1)
        };

        public static S.ReplyError Error(string statuscode, string text)
        {
            // Copies the shared fields from an acknowledgement of order "A0001" for quantity 3, so
            // the error carries that order's keys.
            S.Reply r = Reply("0", "A0001", 3, 0, 3);
            byte[] status = A("", 60);
            // The UTF-8 bytes overwrite the start of 60 spaces; a text longer than 60 bytes makes
            // CopyTo throw.
            Encoding.UTF8.GetBytes(text).CopyTo(status, 0);
            return new S.ReplyError
            {
                NETWORKID = r.NETWORKID, PRODUCTKIND = r.PRODUCTKIND, INVESTORACNO = r.INVESTORACNO, SUBACT = r.SUBACT,
                EXECTYPE = r.EXECTYPE, ORDERNO = r.ORDERNO, BS = r.BS, COMMODITYID = r.COMMODITYID, ORDERTYPE = r.ORDERTYPE,
                ORDERPRICE = r.ORDERPRICE, ORDERQUANTITY = r.ORDERQUANTITY, AFTERQUANTITY = r.AFTERQUANTITY,
                BEFOREQUANTITY = r.BEFOREQUANTITY, OPENOFFSETFLAG = r.OPENOFFSETFLAG, ORDERCONDITION = r.ORDERCONDITION,
                BROKERID = r.BROKERID, TRADEDATE = r.TRADEDATE, ORDERTIME = r.ORDERTIME, STATUSCODE = A(statuscode, 7),
                WEBCODE = r.WEBCODE, SOURCECODE = r.SOURCECODE, ORDERSTATUS = status, ORDERKIND = r.ORDERKIND
            };
        }

        /// <summary>A client that has had the gateway's connected message.</summary>
        public static ReplyIntegration Connected(string prefix = "12345")
        {
            // Feeds the client its own CombineConnected bytes, so no gateway packet has to be
            // built for this step.
            var ri = new ReplyIntegration { UserID = "USER01", Tradedate = DATE };
            ri.Received(ri.CombineConnected(prefix));
            return ri;
        }

        /// <summary>Combine of an order (exec 0, 4, 5 or M) for the standard keys; returns its seq.</summary>
        public static string Order(ReplyIntegration ri, string exec, int qty, out byte[] packet, string orderno = "", string web = WEB, string net = NET)
        {
            // The data out value is discarded; only the packet and the seq go back to the caller.
            packet = ri.Combine("1", exec, BROKER, orderno, "1234567", "1", "", "TXFL6", "B", "L", 12345.5m, qty, "R", "0", net, web, "1", "127.0.0.1", out string seq, out _);
            return seq;
        }
    }
}

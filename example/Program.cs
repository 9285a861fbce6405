/*
 * Walks ReplyIntegration through one order's life and prints every packet in hex. Outbound packets
 * come from the client's own Combine methods. Inbound packets are either those same bytes fed
 * back, or packets that Packet assembles from a marshalled header, a Reply or MatchReply body and
 * the tail byte. Receive hands each packet to Received and then prints the OrderReply rows. The
 * steps must run in order, because the seq returned for the new order is written into the later
 * acknowledgement and fill headers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using BrilaNo;
using com.solnobex.BI;
using S = com.solnobex.BI.SockClientParserFunction;

namespace Example
{
    /// <summary>
    /// Drives ReplyIntegration through one order. The gateway is a server we don't have, so this
    /// program plays its part by building its packets with SockClientParserFunction's structs.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Shared by the order, Reply and Fill, so the simulated replies carry the same network id,
        /// broker, web code and trade date as the order the client sent.
        /// </summary>
        const string DATE = "20261214", WEB = "WEB", NET = "N0000001", BROKER = "F000000";

        static void Main(string[] args)
        {
            ReplyIntegration ri = new ReplyIntegration();
            ri.UserID = "USER01";
            ri.Tradedate = DATE;
            // Both handlers only print, so any event raised inside Received appears between the
            // packet line and its rows.
            ri.ReceivedReturn += e => Console.WriteLine("  event " + e.ReceiveAcion);
            ri.Error += msg => Console.WriteLine("  error " + msg);

            // 1. Login and account registration.
            Print("login", ri.CombineConnect(new string[] { "ACCOUNT01", "ACCOUNT02" }));
            Print("register", ri.CombineRegTradeAct(BROKER, "1234567", ""));

            // 2. The gateway's connected message.
            Receive(ri, "connected", ri.CombineConnected("12345"));

            // 3. A new order; its header read back, then the packet comes back as the echo.
            string seq, data;
            // The out seq becomes OLDSEQ and NEWSEQ of the acknowledgement and the fill below; the
            // order is for quantity 3.
            byte[] order = ri.Combine("1", "0", BROKER, "", "1234567", "1", "", "TXFL6", "B", "L", 12345m, 3, "R", "0", NET, WEB, "1", "127.0.0.1", out seq, out data);
            Print("order", order);
            S.SOLNOBEXHead head = new S.SOLNOBEXHead();
            ParserStruct<S.SOLNOBEXHead>.ByteArrayToStructure(order, ref head);
            // Reads LENGTH high byte first, so bytes 0x01 0x02 would print 258.
            Console.WriteLine("  head " + head.HEAD[0] + " seq " + Encoding.ASCII.GetString(head.OLDSEQ) + " length " + (head.LENGTH[0] * 256 + head.LENGTH[1]));
            // The unchanged outbound bytes come back as the echo.
            Receive(ri, "echo", order);

            // 4. Acknowledgement, partial fill, cancel and its reply.
            Receive(ri, "acknowledgement", Packet(S.INFO_REPLY, seq, Reply("0", 3, 0, 3)));
            // A fill of 1 out of the 3 ordered.
            Receive(ri, "fill", Packet(S.INFO_MATCHREPLY, seq, Fill(1)));
            string cancelSeq;
            // Exec "4" with quantity 0 and order number "A0001", the same number the Reply and
            // Fill bodies carry.
            Print("cancel", ri.Combine("1", "4", BROKER, "A0001", "1234567", "1", "", "TXFL6", "B", "L", 12345m, 0, "R", "0", NET, WEB, "1", "127.0.0.1", out cancelSeq, out data));
            // Uses cancelSeq rather than the order's seq; before 2 and after 0 match the 2 left
            // after the fill of 1.
            Receive(ri, "cancel reply", Packet(S.INFO_REPLY, cancelSeq, Reply("4", 3, 2, 0)));
        }

        static void Print(string name, byte[] packet)
        {
            // BitConverter writes "01-0A-..." and the dashes become spaces; a null packet prints
            // "null" instead of throwing.
            Console.WriteLine(name + ": " + (packet == null ? "null" : BitConverter.ToString(packet).Replace("-", " ")));
        }

        static void Receive(ReplyIntegration ri, string name, byte[] packet)
        {
            Print("<- " + name, packet);
            ri.Received(packet);
            // Prints every row after each packet, not only the row that packet touched.
            foreach (DataRow dr in ri.OrderReply.Rows)
            {
                Console.WriteLine("  row seq " + dr["SEQ"] + " orderno " + dr["ORDERNO"] + " qty " + dr["ORDERQTY"] + " match " + dr["MATCHQTY"]
                    + " nomatch " + dr["NOMATCHQTY"] + " del " + dr["DELQTY"] + " " + dr["STATUSCODE"] + " " + dr["ORDERSTATUS"]);
            }
        }

        static byte[] A(string s, int n)
        {
            // Pads with spaces up to n; a longer string keeps its length, so the field would get
            // more bytes than its SizeConst.
            return Encoding.ASCII.GetBytes(s.PadRight(n, ' '));
        }

        static byte[] Packet(byte head, string seq, object body)
        {
            // The body is marshalled first because its length goes into the header's LENGTH.
            byte[] b = S.StructureToByteArray(body);
            S.SOLNOBEXHead h = new S.SOLNOBEXHead()
            {
                HEAD = new byte[] { head },
                MESSAGETIME = A(DateTime.Now.ToString("HHmmssfff"), 9),
                OLDSEQ = A(seq, 9),
                NEWSEQ = A(seq, 9),
                USERID = A("GATEWAY", 20),
                LENGTH = new byte[] { (byte)(b.Length >> 8), (byte)b.Length },
            };
            List<byte> p = new List<byte>(S.StructureToByteArray(h));
            p.AddRange(b);
            // The tail byte comes after the body and is not counted in LENGTH.
            p.Add(S.INFO_TAIL);
            return p.ToArray();
        }

        static S.Reply Reply(string exectype, int qty, int before, int after)
        {
            // before and after fill BEFOREQUANTITY and AFTERQUANTITY; every field not passed in is
            // fixed to the same values the order used.
            return new S.Reply()
            {
                NETWORKID = A(NET, 8), PRODUCTKIND = A("1", 1), INVESTORACNO = A("1234567", 7), SUBACT = A("", 7),
                EXECTYPE = A(exectype, 1), ORDERNO = A("A0001", 5), BS = A("B", 1), COMMODITYID = A("TXFL6", 20),
                ORDERTYPE = A("L", 1), ORDERPRICE = A("12345", 14), ORDERQUANTITY = A(qty.ToString(), 4),
                AFTERQUANTITY = A(after.ToString(), 4), BEFOREQUANTITY = A(before.ToString(), 4), OPENOFFSETFLAG = A("0", 1),
                ORDERCONDITION = A("R", 1), BROKERID = A(BROKER, 7), SOURCECODE = A("1", 1), TRADEDATE = A(DATE, 8),
                ORDERTIME = A("093001", 6), WEBCODE = A(WEB, 3), ORDERKIND = A("", 1),
            };
        }

        static S.MatchReply Fill(int qty)
        {
            // The two extra groups get a blank side, price "0" and quantity "0", so only
            // MATCHPRICE and MATCHQUNTITY describe the fill.
            return new S.MatchReply()
            {
                MATCHTIME = A("093002", 6), NETWORKID = A(NET, 8), PRODUCTKIND = A("1", 1), BROKERID = A(BROKER, 7),
                ORDERNO = A("A0001", 5), INVESTORACNO = A("1234567", 7), SUBACT = A("", 7), COMMODITYID = A("TXFL6", 20),
                BS = A("B", 1), ORDERTYPE = A("L", 1), ORDERCONDITION = A("R", 1), OPENOFFSETFLAG = A("0", 1),
                MATCHPRICE = A("12345", 14), MATCHQUNTITY = A(qty.ToString(), 4), BS1 = A("", 1), MATCHPRICE1 = A("0", 14),
                MATCHQUNTITY1 = A("0", 4), BS2 = A("", 1), MATCHPRICE2 = A("0", 14), MATCHQUNTITY2 = A("0", 4),
                SEQUENCENO = A("00000001", 8), TRADEDATE = A(DATE, 8), WEBCODE = A(WEB, 3), ORDERKIND = A("", 1),
            };
        }
    }
}

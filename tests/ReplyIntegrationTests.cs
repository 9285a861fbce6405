/*
 * Exercises ReplyIntegration end to end by building packets with the Gateway helpers and feeding
 * them to Received. Each test then checks the OrderReply table, the SeqData, NetWorkidData and
 * DelTmp lookups, and the raised events. A typical path is Connected, then Order, which books a
 * row and returns its seq, then the echoed packet, then reply, fill or error packets carrying that
 * seq. Other tests read the Combine methods' byte layout at fixed offsets: a 50-byte header whose
 * last two bytes hold the body length high byte first, then the body, then INFO_TAIL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using BrilaNo;
using com.solnobex.BI;
using Xunit;
using S = com.solnobex.BI.SockClientParserFunction;
using R = com.solnobex.BI.ReplyIntegration;
using static Tests.Gateway;

namespace Tests
{
    public class ReplyIntegrationTests
    {
        /// <summary>
        /// Reads fixed-width packet fields as ASCII so they can be compared with space-padded
        /// strings.
        /// </summary>
        static string Text(byte[] b, int index, int count) => Encoding.ASCII.GetString(b, index, count);

        /// <summary>An order sent, echoed and acknowledged; returns its seq.</summary>
        static string Acknowledged(ReplyIntegration ri, int qty)
        {
            // The echo moves the booked row forward, and the reply's last quantity argument
            // becomes NOMATCHQTY, so the whole order stays open under order number A0001.
            string seq = Order(ri, "0", qty, out byte[] packet);
            ri.Received(packet);
            ri.Received(Packet(S.INFO_REPLY, seq, Reply("0", "A0001", qty, 0, qty)));
            return seq;
        }

        static List<ReceivedReturnEventArgs> Events(ReplyIntegration ri)
        {
            var events = new List<ReceivedReturnEventArgs>();
            // Only events raised after this call are collected, which is why tests subscribe after
            // their setup packets and index events from zero.
            ri.ReceivedReturn += events.Add;
            return events;
        }

        [Fact]
        public void NewOrderPacketReadsBackAndIsBooked()
        {
            ReplyIntegration ri = Connected();
            // Sending a new order books its row before any echo arrives.
            string seq = Order(ri, "0", 3, out byte[] packet);

            var o = new S.SOLNOBEXOrder();
            ParserStruct<S.SOLNOBEXOrder>.ByteArrayToStructure(packet, ref o);
            Assert.Equal(S.INFO_ORDER, o.Head.HEAD[0]);
            // The first order on the default connection gets this seq, and it is written into both
            // OLDSEQ and NEWSEQ.
            Assert.Equal("123450001", seq);
            Assert.Equal(seq, Encoding.ASCII.GetString(o.Head.OLDSEQ));
            Assert.Equal(seq, Encoding.ASCII.GetString(o.Head.NEWSEQ));
            Assert.Equal("USER01".PadRight(20), Encoding.ASCII.GetString(o.Head.USERID));
            int size = Marshal.SizeOf(typeof(S.Order));
            // LENGTH stores the body size high byte first, so a 300-byte body would give {1, 44}.
            Assert.Equal(new[] { (byte)(size >> 8), (byte)size }, o.Head.LENGTH);
            Assert.Equal(DATE, Encoding.ASCII.GetString(o.Order.TRADEDATE));
            Assert.Equal("TXFL6".PadRight(20), Encoding.ASCII.GetString(o.Order.COMMODITYID));
            Assert.Equal(NET, Encoding.ASCII.GetString(o.Order.NETWORKID));
            // The quantity field is four characters, left-aligned and space-padded.
            Assert.Equal("3   ", Encoding.ASCII.GetString(o.Order.ORDERQUANTITY));
            Assert.Equal(S.INFO_TAIL, packet[packet.Length - 1]);
            // Total size is the 50-byte header, plus the body, plus one tail byte.
            Assert.Equal(50 + size + 1, packet.Length);

            // The row is booked at send time with START status, before any echo or reply.
            Assert.Equal(R.START, ri.SeqData[seq]["STATUSCODE"]);
            Assert.Single(ri.OrderReply.Rows);
        }

        [Fact]
        public void LoginPacketHasTenCharacterEntries()
        {
            // The user id sits in the header at bytes 28 to 47, and each account takes ten padded
            // characters, so three accounts give a 30-byte body and put the tail at byte 80.
            byte[] p = new ReplyIntegration { UserID = "USER01" }.CombineConnect(new[] { "ACC1", "ACC2", "ACC3" });
            Assert.Equal(S.INFO_LOGIN, p[0]);
            Assert.Equal("USER01".PadRight(20), Text(p, 28, 20));
            Assert.Equal(new byte[] { 0, 30 }, p.Skip(48).Take(2));
            Assert.Equal("ACC1      ACC2      ACC3      ", Text(p, 50, 30));
            Assert.Equal(new[] { S.INFO_TAIL }, p.Skip(80));
        }

        [Fact]
        public void RegistrationPacketHasTwentyOneByteBody()
        {
            // The body is the seven-character broker, the seven-digit account and "12" padded to
            // seven, 21 bytes in all.
            byte[] p = new ReplyIntegration().CombineRegTradeAct(BROKER, "1234567", "12");
            Assert.Equal(S.INFO_REGTRADEACT, p[0]);
            Assert.Equal(new byte[] { 0, 21 }, p.Skip(48).Take(2));
            Assert.Equal(BROKER + "1234567" + "12     ", Text(p, 50, 21));
            Assert.Equal(new[] { S.INFO_TAIL }, p.Skip(71));
        }

        [Fact]
        public void AckPacketCarriesTheSeqPrefix()
        {
            // The ack has no body, only header and tail (50 + 1 = 51 bytes), and it carries the
            // seq prefix twice, each padded to nine characters from byte 10.
            byte[] p = Connected("67890").CombineAck();
            Assert.Equal(51, p.Length);
            Assert.Equal(19, p[0]);
            Assert.Equal("67890    67890    ", Text(p, 10, 18));
            Assert.Equal(S.INFO_TAIL, p[50]);
        }

        [Fact]
        public void ConnectedSetsThePrefixAndOrdersWaitForIt()
        {
            var ri = new ReplyIntegration { Tradedate = DATE };
            var errors = new List<string>();
            ri.Error += errors.Add;
            var events = Events(ri);
            // Without a connected packet there is no seq prefix, so Order reports "seq error"
            // through Error, yields no packet and books nothing.
            Order(ri, "0", 1, out byte[] early);
            Assert.Null(early);
            Assert.Contains(errors, e => e.Contains("seq error"));
            Assert.Empty(ri.OrderReply.Rows);

            // The connected packet both raises ReceivedConnected and sets the prefix that later
            // seqs start with.
            ri.Received(ri.CombineConnected("54321"));
            Assert.Equal(ReceivedAcion.ReceivedConnected, Assert.Single(events).ReceiveAcion);
            Assert.StartsWith("54321", Order(ri, "0", 1, out _));
        }

        [Fact]
        public void ReduceCancelAndRepriceFindTheBookedOrder()
        {
            ReplyIntegration ri = Connected();
            string seq = Order(ri, "0", 5, out byte[] echo);
            ri.Received(echo);
            // A second order under web code LIV and its own network id is acknowledged, so it sits
            // at ORDERED while the first is still only booked.
            string liv = Order(ri, "0", 2, out _, web: "LIV", net: "N0000002");
            S.Reply ack = Reply("0", "A0002", 2, 0, 2, "N0000002");
            ack.WEBCODE = A("LIV", 3);
            ri.Received(Packet(S.INFO_REPLY, liv, ack));

            // Reduce ("5"), cancel ("4") and reprice ("M") each find the first booked order and
            // overwrite its status with the matching in-progress value.
            Order(ri, "5", 1, out _);
            Assert.Equal(R.ORDERINGDEL, ri.SeqData[seq]["ORDERSTATUS"]);
            Order(ri, "4", 0, out _);
            Assert.Equal(R.ORDERINGCANCEL, ri.SeqData[seq]["ORDERSTATUS"]);
            Order(ri, "M", 0, out _);
            Assert.Equal(R.ORDERINGCHANGE, ri.SeqData[seq]["ORDERSTATUS"]);

            Assert.Equal(R.ORDERED, ri.SeqData[liv]["ORDERSTATUS"]);
            // The network id here matches no booked order, yet the LIV order is still found and
            // marked as cancelling, through order number A0002 and web code LIV.
            Order(ri, "4", 0, out _, orderno: "A0002", web: "LIV", net: "OTHER");
            Assert.Equal(R.ORDERINGCANCEL, ri.SeqData[liv]["ORDERSTATUS"]);
        }

        [Fact]
        public void SignedOrderPacketCarriesTheEncryptedData()
        {
            string data = new string('D', 128);
            byte[] p = Connected().CombineCA(data, "SIGNATURE", "A123456789", "CERT01", "123450001");
            Assert.Equal(S.INFO_CAORDER, p[0]);
            // LENGTH counts everything between the 50-byte header and the tail.
            Assert.Equal(p.Length - 51, p[48] * 256 + p[49]);
            // The 128 data characters are encrypted into exactly 128 bytes at offset 50, and
            // decrypting them gives the data back.
            Assert.Equal(data, Encoding.ASCII.GetString(Function.AESDecrypt(p.Skip(50).Take(128).ToArray())));
            // The encrypted data is followed by the id padded to 15, the certificate padded to 8,
            // and then the signature.
            Assert.Equal("A123456789     CERT01  SIGNATURE", Text(p, 178, 32));
            Assert.Equal(S.INFO_TAIL, p[p.Length - 1]);
        }

        [Fact]
        public void OrderEchoUpdatesTheBookedOrderOrStartsOne()
        {
            ReplyIntegration ri = Connected();
            string seq = Order(ri, "0", 3, out byte[] echo);
            var events = Events(ri);
            ri.Received(echo);
            DataRow dr = ri.SeqData[seq];
            Assert.Same(dr, Assert.Single(events).ReplyObject.ReplyDr);
            // The echo updates the booked row in place and keeps one row under both keys: the seq
            // and tradedate + web code + network id.
            Assert.Same(dr, ri.NetWorkidData[DATE + WEB + NET]);
            Assert.Equal("127.0.0.1".PadRight(30), dr["IP"]);
            Assert.Equal(R.ORDERING, dr["ORDERSTATUS"]);

            ReplyIntegration other = Connected("99999");
            string unknown = Order(other, "0", 4, out byte[] foreign, net: "N0000009");
            // An echo whose seq comes from another connection, and whose network id is unknown,
            // starts a second row at START with the echoed seq and quantity.
            ri.Received(foreign);
            Assert.Equal(2, ri.OrderReply.Rows.Count);
            DataRow started = ri.NetWorkidData[DATE + WEB + "N0000009"];
            Assert.Equal(unknown, started["SEQ"]);
            Assert.Equal(4, started["ORDERQTY"]);
            Assert.Equal(R.START, started["STATUSCODE"]);
        }

        [Fact]
        public void SignedOrderEchoAddsADetailRowPerEcho()
        {
            ReplyIntegration ri = Connected();
            Order(ri, "0", 3, out byte[] packet);
            // Relabelling the echo as a signed order sends it down the CA-order path.
            packet[0] = S.INFO_CAORDER;
            var events = Events(ri);
            ri.Received(packet);
            ri.Received(packet);
            // Each CA echo adds its own detail row, even when the packet repeats, while the main
            // book keeps its single row at START.
            Assert.Equal(2, ri.OrderReplyDetail.Rows.Count);
            Assert.Equal("1234567", ri.OrderReplyDetail.Rows[1]["INVESTORACNO"]);
            Assert.All(events, e => Assert.Equal(ReceivedAcion.ReceivedCAOrder, e.ReceiveAcion));
            Assert.Equal(R.START, Assert.Single(ri.OrderReply.Rows.Cast<DataRow>())["STATUSCODE"]);
        }

        [Fact]
        public void AcknowledgementConfirmsNewOrdersAndPriceChanges()
        {
            ReplyIntegration ri = Connected();
            string seq = Order(ri, "0", 3, out byte[] echo);
            ri.Received(echo);
            // The acknowledgement takes its order number and unmatched quantity from the reply,
            // here 2 of the 3 ordered.
            ri.Received(Packet(S.INFO_REPLY, seq, Reply("0", "A0001", 3, 0, 2)));
            DataRow dr = ri.SeqData[seq];
            Assert.Equal("A0001", dr["ORDERNO"]);
            Assert.Equal(2, dr["NOMATCHQTY"]);
            Assert.Equal(R.ORDERED, dr["ORDERSTATUS"]);
            Assert.Equal(R.ORDERED_CODE, dr["STATUSCODE"]);

            string reprice = Order(ri, "M", 0, out _);
            S.Reply changed = Reply("M", "A0001", 3, 3, 3);
            // The price field is 14 characters, and "12346" is parsed into the decimal 12346 on
            // the booked row.
            changed.ORDERPRICE = A("12346", 14);
            ri.Received(Packet(S.INFO_REPLY, reprice, changed));
            Assert.Equal(12346m, dr["ORDERPRICE"]);
            Assert.Equal(R.ORDEREDCHANGE, dr["ORDERSTATUS"]);
            Assert.Equal(R.ORDEREDCHANGE_CODE, dr["STATUSCODE"]);
        }

        [Fact]
        public void ReduceAndCancelRepliesCountDeletedLots()
        {
            ReplyIntegration ri = Connected();
            string seq = Acknowledged(ri, 10);
            var events = Events(ri);
            // DELQTY is ORDERQTY minus the reply's unmatched quantity, here 10 − 7 = 3.
            ri.Received(Packet(S.INFO_REPLY, seq, Reply("5", "A0001", 10, 10, 7)));
            DataRow dr = ri.SeqData[seq];
            Assert.Equal(3, dr["DELQTY"]);
            Assert.Equal(7, dr["NOMATCHQTY"]);
            Assert.Equal(R.ORDEREDDEL, dr["ORDERSTATUS"]);

            // A cancel reply leaving 0 unmatched gives 10 − 0 = 10 deleted lots; events[1] is this
            // reply because events[0] was the reduce.
            ri.Received(Packet(S.INFO_REPLY, seq, Reply("4", "A0001", 10, 9, 0)));
            DataRow last = events[1].ReplyObject.ReplyDr;
            Assert.Equal(ReceivedAcion.ReceivedDeleteReply, events[1].ReceiveAcion);
            Assert.Equal(10, last["DELQTY"]);
            Assert.Equal(0, last["NOMATCHQTY"]);
            Assert.Equal(R.ORDEREDCANCEL, last["ORDERSTATUS"]);
            Assert.Equal(R.ORDEREDCANCEL_CODE, last["STATUSCODE"]);
        }

        [Fact]
        public void FillsAddUpAndAFilledOrderLeavesTheBook()
        {
            ReplyIntegration ri = Connected();
            string seq = Acknowledged(ri, 3);
            var events = Events(ri);
            // A fill of 1 against 3 ordered leaves 2 unmatched and marks the order partly matched,
            // and the event also carries a separate fill row.
            ri.Received(Packet(S.INFO_MATCHREPLY, seq, Fill("A0001", 1, "00000001")));
            DataRow dr = ri.SeqData[seq];
            Assert.Equal(1, dr["MATCHQTY"]);
            Assert.Equal(2, dr["NOMATCHQTY"]);
            Assert.Equal(R.MATCHEDPART, dr["ORDERSTATUS"]);
            DataRow fill = events[0].ReplyObject.ReplyMatchDr;
            Assert.Equal(1, fill["MATCHQTY"]);
            Assert.Equal(12345m, fill["MATCHPRICE"]);
            Assert.Equal("00000001", fill["MATCHSEQ"]);

            // The second fill brings MATCHQTY to 3, equal to ORDERQTY, so the row leaves
            // OrderReply and SeqData and is kept in DelTmp under tradedate + web code + network
            // id.
            ri.Received(Packet(S.INFO_MATCHREPLY, seq, Fill("A0001", 2, "00000002")));
            Assert.Empty(ri.OrderReply.Rows);
            Assert.Empty(ri.SeqData);
            DataRow stored = ri.DelTmp[DATE + WEB + NET];
            Assert.Equal(3, stored["MATCHQTY"]);
            Assert.Equal(R.MATCHED, stored["ORDERSTATUS"]);
            Assert.Equal(R.MATCHED_CODE, stored["STATUSCODE"]);

            // A late acknowledgement for the filled order is answered from DelTmp and does not
            // book it again.
            ri.Received(Packet(S.INFO_REPLY, seq, Reply("0", "A0001", 3, 0, 3)));
            Assert.Same(stored, events[2].ReplyObject.ReplyDr);
            Assert.Empty(ri.OrderReply.Rows);
        }

        [Fact]
        public void ErrorReplyTakesTheGatewayStatus()
        {
            ReplyIntegration ri = Connected();
            string seq = Order(ri, "0", 3, out byte[] echo);
            ri.Received(echo);
            // An error reply copies the gateway's code into STATUSCODE and its message, padded,
            // into ORDERSTATUS.
            ri.Received(Packet(S.INFO_REPLYERROR, seq, Error("ERR0001", "價格錯誤")));
            DataRow dr = ri.SeqData[seq];
            Assert.Equal("ERR0001", dr["STATUSCODE"]);
            Assert.Equal("價格錯誤", dr["ORDERSTATUS"].ToString().TrimEnd());
            Assert.Equal("15E", dr["RAWSTATUS"]);
        }

        [Fact]
        public void OtherPacketsReachReceivedOther()
        {
            ReplyIntegration ri = Connected();
            byte[] got = null;
            ri.ReceivedOther += b => got = b;
            // Packet type 34 with no body has no handler, so Received passes that same array to
            // ReceivedOther.
            byte[] p = Packet(34, "", null);
            ri.Received(p);
            Assert.Same(p, got);
        }

        [Fact]
        public void EncodedPacketsAreDecodedBeforeTheyApply()
        {
            ReplyIntegration ri = Connected();
            string seq = Order(ri, "0", 3, out byte[] echo);
            ri.Received(echo);
            ri.DataEncode = true;
            byte[] plain = Packet(S.INFO_REPLY, seq, Reply("0", "A0001", 3, 0, 3));
            // Only the first byte stays plain, because the rest of the packet is encrypted as one
            // string.
            byte[] encoded = new[] { plain[0] }.Concat(Function.AESEncrypt(Encoding.ASCII.GetString(plain, 1, plain.Length - 1))).ToArray();
            Assert.NotEqual(plain, encoded);
            // Received returns the decoded packet and applies it as though it had arrived plain.
            Assert.Equal(plain, ri.Received(encoded));
            Assert.Equal(R.ORDERED, ri.SeqData[seq]["ORDERSTATUS"]);
        }

        [Fact]
        public void AddRowBooksOpenOrdersAndClearEmptiesTheBook()
        {
            ReplyIntegration ri = Connected();
            DataRow src = new ReplyIntegration().OrderReply.NewRow();
            src["TRADEDATE"] = DATE; src["ORDERNO"] = "A0007"; src["BROKERID"] = BROKER; src["WEBCODE"] = WEB;
            src["NETWORKID"] = "N0000007"; src["ORDERQTY"] = 5; src["NOMATCHQTY"] = 5; src["STATUSCODE"] = R.ORDERED_CODE;
            ri.AddRow("TXF", src);
            src["NOMATCHQTY"] = 0;
            src["NETWORKID"] = "N0000008";
            // The second source row has no unmatched lots, so AddRow does not book it.
            ri.AddRow("TXF", src);
            Assert.Single(ri.OrderReply.Rows);

            // A fill with an empty seq still reaches the added order through its network id: 5 − 2
            // leaves 3 unmatched.
            ri.Received(Packet(S.INFO_MATCHREPLY, "", Fill("A0007", 2, "00000001", "N0000007")));
            DataRow dr = ri.NetWorkidData[DATE + WEB + "N0000007"];
            Assert.Equal(2, dr["MATCHQTY"]);
            Assert.Equal(3, dr["NOMATCHQTY"]);

            // Clear empties both the table and the network-id lookup.
            ri.Clear();
            Assert.Empty(ri.OrderReply.Rows);
            Assert.Empty(ri.NetWorkidData);
        }

        [Fact]
        public void FillBeforeAcknowledgementIsCountedByIt()
        {
            ReplyIntegration ri = Connected();
            string seq = Order(ri, "0", 5, out byte[] echo);
            ri.Received(echo);
            ri.Received(Packet(S.INFO_MATCHREPLY, seq, Fill("A0001", 2, "00000001")));
            // A fill that arrives before the acknowledgement is still applied to the booked row.
            Assert.Equal("14E", ri.SeqData[seq]["RAWSTATUS"]);
            // The acknowledgement reports 5 unmatched, but the earlier fill of 2 is counted
            // against it, leaving 3 and a partly matched status.
            ri.Received(Packet(S.INFO_REPLY, seq, Reply("0", "A0001", 5, 0, 5)));
            DataRow dr = ri.SeqData[seq];
            Assert.Equal(3, dr["NOMATCHQTY"]);
            Assert.Equal(R.MATCHEDPART, dr["ORDERSTATUS"]);

            string filled = Order(ri, "0", 2, out byte[] echo2, net: "N0000002");
            ri.Received(echo2);
            ri.Received(Packet(S.INFO_MATCHREPLY, filled, Fill("A0002", 2, "00000002", "N0000002")));
            // When an early fill already covers the whole quantity, the acknowledgement completes
            // the order and moves it to DelTmp, leaving only the first order booked.
            ri.Received(Packet(S.INFO_REPLY, filled, Reply("0", "A0002", 2, 0, 2, "N0000002")));
            Assert.Equal(R.MATCHED, ri.DelTmp[DATE + WEB + "N0000002"]["ORDERSTATUS"]);
            Assert.False(ri.SeqData.ContainsKey(filled));
            Assert.False(ri.NetWorkidData.ContainsKey(DATE + WEB + "N0000002"));
            Assert.Single(ri.OrderReply.Rows);
        }

        [Fact]
        public void StatusCodeERRDS48SurvivesAFill()
        {
            ReplyIntegration ri = Connected();
            string seq = Acknowledged(ri, 3);
            ri.Received(Packet(S.INFO_REPLYERROR, seq, Error("ERRDS48", "DS48")));
            // After an ERRDS48 error, a fill still adds to MATCHQTY but keeps that error's status
            // code and message.
            ri.Received(Packet(S.INFO_MATCHREPLY, seq, Fill("A0001", 1, "00000001")));
            DataRow dr = ri.SeqData[seq];
            Assert.Equal(1, dr["MATCHQTY"]);
            Assert.Equal("ERRDS48", dr["STATUSCODE"]);
            Assert.Equal("DS48", dr["ORDERSTATUS"].ToString().TrimEnd());
        }

        [Fact]
        public void ReplyWithBlankPriceIsAnErrorAndChangesNothing()
        {
            ReplyIntegration ri = Connected();
            string seq = Order(ri, "0", 3, out byte[] echo);
            ri.Received(echo);
            var errors = new List<string>();
            ri.Error += errors.Add;
            S.Reply blank = Reply("0", "A0001", 3, 0, 3);
            blank.ORDERPRICE = A("", 14);
            // A blank price raises one error, and the row keeps the values the echo left on it.
            ri.Received(Packet(S.INFO_REPLY, seq, blank));
            Assert.Single(errors);
            DataRow dr = ri.SeqData[seq];
            Assert.Equal(R.START, dr["STATUSCODE"]);
            Assert.Equal("", dr["ORDERNO"]);
            Assert.Equal("1", dr["RAWSTATUS"]);
        }
    }
}

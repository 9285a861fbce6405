using System;
using System.Runtime.InteropServices;
using System.Text;
using BrilaNo;
using com.solnobex.BI;
using Xunit;
using S = com.solnobex.BI.SockClientParserFunction;
using static Tests.Gateway;

namespace Tests
{
    public class ReplyIntegrationTests
    {
        [Fact]
        public void NewOrderPacketReadsBackAndIsBooked()
        {
            ReplyIntegration ri = Connected();
            string seq = Order(ri, "0", 3, out byte[] packet);

            var o = new S.SOLNOBEXOrder();
            ParserStruct<S.SOLNOBEXOrder>.ByteArrayToStructure(packet, ref o);
            Assert.Equal(S.INFO_ORDER, o.Head.HEAD[0]);
            Assert.Equal("123450001", seq);
            Assert.Equal(seq, Encoding.ASCII.GetString(o.Head.OLDSEQ));
            Assert.Equal(seq, Encoding.ASCII.GetString(o.Head.NEWSEQ));
            Assert.Equal("USER01".PadRight(20), Encoding.ASCII.GetString(o.Head.USERID));
            int size = Marshal.SizeOf(typeof(S.Order));
            Assert.Equal(new[] { (byte)(size >> 8), (byte)size }, o.Head.LENGTH);
            Assert.Equal(DATE, Encoding.ASCII.GetString(o.Order.TRADEDATE));
            Assert.Equal("TXFL6".PadRight(20), Encoding.ASCII.GetString(o.Order.COMMODITYID));
            Assert.Equal(NET, Encoding.ASCII.GetString(o.Order.NETWORKID));
            Assert.Equal("3   ", Encoding.ASCII.GetString(o.Order.ORDERQUANTITY));
            Assert.Equal(S.INFO_TAIL, packet[packet.Length - 1]);
            Assert.Equal(50 + size + 1, packet.Length);

            Assert.Equal(ReplyIntegration.START, ri.SeqData[seq]["STATUSCODE"]);
            Assert.Single(ri.OrderReply.Rows);
        }
    }
}

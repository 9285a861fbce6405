/*
 * Defines the byte layout of the gateway's packets and the helpers that turn those layouts into
 * byte arrays and back. A packet is the 50-byte header, whose first byte is one of the INFO_ head
 * constants, then a fixed-width body, then one end byte. Outbound structs become bytes through
 * StructureToByteArray. Inbound bytes go through DecodeData, after which the static readers pick
 * ASCII fields out at fixed offsets. Every field is a byte array of declared width, and the
 * example and tests fill each one with space-padded ASCII of that width.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace com.solnobex.BI
{
    /// <summary>
    /// Wire format of the gateway: head bytes, the fixed-width structs and the helpers that read
    /// the 50-byte header (HEAD 1, MESSAGETIME 9, OLDSEQ 9, NEWSEQ 9, USERID 20, LENGTH 2).
    /// </summary>
    public class SockClientParserFunction
    {
        #region 封包代碼
        /// <summary>
        /// Head of the login packet (CombineConnect).
        /// </summary>
        public const byte INFO_LOGIN = 1;
        /// <summary>
        /// Head of the account registration packet (CombineRegTradeAct).
        /// </summary>
        public const byte INFO_REGTRADEACT = 3;
        /// <summary>
        /// Head of an order and of its echo.
        /// </summary>
        public const byte INFO_ORDER = 11;
        /// <summary>
        /// Head of a signed order and of its echo.
        /// </summary>
        public const byte INFO_CAORDER = 12;
        /// <summary>
        /// Head of an acknowledgement or a reduce/cancel reply.
        /// </summary>
        public const byte INFO_REPLY = 21;
        /// <summary>
        /// Head of a fill.
        /// </summary>
        public const byte INFO_MATCHREPLY = 22;
        /// <summary>
        /// Head of an error reply.
        /// </summary>
        public const byte INFO_REPLYERROR = 23;
        /// <summary>
        /// End byte of every packet.
        /// </summary>
        public const byte INFO_TAIL = 4;
        #endregion

        #region 封包結構
        /// <summary>
        /// Sequential layout with Pack = 1 leaves no padding, so Marshal.SizeOf is the sum of the
        /// SizeConst widths: 1 + 9 + 9 + 9 + 20 + 2 = 50. The field offsets are 0, 1, 10, 19, 28
        /// and 48, which are the offsets that the readers below and getExecType use.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SOLNOBEXHead
        {
            /// <summary>
            /// A one-element array that holds one of the INFO_ head constants.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] HEAD;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)] public byte[] MESSAGETIME;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)] public byte[] OLDSEQ;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)] public byte[] NEWSEQ;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)] public byte[] USERID;
            /// <summary>
            /// The body length in two bytes, high byte first. The packet builders write a 105-byte
            /// Reply body as 0x00 0x69, and the example reads the value back as LENGTH[0] * 256 +
            /// LENGTH[1].
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public byte[] LENGTH;
        }

        /// <summary>
        /// Body of an outbound order. Its widths add up to 128 bytes, and IP is the widest field at
        /// 30.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Order
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] TRADEDATE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public byte[] ORDERTIME;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] PRODUCTKIND;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] EXECTYPE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)] public byte[] BROKERID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public byte[] ORDERNO;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)] public byte[] INVESTORACNO;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] INVESTORFLAG;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)] public byte[] SUBACT;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)] public byte[] COMMODITYID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] BS;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)] public byte[] ORDERPRICE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] ORDERQUANTITY;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] ORDERCONDITION;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] OPENOFFSETFLAG;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] ORDERTYPE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] SOURCECODE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] NETWORKID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public byte[] WEBCODE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)] public byte[] IP;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] ORDERKIND;
        }

        /// <summary>
        /// A whole order packet in one struct: the 50 header bytes, the 128-byte Order and one End
        /// byte, 179 bytes in all. A single StructureToByteArray call therefore yields the complete
        /// packet.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SOLNOBEXOrder
        {
            public SOLNOBEXHead Head;
            public Order Order;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] End;
        }

        /// <summary>
        /// Body of an acknowledgement or reply, 105 bytes. EXECTYPE sits at offset 23, after
        /// NETWORKID 8, PRODUCTKIND 1, INVESTORACNO 7 and SUBACT 7; that is the offset getExecType
        /// looks up. The example fills BEFOREQUANTITY and AFTERQUANTITY with 0 and 3 for a new
        /// order of 3, and with 2 and 0 for the cancel that follows a fill of 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Reply
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] NETWORKID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] PRODUCTKIND;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)] public byte[] INVESTORACNO;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)] public byte[] SUBACT;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] EXECTYPE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public byte[] ORDERNO;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] BS;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)] public byte[] COMMODITYID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] ORDERTYPE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)] public byte[] ORDERPRICE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] ORDERQUANTITY;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] AFTERQUANTITY;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] BEFOREQUANTITY;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] OPENOFFSETFLAG;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] ORDERCONDITION;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)] public byte[] BROKERID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] SOURCECODE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] TRADEDATE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public byte[] ORDERTIME;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public byte[] WEBCODE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] ORDERKIND;
        }

        /// <summary>
        /// Error body, 172 bytes. Its first 16 fields, through BROKERID, match Reply in name, width
        /// and order, so EXECTYPE is at offset 23 here too. After BROKERID the order differs:
        /// SOURCECODE moves after WEBCODE, and STATUSCODE and a 60-byte ORDERSTATUS text are added.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ReplyError
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] NETWORKID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] PRODUCTKIND;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)] public byte[] INVESTORACNO;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)] public byte[] SUBACT;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] EXECTYPE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public byte[] ORDERNO;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] BS;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)] public byte[] COMMODITYID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] ORDERTYPE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)] public byte[] ORDERPRICE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] ORDERQUANTITY;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] AFTERQUANTITY;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] BEFOREQUANTITY;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] OPENOFFSETFLAG;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] ORDERCONDITION;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)] public byte[] BROKERID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] TRADEDATE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public byte[] ORDERTIME;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)] public byte[] STATUSCODE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public byte[] WEBCODE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] SOURCECODE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)] public byte[] ORDERSTATUS;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] ORDERKIND;
        }

        /// <summary>
        /// Fill body, 141 bytes. Besides MATCHPRICE and MATCHQUNTITY it carries two more
        /// side/price/quantity groups. It has no EXECTYPE, and byte 23 of this body lies inside
        /// ORDERNO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MatchReply
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public byte[] MATCHTIME;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] NETWORKID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] PRODUCTKIND;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)] public byte[] BROKERID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)] public byte[] ORDERNO;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)] public byte[] INVESTORACNO;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)] public byte[] SUBACT;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)] public byte[] COMMODITYID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] BS;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] ORDERTYPE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] ORDERCONDITION;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] OPENOFFSETFLAG;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)] public byte[] MATCHPRICE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] MATCHQUNTITY;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] BS1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)] public byte[] MATCHPRICE1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] MATCHQUNTITY1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] BS2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)] public byte[] MATCHPRICE2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] MATCHQUNTITY2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] SEQUENCENO;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] TRADEDATE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public byte[] WEBCODE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public byte[] ORDERKIND;
        }
        #endregion

        #region 封包轉換
        /// <summary>
        /// The marshalled bytes of a struct above.
        /// </summary>
        /// <param name="obj">The struct.</param>
        /// <returns>byte[].</returns>
        public static byte[] StructureToByteArray(object obj)
        {
            // Marshal.SizeOf gives the packed size, for example 50 for a header or 105 for a
            // Reply, and the returned array has exactly that length.
            int rawsize = Marshal.SizeOf(obj);
            byte[] rawdata = new byte[rawsize];
            // StructureToPtr writes only through a pointer, so the struct is first marshalled into
            // unmanaged memory and then copied into the managed array.
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            try
            {
                // false, because the freshly allocated block holds no earlier structure that would
                // need releasing.
                Marshal.StructureToPtr(obj, buffer, false);
                Marshal.Copy(buffer, rawdata, 0, rawsize);
            }
            finally
            {
                // Runs even when marshalling throws, so the unmanaged block is released on every
                // path.
                Marshal.FreeHGlobal(buffer);
            }
            return rawdata;
        }

        /// <summary>
        /// The header's MESSAGETIME as ASCII.
        /// </summary>
        public static string getSOLNOBEXMessageTime(byte[] buffer)
        {
            // Index 1 skips the head byte. A buffer shorter than 10 bytes makes GetString throw
            // ArgumentOutOfRangeException, and bytes above 127 come back as '?'.
            return Encoding.ASCII.GetString(buffer, 1, 9);
        }

        /// <summary>
        /// The header's OLDSEQ as ASCII.
        /// </summary>
        public static string getSOLNOBEXRawDataOldSeq(byte[] buffer)
        {
            // OLDSEQ follows the head (1 byte) and MESSAGETIME (9 bytes), so it starts at 10.
            return Encoding.ASCII.GetString(buffer, 10, 9);
        }

        /// <summary>
        /// The header's NEWSEQ as ASCII.
        /// </summary>
        public static string getSOLNOBEXRawDataNewSeq(byte[] buffer)
        {
            // 19 = 10 + 9. A seq that the test gateway writes as A(seq, 9) comes back with its
            // padding spaces.
            return Encoding.ASCII.GetString(buffer, 19, 9);
        }

        /// <summary>
        /// The EXECTYPE of the Reply body that follows the 50-byte header.
        /// </summary>
        public static string getExecType(byte[] buffer)
        {
            // OffsetOf gives 23, so the byte read is index 73. That index is EXECTYPE in a
            // ReplyError body as well, but in a MatchReply body it falls within ORDERNO.
            return Encoding.ASCII.GetString(buffer, 50 + (int)Marshal.OffsetOf(typeof(Reply), "EXECTYPE"), 1);
        }

        /// <summary>
        /// Decodes an inbound packet: the head byte travels in clear, every byte after it is
        /// decrypted with Function.AESDecrypt. The result has the input's length.
        /// </summary>
        public static byte[] DecodeData(byte[] buffer)
        {
            // The head byte stays out of the cipher input. A zero-length buffer makes this size
            // -1, and the allocation throws OverflowException.
            byte[] body = new byte[buffer.Length - 1];
            Array.Copy(buffer, 1, body, 0, body.Length);
            // Everything after the head, header fields included, is decrypted as one block. On an
            // encrypted packet the readers above therefore get ASCII only from the array this
            // method returns.
            byte[] plain = Function.AESDecrypt(body);
            byte[] result = new byte[buffer.Length];
            result[0] = buffer[0];
            // The copy relies on AESDecrypt keeping the length, as the FunctionTests round trip
            // shows for 11 bytes. A longer plain array makes Array.Copy throw; a shorter one
            // leaves zero bytes at the end.
            Array.Copy(plain, 0, result, 1, plain.Length);
            return result;
        }
        #endregion
    }
}

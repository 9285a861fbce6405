/*
 * Keeps an in-memory book of order rows in the OrderReply DataTable and updates it from packets
 * read off a socket. It also builds the outgoing login, registration, acknowledgement, order and
 * signed-order packets. Received decodes a packet when DataEncode is set and dispatches on its
 * first byte. Each parser finds its row through dictionaries keyed by sequence, by trade date plus
 * web code plus network id, or by broker id plus order number. Every event appends a code to
 * RAWSTATUS, and an acknowledged row with nothing unmatched is retired into DelTmp. Combine needs
 * the five-character sequence prefix that Received takes from a head-2 packet.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text;
using BrilaNo;

namespace com.solnobex.BI
{
    /// <summary>
    /// A replyIntegration. 解析回報資訊
    /// </summary>
    public class ReplyIntegration
    {
        #region 定義變數(常數)
        /// <summary>
        /// The mdate format
        /// </summary>
        private const string MDATE_FORMAT = "yyyy/MM/dd HH:mm:ss.fff";
        /// <summary>
        /// The start
        /// </summary>
        public const string START = "STAR";
        /// <summary>
        /// The oRDERING
        /// </summary>
        public const string ORDERING = "委託中";//Initialized
        /// <summary>
        /// The oRDERINGCANCEL
        /// </summary>
        public const string ORDERINGCANCEL = "取消中";//Initialized
        /// <summary>
        /// The oRDERINGDEL
        /// </summary>
        public const string ORDERINGDEL = "減量中";//Initialized

        /// <summary>
        /// The oRDERINGCHANGE
        /// </summary>
        public const string ORDERINGCHANGE = "改價中";//Initialized



        /// <summary>
        /// The oRDERED
        /// </summary>
        public const string ORDERED = "委託成功";
        /// <summary>
        /// The oRDEREDCANCEL
        /// </summary>
        public const string ORDEREDCANCEL = "取消成功";
        /// <summary>
        /// The oRDEREDDEL
        /// </summary>
        public const string ORDEREDDEL = "減量成功";
        /// <summary>
        /// The oRDEREDCHANGE
        /// </summary>
        public const string ORDEREDCHANGE = "改價成功";


        /// <summary>
        /// The mATCHED
        /// </summary>
        public const string MATCHED = "完全成交"; 
        /// <summary>
        /// The mATCHEDPART
        /// </summary>
        public const string MATCHEDPART = "部份成交";
        /// <summary>
        /// The oRDERE d_ code
        /// </summary>
        public const string ORDERED_CODE = "0000";
        /// <summary>
        /// The oRDEREDCANCE l_ code
        /// </summary>
        public const string ORDEREDCANCEL_CODE = "0002";
        /// <summary>
        /// The oRDEREDDE l_ code
        /// </summary>
        public const string ORDEREDDEL_CODE = "0001";
        /// <summary>
        /// The oRDEREDCHANG e_ code
        /// </summary>
        public const string ORDEREDCHANGE_CODE = "0006";
        /// <summary>
        /// The mATCHE d_ code
        /// </summary>
        public const string MATCHED_CODE = "0004";
        /// <summary>
        /// The mATCHEDPAR t_ code
        /// </summary>
        public const string MATCHEDPART_CODE = "0003";

        /// <summary>
        /// The e RR1
        /// </summary>
        public const string ERR1 = "委託傳送失敗";
        /// <summary>
        /// The e R r1_ code
        /// </summary>
        public const string ERR1_CODE = "ERR1";
        /// <summary>
        /// The e RR3
        /// </summary>
        public const string ERR3 = "驗章失敗";
        /// <summary>
        /// The e R r3_ code
        /// </summary>
        public const string ERR3_CODE = "ERR3";
        /// <summary>
        /// The e RR2
        /// </summary>
        public const string ERR2 = "尚未開盤,委託傳送失敗";
        /// <summary>
        /// The e R r2_ code
        /// </summary>
        public const string ERR2_CODE = "ERR2";
        /// <summary>
        /// The e RR5
        /// </summary>
        public const string ERR5 = "已收盤,委託傳送失敗";
        /// <summary>
        /// The e R r5_ code
        /// </summary>
        public const string ERR5_CODE = "ERR5";


        /// <summary>
        /// The r000
        /// </summary>
        public const string R000 = "預約中";
        /// <summary>
        /// The r000_ code
        /// </summary>
        public const string R000_CODE = "R000";
        /// <summary>
        /// The r001
        /// </summary>
        public const string R001 = "預約單減量成功";
        /// <summary>
        /// The r001_ code
        /// </summary>
        public const string R001_CODE = "R001"; 
        /// <summary>
        /// The r002
        /// </summary>
        public const string R002 = "預約單刪單成功";
        /// <summary>
        /// The r002_ code
        /// </summary>
        public const string R002_CODE = "R002";
        /// <summary>
        /// The r006
        /// </summary>
        public const string R006 = "預約單改價成功";
        /// <summary>
        /// The r006_ code
        /// </summary>
        public const string R006_CODE = "R006";
        /// <summary>
        /// The r009
        /// </summary>
        public const string R009 = "委託已送出";
        /// <summary>
        /// The r009_ code
        /// </summary>
        public const string R009_CODE = "R009";
        #endregion


        #region 定義變數
        /// <summary>
        /// The _ tradedate
        /// </summary>
        private string _Tradedate = "";

        /// <summary>
        /// The _ delete order.減量以上
        /// </summary>
        private Dictionary<string, DataRow> _DelTmp;
        /// <summary>
        /// The _ sequence data
        /// </summary>
        private Dictionary<string, DataRow> _SeqData;
        /// <summary>
        /// The _ order no data
        /// </summary>
        private Dictionary<string, DataRow> _OrderNoData;
        /// <summary>
        /// The _ network data
        /// </summary>
        private Dictionary<string, DataRow> _NetWorkidData;


        /// <summary>
        /// The _ order reply
        /// </summary>
        private DataTable _OrderReply;

        /// <summary>
        /// The _ order reply detail
        /// </summary>
        private DataTable _OrderReplyDetail;

        /// <summary>
        /// The _ match detail reply
        /// </summary>
        private DataTable _MatchDetailReply;
        /// <summary>
        /// The _ error mapping
        /// </summary>
        private DataTable _ErrorMapping;
        /// <summary>
        /// The _ account data
        /// </summary>
        private DataTable _AccountData;

        /// <summary>
        /// The _ data encode
        /// </summary>
        private bool _DataEncode = false;
        /// <summary>
        /// The order current serial
        /// </summary>
        private int OrderCurrentSerial = 0;
        /// <summary>
        /// The _ user identifier
        /// </summary>
        private string _UserID = "";
        /// <summary>
        /// The _ seq
        /// </summary>
        private string _seq = "";
        #endregion       

        #region 建構函數
        /// <summary>
        /// Initializes a new instance of the <see cref="ReplyIntegration"/> class.
        /// </summary>
        public ReplyIntegration()
        {
            // The three DataTables are created before anything else because AddRow, Clear, Combine
            // and the reply parsers all lock on the _OrderReply object, and a lock on a null
            // reference throws. ErrorMapping and AccountData are not created here; they stay null
            // until a caller assigns them.
            initializedOrderReplyData();
            initializedOrderReplyDetailData();
            initializedMatchDetailReplyData();

            // _DelTmp holds detached snapshots of rows retired from the book, so a late packet for
            // a finished order can still be answered. The other three map keys to live OrderReply
            // rows and must stay in step with the table. That is why each retirement removes the
            // sequence entry and the key entry before it removes the row.
            _DelTmp = new Dictionary<string, DataRow>();
            _SeqData = new Dictionary<string, DataRow>();
            _OrderNoData = new Dictionary<string, DataRow>();
            _NetWorkidData = new Dictionary<string, DataRow>();
        }
        /// <summary>
        /// Finalizes an instance of the <see cref="ReplyIntegration"/> class.
        /// </summary>
        ~ReplyIntegration()
        {
            // Dispose ends with GC.SuppressFinalize, so after an explicit Dispose this finalizer
            // does not run. When it does run, it only empties the dictionaries.
            Dispose();
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Only the four dictionaries are emptied. Unlike Clear, this leaves the OrderReply
            // rows in the table, so they can still be read afterwards. No parser will reach them
            // through the indexes, and replies for them are handled as if the order were unknown.
            _DelTmp.Clear();
            _SeqData.Clear();
            _OrderNoData.Clear();
            _NetWorkidData.Clear();
            // Tells the runtime that the finalizer need not run for this object, whether Dispose
            // was called directly or from the finalizer.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // Takes the same lock as every parser and Combine, so a reset cannot land in the
            // middle of a packet being applied. The indexes and the table are emptied together so
            // no dictionary is left pointing at a removed row. DelTmp is emptied as well, so
            // packets for orders retired before the reset are no longer recognised as retired.
            // OrderReplyDetail and MatchDetailReply are not touched.
            lock (_OrderReply)
            {
                _DelTmp.Clear();
                _SeqData.Clear();
                _OrderNoData.Clear();
                _NetWorkidData.Clear();
                // OrderReply returns _OrderReply, so this clears the very table locked above.
                OrderReply.Rows.Clear();
            }
        }
        /// <summary>
        /// Adds the row.
        /// </summary>
        /// <param name="FutureID">The future identifier.</param>
        /// <param name="Srcdr">The srcdr.</param>
        public void AddRow(string FutureID, DataRow Srcdr)
        {
            // Seeds the live book from a row of another table that has the same column names. It
            // takes the same lock as the parsers, so a seeded row and a packet for it cannot
            // interleave. There is no try/catch here, so any exception reaches the caller.
            lock (_OrderReply)
            {
                // Rows with nothing unmatched are skipped, so only open orders enter the book. The
                // (int) cast unboxes, so Srcdr's NOMATCHQTY must hold an Int32; a DBNull, a long
                // or a string throws InvalidCastException.
                if ((int)Srcdr["NOMATCHQTY"] > 0)
                {
                    // Each value is copied as a string, and the typed columns convert it on
                    // assignment, for example "10" into the int ORDERQTY column; text that does
                    // not convert throws. ORDERSTATUS, ORDERTYPE, ORDERKIND, IP, MULTIPLENAME and
                    // RAWSTATUS are not copied. RAWSTATUS therefore stays DBNull, reads as an
                    // empty string, and the seeded row carries no "2" until a reply appends one.
                    DataRow dr = _OrderReply.NewRow();

                    dr["TRADEDATE"] = Srcdr["TRADEDATE"].ToString();
                    dr["ORDERNO"] = Srcdr["ORDERNO"].ToString();
                    dr["ORDERTIME"] = Srcdr["ORDERTIME"].ToString();
                    dr["BROKERID"] = Srcdr["BROKERID"].ToString();
                    dr["INVESTORACNO"] = Srcdr["INVESTORACNO"].ToString();
                    dr["SUBACT"] = Srcdr["SUBACT"].ToString();
                    dr["BS"] = Srcdr["BS"].ToString();
                    dr["PRODUCTID"] = Srcdr["PRODUCTID"].ToString();
                    dr["ORDERPRICE"] = Srcdr["ORDERPRICE"].ToString();
                    dr["ORDERQTY"] = Srcdr["ORDERQTY"].ToString();
                    dr["MATCHQTY"] = Srcdr["MATCHQTY"].ToString();
                    dr["NOMATCHQTY"] = Srcdr["NOMATCHQTY"].ToString();
                    dr["DELQTY"] = Srcdr["DELQTY"].ToString();
                    dr["STATUSCODE"] = Srcdr["STATUSCODE"].ToString();
                    dr["NETWORKID"] = Srcdr["NETWORKID"].ToString();
                    dr["WEBCODE"] = Srcdr["WEBCODE"].ToString();
                    dr["PRODUCTKIND"] = Srcdr["PRODUCTKIND"].ToString();
                    dr["OPENOFFSETFLAG"] = Srcdr["OPENOFFSETFLAG"].ToString();
                    dr["ORDERCONDITION"] = Srcdr["ORDERCONDITION"].ToString();
                    dr["MDATE"] = Srcdr["MDATE"].ToString();
                    dr["SEQ"] = Srcdr["SEQ"].ToString();
                    dr["MULTIPLEKIND"] = Srcdr["MULTIPLEKIND"].ToString();
                    dr["SOURCECODE"] = Srcdr["SOURCECODE"].ToString();
                    // The row goes into the table before any index entry is made. Rows.Add checks
                    // the primary key over SEQ, BROKERID, ORDERNO, NETWORKID and WEBCODE. Seeding
                    // a second row with the same five values throws ConstraintException to the
                    // caller, and that second row is not indexed.
                    _OrderReply.Rows.Add(dr);
                    // This is the routing rule used throughout the class. A row whose WEBCODE is
                    // not "LIV" and whose NETWORKID is not "00000000" is found by TRADEDATE +
                    // WEBCODE + NETWORKID; any other row is found by BROKERID + ORDERNO. The parts
                    // are joined with no separator, so TRADEDATE "D1", WEBCODE "W01" and NETWORKID
                    // "N7" give the key "D1W01N7".
                    if (dr["WEBCODE"].ToString() != "LIV" && dr["NETWORKID"].ToString() != "00000000")
                    {
                        // Only network-routed rows get a sequence entry here, and only when SEQ
                        // holds more than spaces. The key is trimmed to match the trimmed
                        // sequences the parsers look up. The indexer, unlike Add, replaces an
                        // existing entry instead of throwing.
                        if (Srcdr["SEQ"].ToString().Trim() != "") _SeqData[Srcdr["SEQ"].ToString().Trim()] = dr;
                        _NetWorkidData[dr["TRADEDATE"].ToString() + dr["WEBCODE"].ToString() + dr["NETWORKID"].ToString()] = dr;
                    }
                    else
                    {
                        // Rows routed this way get no sequence entry, so the parsers reach them
                        // only through the BROKERID + ORDERNO lookup.
                        _OrderNoData[dr["BROKERID"].ToString() + dr["ORDERNO"].ToString()] = dr;
                    }

                }
            }
        }
        /// <summary>
        /// initializeds the order reply data.
        /// </summary>
        private void initializedOrderReplyData()
        {
            // Builds the live book's schema. ORDERPRICE is decimal, and ORDERQTY, MATCHQTY,
            // NOMATCHQTY and DELQTY are int. The parsers unbox those four quantities with (int)
            // casts, so changing any of these column types breaks the parsers at run time rather
            // than at compile time.
            _OrderReply = new DataTable("OrderReply");
            _OrderReply.Columns.Add("TRADEDATE", typeof(string));
            _OrderReply.Columns.Add("ORDERNO", typeof(string));
            _OrderReply.Columns.Add("ORDERTIME", typeof(string));
            _OrderReply.Columns.Add("BROKERID", typeof(string));
            _OrderReply.Columns.Add("INVESTORACNO", typeof(string));
            _OrderReply.Columns.Add("SUBACT", typeof(string));
            _OrderReply.Columns.Add("BS", typeof(string));
            _OrderReply.Columns.Add("PRODUCTID", typeof(string));
            _OrderReply.Columns.Add("ORDERPRICE", typeof(decimal));
            _OrderReply.Columns.Add("ORDERQTY", typeof(int));
            _OrderReply.Columns.Add("MATCHQTY", typeof(int));
            _OrderReply.Columns.Add("NOMATCHQTY", typeof(int));
            _OrderReply.Columns.Add("DELQTY", typeof(int));
            _OrderReply.Columns.Add("STATUSCODE", typeof(string));
            _OrderReply.Columns.Add("ORDERSTATUS", typeof(string));
            _OrderReply.Columns.Add("NETWORKID", typeof(string));
            _OrderReply.Columns.Add("WEBCODE", typeof(string));
            _OrderReply.Columns.Add("PRODUCTKIND", typeof(string));
            _OrderReply.Columns.Add("OPENOFFSETFLAG", typeof(string));
            _OrderReply.Columns.Add("ORDERCONDITION", typeof(string));
            _OrderReply.Columns.Add("ORDERTYPE", typeof(string));
            _OrderReply.Columns.Add("MDATE", typeof(string));
            _OrderReply.Columns.Add("SEQ", typeof(string));
            _OrderReply.Columns.Add("MULTIPLEKIND", typeof(string));
            _OrderReply.Columns.Add("MULTIPLENAME", typeof(string));
            _OrderReply.Columns.Add("SOURCECODE", typeof(string));
            _OrderReply.Columns.Add("ORDERKIND", typeof(string));
            _OrderReply.Columns.Add("IP", typeof(string));
            // RAWSTATUS is the row's event history. It holds "1" after a send or an order echo,
            // then gains "2" when ReceivedReply applies a reply, "3" for a reduce or cancel reply,
            // "4" for a fill and "5" for an error reply. An "E" follows a 3, 4 or 5 that arrived
            // before any "2". The column has no default, so it starts as DBNull and the first
            // append yields just the appended code.
            _OrderReply.Columns.Add("RAWSTATUS", typeof(string));

            // Zero defaults let the (int) casts work on rows that never set a quantity. A row
            // created from a match reply, for example, has ORDERQTY 0 instead of DBNull, which an
            // (int) cast cannot unbox.
            _OrderReply.Columns["ORDERPRICE"].DefaultValue = 0;
            _OrderReply.Columns["ORDERQTY"].DefaultValue = 0;
            _OrderReply.Columns["MATCHQTY"].DefaultValue = 0;
            _OrderReply.Columns["NOMATCHQTY"].DefaultValue = 0;
            _OrderReply.Columns["DELQTY"].DefaultValue = 0;
            // These four columns, together with WEBCODE, form the primary key, and ADO.NET makes
            // primary key columns refuse DBNull. The empty-string defaults let a row that never
            // sets, say, ORDERNO still be added.
            _OrderReply.Columns["SEQ"].DefaultValue = "";
            _OrderReply.Columns["BROKERID"].DefaultValue = "";
            _OrderReply.Columns["ORDERNO"].DefaultValue = "";
            _OrderReply.Columns["NETWORKID"].DefaultValue = "";
            // Rows.Add throws ConstraintException when all five values equal those of a row
            // already in the table. Rows that differ in any one of them, even only in SEQ, are
            // accepted as separate rows.
            DataColumn[] PrimaryKeyColumn = new DataColumn[]{_OrderReply.Columns["SEQ"],_OrderReply.Columns["BROKERID"],
                _OrderReply.Columns["ORDERNO"],_OrderReply.Columns["NETWORKID"],_OrderReply.Columns["WEBCODE"]};
            _OrderReply.PrimaryKey = PrimaryKeyColumn;
            // Key comparisons in the table are case-sensitive, so "abc" and "ABC" in ORDERNO are
            // different keys. This is consistent with the case-sensitive default comparer of the
            // string-keyed dictionaries.
            _OrderReply.CaseSensitive = true;
        }
        /// <summary>
        /// initializeds the order reply detail data.
        /// </summary>
        private void initializedOrderReplyDetailData()
        {
            // Schema for the rows that ReceivedCAOrder writes, one per CA order echo. With no
            // primary key, every echo adds a row, even an identical one. No method in this class
            // removes these rows, and Clear leaves this table alone.
            _OrderReplyDetail = new DataTable("OrderReplyDetail");
            _OrderReplyDetail.Columns.Add("ORDERDATE", typeof(string));
            _OrderReplyDetail.Columns.Add("TRADEDATE", typeof(string));
            _OrderReplyDetail.Columns.Add("EXECTYPE", typeof(string));
            _OrderReplyDetail.Columns.Add("ORDERNO", typeof(string));
            _OrderReplyDetail.Columns.Add("ORDERTIME", typeof(string));
            _OrderReplyDetail.Columns.Add("BROKERID", typeof(string));
            _OrderReplyDetail.Columns.Add("INVESTORACNO", typeof(string));
            _OrderReplyDetail.Columns.Add("SUBACT", typeof(string));
            _OrderReplyDetail.Columns.Add("BS", typeof(string));
            _OrderReplyDetail.Columns.Add("PRODUCTID", typeof(string));
            _OrderReplyDetail.Columns.Add("ORDERPRICE", typeof(decimal));
            _OrderReplyDetail.Columns.Add("ORDERQTY", typeof(int));
            _OrderReplyDetail.Columns.Add("STATUSCODE", typeof(string));
            _OrderReplyDetail.Columns.Add("OPENOFFSETFLAG", typeof(string));
            _OrderReplyDetail.Columns.Add("ORDERCONDITION", typeof(string));
            _OrderReplyDetail.Columns.Add("ORDERTYPE", typeof(string));
            _OrderReplyDetail.Columns.Add("MDATE", typeof(string));

            _OrderReplyDetail.Columns.Add("SOURCECODE", typeof(string));
            _OrderReplyDetail.Columns.Add("ORDERKIND", typeof(string));
            _OrderReplyDetail.Columns.Add("WEBCODE", typeof(string));
            _OrderReplyDetail.Columns.Add("NETWORKID", typeof(string));
            _OrderReplyDetail.Columns.Add("PRODUCTKIND", typeof(string));


            _OrderReplyDetail.Columns.Add("IP", typeof(string));
            // Same zero and empty defaults as OrderReply, so a row that skips these columns still
            // has typed values.
            _OrderReplyDetail.Columns["ORDERPRICE"].DefaultValue = 0;
            _OrderReplyDetail.Columns["ORDERQTY"].DefaultValue = 0;
            _OrderReplyDetail.Columns["BROKERID"].DefaultValue = "";
            _OrderReplyDetail.Columns["ORDERNO"].DefaultValue = "";
            _OrderReplyDetail.Columns["NETWORKID"].DefaultValue = "";
            _OrderReplyDetail.CaseSensitive = true;
        }
        /// <summary>
        /// initializeds the match detail reply data.
        /// </summary>
        private void initializedMatchDetailReplyData()
        {
            // Schema of the per-fill rows that ReceivedMatchReply hands back through ReplyObject.
            // The numbered groups (BS1, PRODUCTID1, MATCHPRICE1, MATCHQTY1 and the same with 2)
            // take their values from the packet's numbered fields and from the two product ids
            // that Function.getMultipleProductID returns.
            _MatchDetailReply = new DataTable("MATCHDETAILREPLY");
            _MatchDetailReply.Columns.Add("INVESTORACNO", typeof(string));
            _MatchDetailReply.Columns.Add("SUBACT", typeof(string));
            _MatchDetailReply.Columns.Add("ORDERNO", typeof(string));
            _MatchDetailReply.Columns.Add("TRADEDATE", typeof(string));
            _MatchDetailReply.Columns.Add("MATCHTIME", typeof(string));
            _MatchDetailReply.Columns.Add("BS", typeof(string));
            _MatchDetailReply.Columns.Add("PRODUCTID", typeof(string));
            _MatchDetailReply.Columns.Add("MATCHPRICE", typeof(decimal));
            _MatchDetailReply.Columns.Add("MATCHQTY", typeof(int));
            _MatchDetailReply.Columns.Add("NETWORKID", typeof(string));
            _MatchDetailReply.Columns.Add("WEBCODE", typeof(string));
            _MatchDetailReply.Columns.Add("PRODUCTKIND", typeof(string));
            _MatchDetailReply.Columns.Add("OPENOFFSETFLAG", typeof(string));
            _MatchDetailReply.Columns.Add("MATCHSEQ", typeof(string));
            _MatchDetailReply.Columns.Add("MDATE", typeof(string));
            _MatchDetailReply.Columns.Add("BS1", typeof(string));
            _MatchDetailReply.Columns.Add("PRODUCTID1", typeof(string));
            _MatchDetailReply.Columns.Add("MATCHPRICE1", typeof(decimal));
            _MatchDetailReply.Columns.Add("MATCHQTY1", typeof(int));
            _MatchDetailReply.Columns.Add("BS2", typeof(string));
            _MatchDetailReply.Columns.Add("PRODUCTID2", typeof(string));
            _MatchDetailReply.Columns.Add("MATCHPRICE2", typeof(decimal));
            _MatchDetailReply.Columns.Add("MATCHQTY2", typeof(int));
            _MatchDetailReply.Columns.Add("MULTIPLEKIND", typeof(string));
            _MatchDetailReply.Columns.Add("MULTIPLENAME", typeof(string));
            _MatchDetailReply.Columns.Add("BROKERID", typeof(string));
            _MatchDetailReply.Columns.Add("ORDERKIND", typeof(string));

            // Rows.Add checks this key only against rows present at that moment.
            // ReceivedMatchReply removes its row right after copying it, so the table is normally
            // empty when the next fill is added.
            DataColumn[] PrimaryKeyColumn = new DataColumn[] { _MatchDetailReply.Columns["BROKERID"], _MatchDetailReply.Columns["ORDERNO"], _MatchDetailReply.Columns["MATCHSEQ"], _MatchDetailReply.Columns["NETWORKID"], _MatchDetailReply.Columns["WEBCODE"] };//NetWorkID 尚無資料
            _MatchDetailReply.PrimaryKey = PrimaryKeyColumn;
            _MatchDetailReply.CaseSensitive = true;
        }



        #endregion
        /// <summary>
        /// Gets or sets the tradedate.
        /// </summary>
        /// <value>
        /// The tradedate.
        /// </value>
        public string Tradedate
        {
            // Tradedate is written unpadded into the TRADEDATE field of each order. Combine also
            // uses it as the date part of network-id keys when it looks up a row to reduce, cancel
            // or reprice, so it must equal the TRADEDATE text the replies carry or those lookups
            // miss. It starts as an empty string.
            get { return _Tradedate; }
            set { _Tradedate = value; }
        }
        /// <summary>
        /// Gets or sets the delete order.
        /// </summary>
        /// <value>
        /// The delete order.
        /// </value>
        public Dictionary<string, DataRow> DelTmp
        {
            // Returns the live dictionary of retired-row snapshots that the parsers read and write
            // under the lock on OrderReply. The setter swaps in another dictionary; a null one
            // makes the next ContainsKey in a parser throw, which that parser catches and reports
            // through Error.
            get { return _DelTmp; }
            set { _DelTmp = value; }
        }       
        /// <summary>
        /// Gets or sets the sequence data.
        /// </summary>
        /// <value>
        /// The sequence data.
        /// </value>
        public Dictionary<string, DataRow> SeqData
        {
            // Like DelTmp, this is the live instance. The parsers index it by trimmed sequence
            // strings and both read and remove entries in it.
            get { return _SeqData; }
            set { _SeqData = value; }
        }
        /// <summary>
        /// Gets or sets the order no data.
        /// </summary>
        /// <value>
        /// The order no data.
        /// </value>
        public Dictionary<string, DataRow> OrderNoData
        {
            // Keys are BROKERID + ORDERNO joined with no separator, for rows that the routing rule
            // does not send to NetWorkidData.
            get { return _OrderNoData; }
            set { _OrderNoData = value; }
        }
        /// <summary>
        /// Gets or sets the network identifier data.
        /// </summary>
        /// <value>
        /// The network identifier data.
        /// </value>
        public Dictionary<string, DataRow> NetWorkidData
        {
            // Keys are TRADEDATE + WEBCODE + NETWORKID joined with no separator, for rows whose
            // WEBCODE is not "LIV" and whose NETWORKID is not "00000000".
            get { return _NetWorkidData; }
            set { _NetWorkidData = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [data encode].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [data encode]; otherwise, <c>false</c>.
        /// </value>
        public bool DataEncode
        {
            // When true, Received passes each incoming buffer through
            // SockClientParserFunction.DecodeData before reading it and returns the decoded
            // buffer. None of the Combine methods encode what they build.
            get { return _DataEncode; }
            set { _DataEncode = value; }
        }
        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        /// <value>
        /// The user identifier.
        /// </value>
        public string UserID
        {
            // Padded to 20 ASCII characters into the USERID field of every outgoing head. PadRight
            // never shortens a string, so a longer id yields a longer byte array for that field.
            get { return _UserID; }
            set { _UserID = value; }
        }
        /// <summary>
        /// Gets or sets the order reply.
        /// </summary>
        /// <value>
        /// The order reply.
        /// </value>
        public DataTable OrderReply
        {
            // The setter also replaces the object that every lock (_OrderReply) in this class
            // locks on. Calls that began before a swap and calls that begin after it therefore do
            // not exclude each other.
            get { return _OrderReply; }
            set { _OrderReply = value; }
        }
        /// <summary>
        /// Gets or sets the order reply detail.
        /// </summary>
        /// <value>
        /// The order reply detail.
        /// </value>
        public DataTable OrderReplyDetail
        {
            // ReceivedCAOrder locks on this table's object, not on OrderReply, so CA echoes and
            // book updates do not wait for each other.
            get { return _OrderReplyDetail; }
            set { _OrderReplyDetail = value; }
        }
        /// <summary>
        /// Gets or sets the match detail reply.
        /// </summary>
        /// <value>
        /// The match detail reply.
        /// </value>
        public DataTable MatchDetailReply
        {
            // Between calls this table is normally empty, because ReceivedMatchReply removes each
            // row it adds. Its data reaches callers only through ReplyObject.ReplyMatchDr.
            get { return _MatchDetailReply; }
            set { _MatchDetailReply = value; }
        }
        /// <summary>
        /// Gets or sets the error mapping.
        /// </summary>
        /// <value>
        /// The error mapping.
        /// </value>
        public DataTable ErrorMapping
        {
            get { return _ErrorMapping; }
            set { _ErrorMapping = value; }
        }
        /// <summary>
        /// Gets or sets the account data.
        /// </summary>
        /// <value>
        /// The account data.
        /// </value>
        public DataTable AccountData
        {
            get { return _AccountData; }
            set { _AccountData = value; }
        }

        /// <summary>
        /// Occurs when [received other].
        /// </summary>
        public event ReceiveOtherEventHandler ReceivedOther
        {
            // The add and remove accessors write into internal delegate fields, which the private
            // on... helpers invoke directly. ReceivedOther is raised only for packets whose first
            // byte is 34, and it receives the whole buffer after any decoding.
            add { ReceiveOtherHandler += value; }
            remove { ReceiveOtherHandler -= value; }
        }
        /// <summary>
        /// Occurs when [received return].
        /// </summary>
        public event ReceivedReturnEventHandler ReceivedReturn
        {
            // Raised for a head-2 packet and once for each parsed packet, with a ReceivedAcion
            // naming the parser that ran and the ReplyObject it built. A parser that caught an
            // error still reports its partly filled ReplyObject here.
            add { ReceivedReturnHandler += value; }
            remove { ReceivedReturnHandler -= value; }
        }
        /// <summary>
        /// Occurs when [database update row].
        /// </summary>
        public event DbUpateRowEventHandler DbUpateRow
        {
            // Raised only by ReceivedReply for a reprice ("M") and by ReceivedErrorReply, when the
            // packet belongs to an order already retired into DelTmp. The argument is the updated
            // snapshot, not a row of the table.
            add { DbUpateRowHandler += value; }
            remove { DbUpateRowHandler -= value; }
        }
        /// <summary>
        /// Occurs when [error].
        /// </summary>
        public event ErrorEventHandler Error
        {
            // Receives the exception's stack trace immediately followed by its message, with no
            // separator, from every catch block in the class.
            add { ErrorHandler += value; }
            remove { ErrorHandler -= value; }
        }
        /// <summary>
        /// The receive other handler
        /// </summary>
        internal ReceiveOtherEventHandler ReceiveOtherHandler;
        /// <summary>
        /// The received return handler
        /// </summary>
        internal ReceivedReturnEventHandler ReceivedReturnHandler;
        /// <summary>
        /// The database upate row handler
        /// </summary>
        internal DbUpateRowEventHandler DbUpateRowHandler;
        /// <summary>
        /// The error handler
        /// </summary>
        internal ErrorEventHandler ErrorHandler;

        /// <summary>
        /// Handles a row that must be written back.
        /// </summary>
        /// <param name="dr">The row.</param>
        public delegate void DbUpateRowEventHandler(DataRow dr);
        /// <summary>
        /// Handles an error message.
        /// </summary>
        /// <param name="msg">The message.</param>
        public delegate void ErrorEventHandler(string msg);
        /// <summary>
        /// Handles a packet of another kind.
        /// </summary>
        /// <param name="b">The packet.</param>
        public delegate void ReceiveOtherEventHandler(byte[] b);

        #region 解析封包並回傳得到的資訊

        /// <summary>
        /// Receiveds the specified buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <returns>byte[].</returns>
        public byte[] Received(byte[] buffer)
        {
            // All work for a packet sits in one try block. A bad packet is reported through Error,
            // and the method still returns the buffer instead of throwing to the code that read
            // it.
            try
            {
                // Decoding replaces the local buffer, so every reader below, and the return value,
                // see the decoded bytes.
                if (_DataEncode)
                {
                    buffer = SockClientParserFunction.DecodeData(buffer);
                }
                // The header values are read before dispatch, even for packet kinds that ignore
                // them. If one of these reads throws, the packet is reported through Error and no
                // event is raised.
                string seq = SockClientParserFunction.getSOLNOBEXRawDataOldSeq(buffer);
                string newSeq = SockClientParserFunction.getSOLNOBEXRawDataNewSeq(buffer);
                string solnoBexMessageTime = SockClientParserFunction.getSOLNOBEXMessageTime(buffer);

                // Dispatch uses the first byte only. A value that matches no case is ignored
                // without any event.
                switch (buffer[0])
                {
                    // Byte 34 is passed unparsed to ReceivedOther subscribers; the book is not
                    // touched.
                    case 34:
                        if (ReceiveOtherHandler != null) ReceiveOtherHandler(buffer);
                        break;
                    // Byte 19 is the head that CombineAck uses, and INFO_LOGIN the head that
                    // CombineConnect uses. Both are dropped here without an event.
                    case 19:
                        break;
                    case SockClientParserFunction.INFO_LOGIN:
                        break;
                    // Byte 2 is the head that CombineConnected sends. The first five characters of
                    // the new sequence become the prefix that Combine requires and that CombineAck
                    // echoes. A new sequence shorter than five characters makes Substring throw,
                    // so the prefix keeps its old value and no connected event is raised.
                    case 2:
                        this._seq = newSeq.Substring(0, 5);
                        onReceivedReturn(ReceivedAcion.ReceivedConnected, new ReplyObject());
                        break;
                    // CA order echoes only add a row to OrderReplyDetail and never change the live
                    // book.
                    case SockClientParserFunction.INFO_CAORDER: //CA專用
                        onReceivedReturn(ReceivedAcion.ReceivedCAOrder, ReceivedCAOrder(seq, newSeq, solnoBexMessageTime, buffer));
                        break;
                    // An order echo may create or update a live row, as ReceivedOrder decides.
                    case SockClientParserFunction.INFO_ORDER: //送出
                        onReceivedReturn(ReceivedAcion.ReceivedOrder, ReceivedOrder(seq, newSeq, solnoBexMessageTime, buffer));
                        break;
                    case SockClientParserFunction.INFO_REPLY:
                        // Execution types "4" and "5", which Combine marks as ORDERINGCANCEL and
                        // ORDERINGDEL, go to ReceivedDeleteReply, which adjusts DELQTY. Every
                        // other type, including "0" and "M", goes to ReceivedReply.
                        string execType = SockClientParserFunction.getExecType(buffer);
                        switch (execType)
                        {
                            case "4":
                            case "5":
                                onReceivedReturn(ReceivedAcion.ReceivedDeleteReply, ReceivedDeleteReply(seq, newSeq, solnoBexMessageTime, buffer));
                                break;
                            default:
                                onReceivedReturn(ReceivedAcion.ReceivedReply, ReceivedReply(seq, newSeq, solnoBexMessageTime, buffer));
                                break;
                        }
                        break;
                    case SockClientParserFunction.INFO_MATCHREPLY:
                        // A fill updates the order row and also yields a detail row in
                        // ReplyObject.ReplyMatchDr.
                        onReceivedReturn(ReceivedAcion.ReceivedMatchReply, ReceivedMatchReply(seq, newSeq, solnoBexMessageTime, buffer));
                        break;
                    case SockClientParserFunction.INFO_REPLYERROR:
                        // An error reply takes its status code and text from the packet itself.
                        onReceivedReturn(ReceivedAcion.ReceivedErrorReply, ReceivedErrorReply(seq, newSeq, solnoBexMessageTime, buffer));
                        break;
                }
            }
            catch (Exception ex)
            {
                // The five parsers catch their own exceptions, so errors arriving here come from
                // decoding, the header reads, the head-2 branch, the execution-type read, or a
                // ReceivedReturn or ReceivedOther subscriber.
                onError(ex.StackTrace + ex.Message);
            }
            // The caller gets the buffer back whether handling succeeded or failed, decoded when
            // DataEncode is true.
            return buffer;
        }
       
        #endregion 解析封包並回傳得到的資訊

        #region 組合封包
        /// <summary>
        /// Combines the ack.
        /// </summary>
        /// <returns>System.Byte[].</returns>
        public byte[] CombineAck()
        {
            // Builds a head-only acknowledgement: head byte 19, both sequence fields set to the
            // prefix from the last head-2 packet, then INFO_TAIL. Before any head-2 packet the
            // prefix is empty, so both fields are nine spaces.
            byte[] Send = null;
            try
            {
                // LENGTH is zero, which reads the same in either byte order, so unlike the
                // builders that carry a payload this one does not reverse it.
                byte[] SOLNOBEXBuffer = SockClientParserFunction.StructureToByteArray(new SockClientParserFunction.SOLNOBEXHead()
                {
                    HEAD = new byte[] { 19 },
                    MESSAGETIME = Encoding.ASCII.GetBytes(System.DateTime.Now.ToString("HHmmssfff")),
                    OLDSEQ = Encoding.ASCII.GetBytes(_seq.PadRight(9, ' ')),
                    NEWSEQ = Encoding.ASCII.GetBytes(_seq.PadRight(9, ' ')),
                    USERID = Encoding.ASCII.GetBytes(_UserID.PadRight(20, ' ')),
                    LENGTH = BitConverter.GetBytes(Convert.ToInt16(0)),
                });

                // The tail byte is appended by copying the serialized head into an array one byte
                // longer.
                byte[] tmp = new byte[SOLNOBEXBuffer.Length + 1];
                Array.Copy(SOLNOBEXBuffer, 0, tmp, 0, SOLNOBEXBuffer.Length);
                tmp[tmp.Length - 1] = SockClientParserFunction.INFO_TAIL;
                Send = tmp;
            }
            catch (Exception ex)
            {
                onError(ex.StackTrace + ex.Message);
            }
            // Null when anything above threw; the error has already gone out through Error.
            return Send;
        }

        /// <summary>
        /// Combines the specified comact.
        /// </summary>
        /// <param name="comact">The comact.</param>
        /// <returns>byte[].</returns>
        public byte[] CombineConnect(string[] comact)
        {
            // Builds the login packet: head INFO_LOGIN, blank sequences because no prefix is known
            // yet, a payload of fixed-width entries, then INFO_TAIL. A null array or null entry
            // throws, and the method returns null.
            byte[] Send = null;
            try
            {
                SockClientParserFunction.SOLNOBEXHead SOLNOBEX;
                SOLNOBEX = new SockClientParserFunction.SOLNOBEXHead();
                string data = "";

                // Each entry is padded to ten characters, so ["ab", "cde"] gives "ab        cde
                // ", 20 characters. PadRight does not shorten, so a longer entry shifts every
                // entry after it.
                for (int i = 0; i < comact.Length; i++)
                {
                    data += comact[i].PadRight(10, ' ');
                }
                // Encoding.ASCII writes one byte per character and turns any non-ASCII character
                // into '?', so the payload length equals the string length.
                byte[] btmp = Encoding.ASCII.GetBytes(data);

                SOLNOBEX.HEAD = new byte[] { SockClientParserFunction.INFO_LOGIN };
                SOLNOBEX.MESSAGETIME = Encoding.ASCII.GetBytes(System.DateTime.Now.ToString("HHmmssfff"));
                SOLNOBEX.OLDSEQ = Encoding.ASCII.GetBytes("".PadRight(9, ' '));
                SOLNOBEX.NEWSEQ = Encoding.ASCII.GetBytes("".PadRight(9, ' '));
                SOLNOBEX.USERID = Encoding.ASCII.GetBytes(_UserID.PadRight(20, ' '));
                // The length is converted to Int16, so a payload over 32767 bytes throws
                // OverflowException and the method returns null.
                SOLNOBEX.LENGTH = BitConverter.GetBytes(Convert.ToInt16(btmp.Length));

                // BitConverter gives host byte order. Reversing on little-endian hosts makes
                // LENGTH big-endian, so the 20-byte payload above is sent with LENGTH bytes 0x00
                // 0x14.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(SOLNOBEX.LENGTH);
                }
                Send = SockClientParserFunction.StructureToByteArray(SOLNOBEX);//Original Length

                // The packet is the serialized head, then the payload, then one INFO_TAIL byte;
                // the array is sized for exactly these three parts.
                byte[] tmp = new byte[Send.Length + btmp.Length + 1];

                Array.Copy(Send, 0, tmp, 0, Send.Length);
                Array.Copy(btmp, 0, tmp, Send.Length, btmp.Length);
                tmp[tmp.Length - 1] = SockClientParserFunction.INFO_TAIL;
                Send = tmp;//連接後的BYTE[]
            }
            catch (Exception ex)
            {
                onError(ex.StackTrace + ex.Message);
            }
            return Send;
        }

        /// <summary>
        /// Combines the reg trade act.
        /// </summary>
        /// <param name="brokerid">The brokerid.</param>
        /// <param name="act">The act.</param>
        /// <param name="subact">The subact.</param>
        /// <returns>System.Byte[].</returns>
        public byte[] CombineRegTradeAct(string brokerid, string act, string subact)
        {
            // Builds an INFO_REGTRADEACT packet whose payload is brokerid, act and subact, each
            // padded to seven characters. For example "B1", "A1" and "S1" give 21 characters, sent
            // with LENGTH bytes 0x00 0x15. A null argument throws, and the method returns null.
            byte[] Send = null;
            try
            {
                SockClientParserFunction.SOLNOBEXHead SOLNOBEX;
                SOLNOBEX = new SockClientParserFunction.SOLNOBEXHead();

                string data = brokerid.PadRight(7, ' ') + act.PadRight(7, ' ') + subact.PadRight(7, ' ');
                byte[] btmp = Encoding.ASCII.GetBytes(data);

                SOLNOBEX.HEAD = new byte[] { SockClientParserFunction.INFO_REGTRADEACT };
                SOLNOBEX.MESSAGETIME = Encoding.ASCII.GetBytes(System.DateTime.Now.ToString("HHmmssfff"));
                SOLNOBEX.OLDSEQ = Encoding.ASCII.GetBytes("".PadRight(9, ' '));
                SOLNOBEX.NEWSEQ = Encoding.ASCII.GetBytes("".PadRight(9, ' '));
                SOLNOBEX.USERID = Encoding.ASCII.GetBytes(_UserID.PadRight(20, ' '));
                // Same Int16 length and big-endian reversal as in CombineConnect.
                SOLNOBEX.LENGTH = BitConverter.GetBytes(Convert.ToInt16(btmp.Length));
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(SOLNOBEX.LENGTH);
                }
                Send = SockClientParserFunction.StructureToByteArray(SOLNOBEX);//Original Length

                byte[] tmp = new byte[Send.Length + btmp.Length + 1];

                Array.Copy(Send, 0, tmp, 0, Send.Length);
                Array.Copy(btmp, 0, tmp, Send.Length, btmp.Length);
                tmp[tmp.Length - 1] = SockClientParserFunction.INFO_TAIL;
                Send = tmp;//連接後的BYTE[]
            }
            catch (Exception ex)
            {
                onError(ex.StackTrace + ex.Message);
            }
            return Send;
        }

        /// <summary>
        /// Combines the connected.
        /// </summary>
        /// <param name="seq">The sequence.</param>
        /// <returns>System.Byte[].</returns>
        public byte[] CombineConnected(string seq)
        {
            // Builds a head-only packet with head byte 2, the same byte Received treats as a
            // connect reply. Both sequence fields carry the given seq padded to nine characters,
            // so a null seq throws and null is returned.
            byte[] Send = null;
            try
            {
                Send = SockClientParserFunction.StructureToByteArray(new SockClientParserFunction.SOLNOBEXHead()
                {
                    HEAD = new byte[] { 2 },
                    MESSAGETIME = Encoding.ASCII.GetBytes(System.DateTime.Now.ToString("HHmmssfff")),
                    OLDSEQ = Encoding.ASCII.GetBytes(seq.PadRight(9, ' ')),
                    NEWSEQ = Encoding.ASCII.GetBytes(seq.PadRight(9, ' ')),
                    USERID = Encoding.ASCII.GetBytes(_UserID.PadRight(20, ' ')),
                    LENGTH = BitConverter.GetBytes(Convert.ToInt16(0)),
                });

                byte[] tmp = new byte[Send.Length + 1];
                Array.Copy(Send, 0, tmp, 0, Send.Length);
                tmp[tmp.Length - 1] = SockClientParserFunction.INFO_TAIL;
                Send = tmp;
            }
            catch (Exception ex)
            {
                onError(ex.StackTrace + ex.Message);
            }
            return Send;
        }
        /// <summary>
        /// Combines the specified product kind.
        /// </summary>
        /// <param name="PRODUCTKIND">The product kind.</param>
        /// <param name="EXECTYPE">The execute type.</param>
        /// <param name="BROKERID">The brokerid.</param>
        /// <param name="ORDERNO">The orderno.</param>
        /// <param name="INVESTORACNO">The investor ac no.</param>
        /// <param name="INVESTORFLAG">The investor flag.</param>
        /// <param name="SUBACT">The sub act.</param>
        /// <param name="COMMODITYID">The commodity identifier.</param>
        /// <param name="BS">The bs.</param>
        /// <param name="ORDERTYPE">Type of the order.</param>
        /// <param name="ORDERPRICE">The order price.</param>
        /// <param name="ORDERQUANTITY">The order quantity.</param>
        /// <param name="ORDERCONDITION">The order condition.</param>
        /// <param name="OPENOFFSETFLAG">The open offset flag.</param>
        /// <param name="NETWORKID">The network identifier.</param>
        /// <param name="WEBCODE">The web code.</param>
        /// <param name="SOURCECODE">The source code.</param>
        /// <param name="IP">The ip.</param>
        /// <param name="seq">The sequence.</param>
        /// <param name="data">The data.</param>
        /// <returns>System.Byte[].</returns>
        public byte[] Combine(string PRODUCTKIND, string EXECTYPE, string BROKERID, string ORDERNO, string INVESTORACNO, string INVESTORFLAG, string SUBACT, string COMMODITYID, string BS, string ORDERTYPE, decimal ORDERPRICE, int ORDERQUANTITY, string ORDERCONDITION, string OPENOFFSETFLAG, string NETWORKID, string WEBCODE, string SOURCECODE, string IP, out string seq, out string data)
        {
            byte[] Send = null;
            // Both out values are set first, so they are defined when an exception is caught and
            // null is returned.
            data = "";
            seq = "";
            try
            {
                // The order body goes into fixed-width ASCII fields, each padded with spaces by
                // PadRight. PadRight never shortens, so a value longer than its width keeps its
                // full length.
                SockClientParserFunction.Order Order;//Step 1. First SockClientParserFunction.Order struct in Signature
                Order = new SockClientParserFunction.Order();
                // TRADEDATE is not padded, so Tradedate must already have the field's width; an
                // empty Tradedate gives an empty array.
                Order.TRADEDATE = Encoding.ASCII.GetBytes(_Tradedate);
                // ORDERTIME is the local clock at build time, formatted as HHmmss (six
                // characters).
                Order.ORDERTIME = Encoding.ASCII.GetBytes(System.DateTime.Now.ToString("HHmmss"));
                Order.PRODUCTKIND = Encoding.ASCII.GetBytes(PRODUCTKIND.PadRight(1, ' '));
                Order.EXECTYPE = Encoding.ASCII.GetBytes(EXECTYPE.PadRight(1, ' '));
                Order.BROKERID = Encoding.ASCII.GetBytes(BROKERID.PadRight(7, ' '));
                Order.ORDERNO = Encoding.ASCII.GetBytes(ORDERNO.PadRight(5, ' '));
                Order.INVESTORACNO = Encoding.ASCII.GetBytes(INVESTORACNO.PadRight(7, ' '));
                Order.INVESTORFLAG = Encoding.ASCII.GetBytes(INVESTORFLAG.PadRight(1, ' '));
                Order.SUBACT = Encoding.ASCII.GetBytes(SUBACT.PadRight(7, ' '));
                Order.COMMODITYID = Encoding.ASCII.GetBytes(COMMODITYID.PadRight(20, ' '));
                Order.BS = Encoding.ASCII.GetBytes(BS.PadRight(1, ' '));
                // decimal.ToString() with no format uses the current culture, so on a culture with
                // a comma separator 12.5 is written "12,5". The price text is padded to 14
                // characters, and a quantity of 3 becomes "3   ".
                Order.ORDERPRICE = Encoding.ASCII.GetBytes(ORDERPRICE.ToString().PadRight(14, ' '));
                Order.ORDERQUANTITY = Encoding.ASCII.GetBytes(ORDERQUANTITY.ToString().PadRight(4, ' '));
                Order.ORDERCONDITION = Encoding.ASCII.GetBytes(ORDERCONDITION.PadRight(1, ' '));
                Order.OPENOFFSETFLAG = Encoding.ASCII.GetBytes(OPENOFFSETFLAG.PadRight(1, ' '));
                Order.ORDERTYPE = Encoding.ASCII.GetBytes(ORDERTYPE.PadRight(1, ' '));
                Order.SOURCECODE = Encoding.ASCII.GetBytes(SOURCECODE.PadRight(1, ' '));
                Order.NETWORKID = Encoding.ASCII.GetBytes(NETWORKID.PadRight(10, ' '));
                Order.WEBCODE = Encoding.ASCII.GetBytes(WEBCODE.PadRight(3, ' '));
                Order.IP = Encoding.ASCII.GetBytes(IP.PadRight(30, ' '));
                // ORDERKIND is sent as a single space by this method.
                string orderkind = "";
                Order.ORDERKIND = Encoding.ASCII.GetBytes(orderkind.PadRight(1, ' '));

                // data is the ASCII text of the order body alone, without head or tail. It is
                // filled before the sequence check, so it is set even when the method later
                // returns null.
                data = Encoding.ASCII.GetString(SockClientParserFunction.StructureToByteArray(Order));//Signature


                // 1~9999 use thread safe. 20100618
                // Interlocked.Increment gives each concurrent call its own serial. The serial is
                // taken before the prefix check, so a call that throws still uses one up.
                int _OrderSerial = Interlocked.Increment(ref OrderCurrentSerial);
                // _seq is set only when Received handles a head-2 packet. A Combine call before
                // then throws here; the catch reports "seq error" through Error and the method
                // returns null.
                if (_seq.Length != 5)
                    throw new Exception("seq error");
                // The sequence is the five-character prefix plus the serial padded to four
                // characters. If Int2String renders 12 as "12", prefix "ABCDE" gives "ABCDE0012",
                // nine characters. PadLeft never cuts, so a serial needing five digits makes a
                // ten-character sequence.
                seq = _seq + Function.Int2String(_OrderSerial).PadLeft(4, '0');

                // Head, body and tail are assembled in one SOLNOBEXOrder struct, so a single
                // serialization yields the whole packet.
                SockClientParserFunction.SOLNOBEXOrder SOLNOBEXOrder;//Step 2. Second SockClientParserFunction.SOLNOBEXOrder struct without Signature
                SOLNOBEXOrder = new SockClientParserFunction.SOLNOBEXOrder();
                SockClientParserFunction.SOLNOBEXHead SOLNOBEX;
                SOLNOBEX = new SockClientParserFunction.SOLNOBEXHead();
                SOLNOBEX.HEAD = new byte[] { SockClientParserFunction.INFO_ORDER };
                SOLNOBEX.MESSAGETIME = Encoding.ASCII.GetBytes(System.DateTime.Now.ToString("HHmmssfff"));
                SOLNOBEX.OLDSEQ = Encoding.ASCII.GetBytes(seq);
                SOLNOBEX.NEWSEQ = Encoding.ASCII.GetBytes(seq);
                SOLNOBEX.USERID = Encoding.ASCII.GetBytes(_UserID.PadRight(20, ' '));
                // LENGTH counts only the order body, measured by Marshal.SizeOf of the Order
                // struct. It is reversed to big-endian on little-endian hosts, as in the other
                // builders.
                SOLNOBEX.LENGTH = BitConverter.GetBytes(Convert.ToInt16(Marshal.SizeOf(Order)));
                if (BitConverter.IsLittleEndian) Array.Reverse(SOLNOBEX.LENGTH, 0, 2);//short 16bit
                // Network-id lookups below use Tradedate as the date part, whereas the parsers use
                // the date carried in each packet.
                string orderdate = _Tradedate;
                SOLNOBEXOrder.Head = SOLNOBEX;
                SOLNOBEXOrder.Order = Order;
                SOLNOBEXOrder.End = new byte[] { SockClientParserFunction.INFO_TAIL };
                // Trimmed so that this key matches the trimmed sequences the parsers look up.
                seq = seq.Trim();
                // The book is updated under the shared lock before the packet bytes are produced.
                // If the update throws, the catch returns null, so a non-null result means the
                // book already reflects the request.
                lock (_OrderReply)
                {
                    DataRow[] drSel;
                    DataRow dr;
                    switch (EXECTYPE)
                    {
                        // A new order ("0") gets a fresh row with START, ORDERING and RAWSTATUS
                        // "1", indexed only by its sequence. Its routing-key entry is added later,
                        // when ReceivedOrder or ReceivedReply for type "0" reaches the row through
                        // that sequence.
                        case "0":
                            {
                                dr = _OrderReply.NewRow();
                                dr["TRADEDATE"] = _Tradedate;
                                dr["ORDERNO"] = ORDERNO;
                                // ORDERTIME is HH:mm:ss here. ReceivedOrder later overwrites it
                                // with a value that includes hundredths, and the replies overwrite
                                // it with the time they carry.
                                dr["ORDERTIME"] = System.DateTime.Now.ToString("HH:mm:ss");
                                dr["BROKERID"] = BROKERID;
                                dr["INVESTORACNO"] = INVESTORACNO;
                                dr["SUBACT"] = SUBACT;
                                dr["BS"] = BS;
                                dr["PRODUCTID"] = COMMODITYID;
                                dr["ORDERPRICE"] = ORDERPRICE;
                                dr["ORDERQTY"] = ORDERQUANTITY;
                                dr["MATCHQTY"] = 0;
                                dr["NOMATCHQTY"] = 0;
                                dr["DELQTY"] = 0;
                                dr["STATUSCODE"] = START;//"STAR";
                                dr["ORDERSTATUS"] = ORDERING;
                                dr["NETWORKID"] = NETWORKID;
                                dr["WEBCODE"] = WEBCODE;
                                dr["PRODUCTKIND"] = PRODUCTKIND;
                                dr["OPENOFFSETFLAG"] = OPENOFFSETFLAG;
                                dr["ORDERCONDITION"] = ORDERCONDITION;
                                dr["ORDERTYPE"] = ORDERTYPE;
                                // MDATE records the local time of each change with milliseconds,
                                // in MDATE_FORMAT; every parser refreshes it.
                                dr["MDATE"] = System.DateTime.Now.ToString(MDATE_FORMAT);
                                dr["SEQ"] = seq;
                                // MULTIPLEKIND comes from Function.getMultipleKind on the product
                                // kind and commodity id, the same call the parsers make for rows
                                // they create.
                                dr["MULTIPLEKIND"] = Function.getMultipleKind(dr["PRODUCTKIND"].ToString(), COMMODITYID);
                                dr["SOURCECODE"] = SOURCECODE;
                                dr["ORDERKIND"] = orderkind;
                                dr["RAWSTATUS"] = "1";
                                // Rows.Add throws ConstraintException when another row already has
                                // the same five key values, and then no packet is built.
                                _OrderReply.Rows.Add(dr);

                                // Add, unlike the indexer used elsewhere, throws ArgumentException
                                // when this sequence is already indexed; the catch turns that into
                                // a null result.
                                _SeqData.Add(seq, dr);
                                break;
                            }
                        // Reduce ("5"), cancel ("4") and reprice ("M") only mark an existing row,
                        // found by the routing key alone, never by sequence. When no live row
                        // matches, nothing in the book changes, but the packet is still built and
                        // returned.
                        case "5":
                            if (WEBCODE != "LIV" && NETWORKID != "00000000")
                            {
                                _NetWorkidData.TryGetValue(orderdate + WEBCODE + NETWORKID, out dr);
                            }
                            else
                            {
                                _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);
                            }
                            if (dr == null)
                            {
                                drSel = new DataRow[0];
                            }
                            else
                            {
                                drSel = new DataRow[] { dr };
                            }
                            if (drSel.Length != 0)
                            {
                                // BeginEdit and EndEdit apply the field changes to the row as one
                                // edit.
                                drSel[0].BeginEdit();
                                drSel[0]["ORDERSTATUS"] = ORDERINGDEL;
                                // RAWSTATUS is reset to "1" rather than appended to, so earlier
                                // codes, including any "2" or "E", are discarded. A fill that
                                // arrives next therefore gives "14" and then "14E", as for a fresh
                                // order.
                                drSel[0]["RAWSTATUS"] = "1";
                                drSel[0]["SOURCECODE"] = SOURCECODE;
                                drSel[0].EndEdit();
                            }
                            break;

                        case "4":
                            if (WEBCODE != "LIV" && NETWORKID != "00000000")
                            {
                                _NetWorkidData.TryGetValue(orderdate + WEBCODE + NETWORKID, out dr);
                            }
                            else
                            {
                                _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);
                            }
                            if (dr == null)
                            {
                                drSel = new DataRow[0];
                            }
                            else
                            {
                                drSel = new DataRow[] { dr };
                            }
                            if (drSel.Length != 0)
                            {
                                // Same marking as for "5", with ORDERINGCANCEL as the pending
                                // status.
                                drSel[0].BeginEdit();
                                drSel[0]["RAWSTATUS"] = "1";
                                drSel[0]["ORDERSTATUS"] = ORDERINGCANCEL;
                                drSel[0]["SOURCECODE"] = SOURCECODE;
                                drSel[0].EndEdit();
                            }
                            break;

                        case "M":
                            if (WEBCODE != "LIV" && NETWORKID != "00000000")
                            {
                                _NetWorkidData.TryGetValue(orderdate + WEBCODE + NETWORKID, out dr);
                            }
                            else
                            {
                                _OrderNoData.TryGetValue(BROKERID + ORDERNO, out dr);
                            }
                            if (dr == null)
                            {
                                drSel = new DataRow[0];
                            }
                            else
                            {
                                drSel = new DataRow[] { dr };
                            }
                            if (drSel.Length != 0)
                            {
                                drSel[0].BeginEdit();
                                // A reprice also takes the new ORDERTYPE from the request. The new
                                // price is not written here; it reaches the row when ReceivedReply
                                // applies the reply's ORDERPRICE.
                                drSel[0]["ORDERSTATUS"] = ORDERINGCHANGE;
                                drSel[0]["RAWSTATUS"] = "1";
                                drSel[0]["SOURCECODE"] = SOURCECODE;
                                drSel[0]["ORDERTYPE"] = ORDERTYPE;
                                drSel[0].EndEdit();
                            }
                            break;
                    }
                }
                // The serialized struct is the complete packet: head, body and tail byte.
                Send = SockClientParserFunction.StructureToByteArray(SOLNOBEXOrder);
            }
            catch (Exception ex)
            {
                onError(ex.StackTrace + ex.Message);
            }
            return Send;
        }

        /// <summary>
        /// Combines the ca.
        /// </summary>
        /// <param name="CombinedDATA">The combined data.</param>
        /// <param name="Signature">The signature.</param>
        /// <param name="ID">The identifier.</param>
        /// <param name="CertSerial">The cert serial.</param>
        /// <param name="seq">The sequence.</param>
        /// <returns>System.Byte[].</returns>
        public byte[] CombineCA(string CombinedDATA, string Signature, string ID, string CertSerial, string seq)
        {
            byte[] Send = null;
            try
            {
                // Builds a CA order packet: head INFO_CAORDER, then the output of
                // Function.AESEncrypt on CombinedDATA, the ID padded to 15 characters, CertSerial
                // padded to 8, the Signature bytes as given, and INFO_TAIL.
                byte[] AESData = Function.AESEncrypt(CombinedDATA); //AES Encryption
                byte[] bIDNo = Encoding.ASCII.GetBytes(ID.PadRight(15, ' '));
                byte[] bCertNo = Encoding.ASCII.GetBytes(CertSerial.PadRight(8, ' '));
                byte[] bDigitalSign = Encoding.ASCII.GetBytes(Signature);

                SockClientParserFunction.SOLNOBEXHead SOLNOBEX;
                SOLNOBEX = new SockClientParserFunction.SOLNOBEXHead();
                SOLNOBEX.HEAD = new byte[] { SockClientParserFunction.INFO_CAORDER };
                SOLNOBEX.MESSAGETIME = Encoding.ASCII.GetBytes(System.DateTime.Now.ToString("HHmmssfff"));
                // The sequence is used as given, without padding, so its length sets the width of
                // both sequence fields. The nine-character value from Combine matches the width
                // the other builders pad to.
                SOLNOBEX.OLDSEQ = Encoding.ASCII.GetBytes(seq);
                SOLNOBEX.NEWSEQ = Encoding.ASCII.GetBytes(seq);
                SOLNOBEX.USERID = Encoding.ASCII.GetBytes(_UserID.PadRight(20, ' '));
                // LENGTH covers the four payload parts but not the head or tail. For example 48
                // bytes of AES data, 15, 8 and a 344-character signature give 415, sent big-endian
                // as 0x01 0x9F. The value is converted to UInt16, so anything above 65535 throws
                // OverflowException and the method returns null.
                int dLength = (bIDNo.Length + bCertNo.Length + AESData.Length + bDigitalSign.Length);
                SOLNOBEX.LENGTH = BitConverter.GetBytes(Convert.ToUInt16(dLength));
                if (BitConverter.IsLittleEndian) Array.Reverse(SOLNOBEX.LENGTH, 0, 2);
                byte[] RByte = SockClientParserFunction.StructureToByteArray(SOLNOBEX);
                // The parts are appended in this order, which differs from the order of the sum
                // above; only their total matters for LENGTH.
                List<byte> mL = new List<byte>();
                mL.AddRange(RByte);
                mL.AddRange(AESData);
                mL.AddRange(bIDNo);
                mL.AddRange(bCertNo);
                mL.AddRange(bDigitalSign);
                mL.AddRange(new byte[] { SockClientParserFunction.INFO_TAIL });
                Send = mL.ToArray();
            }
            catch (Exception ex)
            {
                onError(ex.StackTrace + ex.Message);
            }
            return Send;
        }
       
        /// <summary>
        /// Copies one row into another.
        /// </summary>
        /// <param name="Des">The destination.</param>
        /// <param name="Src">The source.</param>
        private void CopySrcToDesRow(DataRow Des, DataRow Src)
        {
            // Copies values by column ordinal, so Des needs Src's columns in the same order; every
            // caller passes a NewRow of Src's own table. The copy is detached, so later edits to
            // the live row do not reach it, and it can be kept in DelTmp after the live row leaves
            // the table.
            for (int i = 0; i < Src.ItemArray.Length; i++)
            {
                Des[i] = Src[i];
            }
        }
        #endregion
        #region 封包parser後

        /// <summary>
        /// Receiveds the order.
        /// </summary>
        /// <param name="seq">The sequence.</param>
        /// <param name="NewSeq">The new sequence.</param>
        /// <param name="SOLNOBEXMessageTime">The SOLNOBEX message time.</param>
        /// <param name="buffer">The buffer.</param>
        /// <returns>ReplyObject.</returns>
        private ReplyObject ReceivedOrder(string seq, string NewSeq, string SOLNOBEXMessageTime, byte[] buffer)
        {
            // Handles an echo of an order packet. It updates the row that Combine or an earlier
            // packet made, or creates one when none is live, and reports that row. ReplyObject is
            // created outside the try so it is returned even when parsing fails.
            ReplyObject ReplyObject = new ReplyObject();
            try
            {
                ReplyObject.OldSeq = seq;
                ReplyObject.NewSeq = NewSeq;

                SockClientParserFunction.SOLNOBEXOrder SOLNOBEXOrder;
                SOLNOBEXOrder = new SockClientParserFunction.SOLNOBEXOrder();
                // The whole buffer, head included, is read as one SOLNOBEXOrder starting at byte
                // 0, the same layout Combine serializes.
                ParserStruct<SockClientParserFunction.SOLNOBEXOrder>.ByteArrayToStructure(buffer, ref SOLNOBEXOrder);
                SockClientParserFunction.Order Order = SOLNOBEXOrder.Order;
                SockClientParserFunction.SOLNOBEXHead SOLNOBEX = SOLNOBEXOrder.Head;

                // oldseq comes from the parsed head rather than from the seq argument. It is
                // untrimmed, and each use below trims it.
                string oldseq = Encoding.ASCII.GetString(SOLNOBEX.OLDSEQ);

                // These fields stay untrimmed, so keys built from them keep the fixed-width
                // padding of each field.
                string productkind = Encoding.ASCII.GetString(Order.PRODUCTKIND);
                string exectype = Encoding.ASCII.GetString(Order.EXECTYPE);
                string brokerid = Encoding.ASCII.GetString(Order.BROKERID);
                string orderno = Encoding.ASCII.GetString(Order.ORDERNO);
                string investoracno = Encoding.ASCII.GetString(Order.INVESTORACNO);
                string subact = Encoding.ASCII.GetString(Order.SUBACT);
                string productid = Encoding.ASCII.GetString(Order.COMMODITYID);
                string bs = Encoding.ASCII.GetString(Order.BS);
                string orderprice = Encoding.ASCII.GetString(Order.ORDERPRICE);
                string orderquantity = Encoding.ASCII.GetString(Order.ORDERQUANTITY);
                string ordercondition = Encoding.ASCII.GetString(Order.ORDERCONDITION);
                string openoffsetflag = Encoding.ASCII.GetString(Order.OPENOFFSETFLAG);
                string ordertype = Encoding.ASCII.GetString(Order.ORDERTYPE);
                string sourcecode = Encoding.ASCII.GetString(Order.SOURCECODE);
                string networkid = Encoding.ASCII.GetString(Order.NETWORKID);
                string webcode = Encoding.ASCII.GetString(Order.WEBCODE);
                string ip = Encoding.ASCII.GetString(Order.IP);
                string orderkind = Encoding.ASCII.GetString(Order.ORDERKIND);
                string orderdate = Encoding.ASCII.GetString(Order.TRADEDATE);


                lock (_OrderReply)
                {
                    DataRow[] drSel;
                    DataRow dr;
                    // For a new order with a non-blank sequence, the sequence index is tried
                    // first, because Combine indexes a fresh order only by sequence. On a miss,
                    // and for every other type, the routing key decides.
                    if (exectype == "0")
                    {
                        if (oldseq.Trim() != "")
                        {
                            _SeqData.TryGetValue(oldseq.Trim(), out dr);
                            if (dr == null)
                            {
                                if (webcode != "LIV" && networkid != "00000000")
                                {
                                    _NetWorkidData.TryGetValue(orderdate + webcode + networkid, out dr);
                                }
                                else
                                {
                                    _OrderNoData.TryGetValue(brokerid + orderno, out dr);
                                }
                            }
                        }
                        else
                        {
                            if (webcode != "LIV" && networkid != "00000000")
                            {
                                _NetWorkidData.TryGetValue(orderdate + webcode + networkid, out dr);
                            }
                            else
                            {
                                _OrderNoData.TryGetValue(brokerid + orderno, out dr);
                            }
                        }
                    }
                    else
                    {
                        if (webcode != "LIV" && networkid != "00000000")
                        {
                            _NetWorkidData.TryGetValue(orderdate + webcode + networkid, out dr);
                        }
                        else
                        {
                            _OrderNoData.TryGetValue(brokerid + orderno, out dr);
                        }
                    }
                    // The lookup result is wrapped in an array of zero or one row, and the rest of
                    // the method tests that array's length.
                    if (dr == null)
                    {
                        drSel = new DataRow[0];
                    }
                    else
                    {
                        drSel = new DataRow[] { dr };
                    }

                    if (drSel.Length != 0)
                    {
                        drSel[0].BeginEdit();
                        // ORDERTIME takes the local clock with hundredths, HH:mm:ss.ff.
                        drSel[0]["ORDERTIME"] = System.DateTime.Now.ToString("HH:mm:ss.ff");
                        // The price is left alone for reduce, cancel and reprice echoes. Other
                        // types overwrite ORDERPRICE with the echoed text, which the decimal
                        // column converts.
                        if (exectype == "4" || exectype == "5" || exectype == "M")
                        {
                        }
                        else drSel[0]["ORDERPRICE"] = orderprice;
                        drSel[0]["WEBCODE"] = webcode;
                        drSel[0]["NETWORKID"] = networkid;
                        drSel[0]["MDATE"] = System.DateTime.Now.ToString(MDATE_FORMAT);
                        drSel[0]["SOURCECODE"] = sourcecode;
                        drSel[0]["SUBACT"] = subact;
                        drSel[0]["ORDERKIND"] = orderkind;
                        drSel[0]["IP"] = ip;
                        // RAWSTATUS is overwritten with "1", not appended to, so an echo restarts
                        // the row's history just as Combine does.
                        drSel[0]["RAWSTATUS"] = "1";
                        drSel[0].EndEdit();
                        ReplyObject.ReplyDr = drSel[0];
                        // After a new order's echo, the row, so far reachable only by sequence, is
                        // also indexed by its routing key, provided neither part of that key is
                        // blank.
                        if (exectype == "0")
                            if (webcode != "LIV" && networkid != "00000000")
                            {
                                if (webcode.Trim().Length > 0 && networkid.Trim().Length > 0) _NetWorkidData[orderdate + webcode + networkid] = dr;
                            }
                            else
                            {
                                if (brokerid.Trim().Length > 0 && orderno.Trim().Length > 0) _OrderNoData[brokerid + orderno] = dr;
                            }
                    }
                    else

                    {
                        // No live row was found. A key already in DelTmp means the order was
                        // retired, so the echo does not recreate it and the retired snapshot is
                        // returned instead.
                        bool IsContains = false;
                        if (webcode != "LIV" && networkid != "00000000")
                        {
                            IsContains = _DelTmp.ContainsKey(orderdate + webcode + networkid);
                        }
                        else
                        {
                            IsContains = _DelTmp.ContainsKey(brokerid + orderno);
                        }
                        if (!IsContains)
                        {
                            // A row created from an echo gets START, ORDERING and RAWSTATUS "1".
                            // ORDERNO is not assigned, so it keeps its "" default even though
                            // orderno was parsed. MATCHQTY, NOMATCHQTY and DELQTY stay 0.
                            dr = _OrderReply.NewRow();

                            dr["TRADEDATE"] = orderdate;
                            dr["ORDERTIME"] = System.DateTime.Now.ToString("HH:mm:ss");
                            dr["INVESTORACNO"] = investoracno;
                            dr["SUBACT"] = subact;
                            dr["BS"] = bs;
                            dr["PRODUCTKIND"] = productkind;
                            dr["PRODUCTID"] = productid;
                            dr["ORDERPRICE"] = orderprice;
                            dr["ORDERQTY"] = orderquantity;
                            dr["STATUSCODE"] = START;
                            dr["ORDERSTATUS"] = ORDERING;
                            dr["NETWORKID"] = networkid;
                            dr["OPENOFFSETFLAG"] = openoffsetflag;
                            dr["ORDERTYPE"] = ordertype;
                            dr["ORDERCONDITION"] = ordercondition;
                            dr["SEQ"] = oldseq.Trim();
                            dr["MDATE"] = System.DateTime.Now.ToString(MDATE_FORMAT);
                            dr["MULTIPLEKIND"] = Function.getMultipleKind(dr["PRODUCTKIND"].ToString(), productid);
                            dr["SOURCECODE"] = sourcecode;
                            dr["BROKERID"] = brokerid;
                            dr["WEBCODE"] = webcode;
                            dr["ORDERKIND"] = orderkind;
                            dr["IP"] = ip;
                            dr["RAWSTATUS"] = "1";
                            _OrderReply.Rows.Add(dr);
                            ReplyObject.ReplyDr = dr;
                            // The row is indexed both by sequence and by routing key, so a later
                            // reply finds it either way.
                            if (oldseq.Trim() != "")
                            {
                                _SeqData[oldseq.Trim()] = dr;
                            }
                            if (webcode != "LIV" && networkid != "00000000")
                            {
                                if (webcode.Trim().Length > 0 && networkid.Trim().Length > 0) _NetWorkidData[orderdate + webcode + networkid] = dr;
                            }
                            else
                            {
                                if (brokerid.Trim().Length > 0 && orderno.Trim().Length > 0) _OrderNoData[brokerid + orderno] = dr;
                            }
                        }
                        else
                        {
                            // For an order already retired, the caller gets the snapshot stored at
                            // retirement.
                            if (webcode != "LIV" && networkid != "00000000")
                            {
                                ReplyObject.ReplyDr = _DelTmp[orderdate + webcode + networkid];
                            }
                            else
                            {
                                ReplyObject.ReplyDr = _DelTmp[brokerid + orderno];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                onError(ex.StackTrace + ex.Message);
            }
            return ReplyObject;
        }
        /// <summary>
        /// Receiveds the ca order.
        /// </summary>
        /// <param name="seq">The sequence.</param>
        /// <param name="NewSeq">The new sequence.</param>
        /// <param name="SOLNOBEXMessageTime">The SOLNOBEX message time.</param>
        /// <param name="buffer">The buffer.</param>
        /// <returns>ReplyObject.</returns>
        private ReplyObject ReceivedCAOrder(string seq, string NewSeq, string SOLNOBEXMessageTime, byte[] buffer)
        {
            ReplyObject ReplyObject = new ReplyObject();
            // OldSeq and NewSeq are set before the try, so they are reported even when parsing
            // throws.
            ReplyObject.OldSeq = seq;
            ReplyObject.NewSeq = NewSeq;
            try
            {
                SockClientParserFunction.SOLNOBEXOrder SOLNOBEXOrder;
                SOLNOBEXOrder = new SockClientParserFunction.SOLNOBEXOrder();
                // Read from byte 0 with the same SOLNOBEXOrder layout as an ordinary order echo.
                ParserStruct<SockClientParserFunction.SOLNOBEXOrder>.ByteArrayToStructure(buffer, ref SOLNOBEXOrder);
                SockClientParserFunction.Order Order = SOLNOBEXOrder.Order;

                string productkind = Encoding.ASCII.GetString(Order.PRODUCTKIND);
                string exectype = Encoding.ASCII.GetString(Order.EXECTYPE);
                string brokerid = Encoding.ASCII.GetString(Order.BROKERID);
                string orderno = Encoding.ASCII.GetString(Order.ORDERNO);
                string investoracno = Encoding.ASCII.GetString(Order.INVESTORACNO);
                string subact = Encoding.ASCII.GetString(Order.SUBACT);
                string productid = Encoding.ASCII.GetString(Order.COMMODITYID);
                string bs = Encoding.ASCII.GetString(Order.BS);
                string orderprice = Encoding.ASCII.GetString(Order.ORDERPRICE);
                string orderquantity = Encoding.ASCII.GetString(Order.ORDERQUANTITY);
                string ordercondition = Encoding.ASCII.GetString(Order.ORDERCONDITION);
                string openoffsetflag = Encoding.ASCII.GetString(Order.OPENOFFSETFLAG);
                string ordertype = Encoding.ASCII.GetString(Order.ORDERTYPE);
                string sourcecode = Encoding.ASCII.GetString(Order.SOURCECODE);
                string networkid = Encoding.ASCII.GetString(Order.NETWORKID);
                string webcode = Encoding.ASCII.GetString(Order.WEBCODE);
                string ip = Encoding.ASCII.GetString(Order.IP);
                string orderkind = Encoding.ASCII.GetString(Order.ORDERKIND);
                string orderdate = Encoding.ASCII.GetString(Order.TRADEDATE);
                // Takes the lock on OrderReplyDetail only; this path neither reads nor writes the
                // dictionaries or the live book.
                lock (_OrderReplyDetail)
                {
                    DataRow dr = _OrderReplyDetail.NewRow();

                    // Both date columns take the packet's TRADEDATE.
                    dr["ORDERDATE"] = orderdate;
                    dr["TRADEDATE"] = orderdate;
                    dr["EXECTYPE"] = exectype;
                    dr["ORDERNO"] = orderno;
                    dr["ORDERTIME"] = System.DateTime.Now.ToString("HH:mm:ss");
                    dr["BROKERID"] = brokerid;
                    dr["INVESTORACNO"] = investoracno;
                    dr["SUBACT"] = subact;
                    dr["BS"] = bs;
                    dr["PRODUCTID"] = productid;
                    // The price and quantity strings are converted by the decimal and int columns.
                    // Text that does not convert throws, the catch reports it, and no row is
                    // added.
                    dr["ORDERPRICE"] = orderprice;
                    dr["ORDERQTY"] = orderquantity;
                    dr["STATUSCODE"] = START;
                    dr["OPENOFFSETFLAG"] = openoffsetflag;
                    dr["ORDERCONDITION"] = ordercondition;
                    dr["ORDERTYPE"] = ordertype;
                    dr["MDATE"] = System.DateTime.Now.ToString(MDATE_FORMAT);
                    dr["SOURCECODE"] = sourcecode;
                    dr["ORDERKIND"] = orderkind;
                    dr["WEBCODE"] = webcode;
                    dr["NETWORKID"] = networkid;
                    dr["PRODUCTKIND"] = productkind;
                    dr["IP"] = ip;
                    _OrderReplyDetail.Rows.Add(dr);
                    // The added row itself, not a copy, goes into ReplyObject.
                    ReplyObject.ReplyDr = dr;
                }
            }
            catch (Exception ex)
            {
                onError(ex.StackTrace + ex.Message);
            }
            return ReplyObject;
        }
        /// <summary>
        /// Receiveds the reply.
        /// </summary>
        /// <param name="seq">The sequence.</param>
        /// <param name="NewSeq">The new sequence.</param>
        /// <param name="SOLNOBEXMessageTime">The SOLNOBEX message time.</param>
        /// <param name="buffer">The buffer.</param>
        /// <returns>ReplyObject.</returns>
        private ReplyObject ReceivedReply(string seq, string NewSeq, string SOLNOBEXMessageTime, byte[] buffer)
        {
            ReplyObject ReplyObject = new ReplyObject();
            try
            {
                ReplyObject.OldSeq = seq;
                ReplyObject.NewSeq = NewSeq;


                SockClientParserFunction.Reply Reply;
                Reply = new SockClientParserFunction.Reply();
                // The Reply struct is read starting at byte 50 of the buffer, whereas
                // ReceivedOrder reads from byte 0.
                ParserStruct<SockClientParserFunction.Reply>.ByteArrayToStructure(buffer, 50, ref Reply);

                string networkid = Encoding.ASCII.GetString(Reply.NETWORKID);
                string productkind = Encoding.ASCII.GetString(Reply.PRODUCTKIND);
                string investoracno = Encoding.ASCII.GetString(Reply.INVESTORACNO);
                string subact = Encoding.ASCII.GetString(Reply.SUBACT);
                // Exectype is stored on ReplyObject so subscribers can tell which kind of reply
                // this was.
                string exectype = Encoding.ASCII.GetString(Reply.EXECTYPE); ReplyObject.Exectype = exectype;
                string orderno = Encoding.ASCII.GetString(Reply.ORDERNO);
                string bs = Encoding.ASCII.GetString(Reply.BS);
                string productid = Encoding.ASCII.GetString(Reply.COMMODITYID);
                string ordertype = Encoding.ASCII.GetString(Reply.ORDERTYPE);
                // decimal.Parse and int.Parse accept the spaces that pad these fields, and
                // decimal.Parse follows the current culture. Text that does not parse throws
                // before the lock is taken, so the book is untouched and ReplyObject goes out
                // without ReplyDr.
                decimal orderprice = decimal.Parse(Encoding.ASCII.GetString(Reply.ORDERPRICE));
                int orderquantity = int.Parse(Encoding.ASCII.GetString(Reply.ORDERQUANTITY));
                int afterqty = int.Parse(Encoding.ASCII.GetString(Reply.AFTERQUANTITY));
                int beforeqty = int.Parse(Encoding.ASCII.GetString(Reply.BEFOREQUANTITY));
                string offset = Encoding.ASCII.GetString(Reply.OPENOFFSETFLAG);
                string ordercondition = Encoding.ASCII.GetString(Reply.ORDERCONDITION);
                string brokerid = Encoding.ASCII.GetString(Reply.BROKERID);
                string sourcecode = Encoding.ASCII.GetString(Reply.SOURCECODE);
                string orderdate = Encoding.ASCII.GetString(Reply.TRADEDATE);
                string ordertime = Encoding.ASCII.GetString(Reply.ORDERTIME);
                string webcode = Encoding.ASCII.GetString(Reply.WEBCODE);
                string orderkind = Encoding.ASCII.GetString(Reply.ORDERKIND);
                // The six-digit time gains colons, so "093015" becomes "09:30:15". A field shorter
                // than six characters makes Substring throw before the lock is taken.
                ordertime = ordertime.Substring(0, 2) + ":" + ordertime.Substring(2, 2) + ":" + ordertime.Substring(4, 2);
                // Trimmed once here, so the later Trim calls on seq change nothing.
                seq = seq.Trim();

                lock (_OrderReply)
                {
                    DataRow[] drSel;
                    DataRow dr;

                    // Same lookup order as ReceivedOrder: sequence first for a new order, the
                    // routing key otherwise.
                    if (exectype == "0")
                    {
                        if (seq.Trim() != "")
                        {
                            _SeqData.TryGetValue(seq.Trim(), out dr);
                            if (dr == null)
                            {
                                if (webcode != "LIV" && networkid != "00000000")
                                {
                                    _NetWorkidData.TryGetValue(orderdate + webcode + networkid, out dr);
                                }
                                else
                                {
                                    _OrderNoData.TryGetValue(brokerid + orderno, out dr);
                                }
                            }
                        }
                        else
                        {
                            if (webcode != "LIV" && networkid != "00000000")
                            {
                                _NetWorkidData.TryGetValue(orderdate + webcode + networkid, out dr);
                            }
                            else
                            {
                                _OrderNoData.TryGetValue(brokerid + orderno, out dr);
                            }
                        }
                    }
                    else
                    {
                        if (webcode != "LIV" && networkid != "00000000")
                        {
                            _NetWorkidData.TryGetValue(orderdate + webcode + networkid, out dr);
                        }
                        else
                        {
                            _OrderNoData.TryGetValue(brokerid + orderno, out dr);
                        }
                    }
                    if (dr == null)
                    {
                        drSel = new DataRow[0];
                    }
                    else
                    {
                        drSel = new DataRow[] { dr };
                    }
                    if (drSel.Length != 0)
                    {
                        drSel[0].BeginEdit();
                        // The reply's order number, date, quantity, time and price overwrite the
                        // row's values.
                        drSel[0]["ORDERNO"] = orderno;
                        drSel[0]["TRADEDATE"] = orderdate;
                        drSel[0]["ORDERQTY"] = orderquantity;
                        drSel[0]["ORDERTIME"] = ordertime;
                        drSel[0]["ORDERPRICE"] = orderprice;
                        // Without "E", the unmatched quantity comes from the reply's
                        // after-quantity. With "E", meaning a fill, reduction or error came first,
                        // it is recomputed and floored at zero. ORDERQTY 10, MATCHQTY 4 and DELQTY
                        // 1 give 5; MATCHQTY 12 would give -3, so 0 is stored.
                        if (!drSel[0]["RAWSTATUS"].ToString().Contains("E"))
                        {
                            drSel[0]["NOMATCHQTY"] = afterqty;
                        }
                        else
                        {
                            if ((int)drSel[0]["ORDERQTY"] - (int)drSel[0]["MATCHQTY"] - (int)drSel[0]["DELQTY"] >= 0) drSel[0]["NOMATCHQTY"] = (int)drSel[0]["ORDERQTY"] - (int)drSel[0]["MATCHQTY"] - (int)drSel[0]["DELQTY"];
                            else drSel[0]["NOMATCHQTY"] = 0;
                        }

                        drSel[0]["PRODUCTKIND"] = productkind;
                        drSel[0]["BROKERID"] = brokerid;
                        // SOURCECODE is taken only from replies to new orders.
                        if (exectype == "0")
                        {
                            drSel[0]["SOURCECODE"] = sourcecode;
                        }
                        // OPENOFFSETFLAG is trimmed here, but a row created further down by this
                        // method stores it untrimmed.
                        drSel[0]["OPENOFFSETFLAG"] = offset.Trim();
                        drSel[0]["SUBACT"] = subact;
                        drSel[0]["ORDERTYPE"] = ordertype;
                        drSel[0]["ORDERCONDITION"] = ordercondition;
                        drSel[0]["WEBCODE"] = webcode;
                        drSel[0]["ORDERKIND"] = orderkind;
                        drSel[0]["SEQ"] = seq.Trim();
                        // When STATUSCODE is exactly "ERRDS48" the status columns are left as they
                        // are; the other columns below are still updated.
                        if (drSel[0]["STATUSCODE"].ToString() != "ERRDS48")
                            if (!drSel[0]["RAWSTATUS"].ToString().Contains("E"))
                            {
                                // With no earlier event, a new order becomes ORDERED with code
                                // "0000". A reprice becomes MATCHED when MATCHQTY is positive and
                                // equals ORDERQTY, otherwise ORDEREDCHANGE; ORDERQTY 5 with
                                // MATCHQTY 5 gives MATCHED, and with 3 gives ORDEREDCHANGE. DELQTY
                                // is not counted here, and other types keep their status.
                                switch (exectype)
                                {
                                    case "0":
                                        drSel[0]["ORDERSTATUS"] = ORDERED;
                                        drSel[0]["STATUSCODE"] = ORDERED_CODE;
                                        break;
                                    case "M":
                                        if ((int)drSel[0]["MATCHQTY"] > 0)
                                        {
                                            if ((int)drSel[0]["ORDERQTY"] - (int)drSel[0]["MATCHQTY"] > 0)
                                            {
                                                drSel[0]["ORDERSTATUS"] = ORDEREDCHANGE;
                                                drSel[0]["STATUSCODE"] = ORDEREDCHANGE_CODE;
                                            }
                                            else
                                            {
                                                drSel[0]["ORDERSTATUS"] = MATCHED;
                                                drSel[0]["STATUSCODE"] = MATCHED_CODE;
                                            }
                                        }
                                        else
                                        {
                                            drSel[0]["ORDERSTATUS"] = ORDEREDCHANGE;
                                            drSel[0]["STATUSCODE"] = ORDEREDCHANGE_CODE;
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                // After an earlier event, status is derived from the quantities
                                // and ORDERCONDITION. For a new order with "R", 4 of 10 matched
                                // gives MATCHEDPART, 10 of 10 gives MATCHED, and 0 gives ORDERED.
                                // With "I" or "F", any remainder gives ORDEREDCANCEL and none
                                // gives MATCHED. Other conditions keep the status.
                                switch (exectype)
                                {
                                    case "0":
                                        switch (ordercondition)
                                        {
                                            case "R":
                                                if ((int)drSel[0]["MATCHQTY"] > 0)
                                                {
                                                    if ((int)drSel[0]["ORDERQTY"] - (int)drSel[0]["MATCHQTY"] > 0)
                                                    {
                                                        drSel[0]["ORDERSTATUS"] = MATCHEDPART;
                                                        drSel[0]["STATUSCODE"] = MATCHEDPART_CODE;
                                                    }
                                                    else
                                                    {
                                                        drSel[0]["ORDERSTATUS"] = MATCHED;
                                                        drSel[0]["STATUSCODE"] = MATCHED_CODE;
                                                    }
                                                }
                                                else
                                                {
                                                    drSel[0]["ORDERSTATUS"] = ORDERED;
                                                    drSel[0]["STATUSCODE"] = ORDERED_CODE;
                                                }
                                                break;
                                            case "I":
                                            case "F":
                                                if ((int)drSel[0]["MATCHQTY"] > 0)
                                                {
                                                    if ((int)drSel[0]["ORDERQTY"] - (int)drSel[0]["MATCHQTY"] > 0)
                                                    {
                                                        drSel[0]["ORDERSTATUS"] = ORDEREDCANCEL;
                                                        drSel[0]["STATUSCODE"] = ORDEREDCANCEL_CODE;
                                                    }
                                                    else
                                                    {
                                                        drSel[0]["ORDERSTATUS"] = MATCHED;
                                                        drSel[0]["STATUSCODE"] = MATCHED_CODE;
                                                    }
                                                }
                                                else
                                                {
                                                    drSel[0]["ORDERSTATUS"] = ORDEREDCANCEL;
                                                    drSel[0]["STATUSCODE"] = ORDEREDCANCEL_CODE;
                                                }
                                                break;
                                        }
                                        break;
                                    // Reduce and cancel types leave the status alone in this
                                    // branch.
                                    case "5":
                                    case "4":
                                        break;
                                    // A reprice after an earlier event: with "I" or "F", MATCHED
                                    // when ORDERQTY equals MATCHQTY and ORDEREDCANCEL otherwise,
                                    // so ORDERQTY 0 with MATCHQTY 0 gives MATCHED. With any other
                                    // condition, ORDEREDCHANGE unless MATCHQTY is positive and
                                    // equals ORDERQTY.
                                    case "M":
                                        switch (ordercondition)
                                        {
                                            case "I":
                                            case "F":
                                                if ((int)drSel[0]["ORDERQTY"] - (int)drSel[0]["MATCHQTY"] == 0)
                                                {
                                                    drSel[0]["ORDERSTATUS"] = MATCHED;
                                                    drSel[0]["STATUSCODE"] = MATCHED_CODE;
                                                }
                                                else
                                                {
                                                    drSel[0]["ORDERSTATUS"] = ORDEREDCANCEL;
                                                    drSel[0]["STATUSCODE"] = ORDEREDCANCEL_CODE;
                                                }
                                                break;
                                            default:
                                                if ((int)drSel[0]["MATCHQTY"] > 0)
                                                {
                                                    if ((int)drSel[0]["ORDERQTY"] - (int)drSel[0]["MATCHQTY"] == 0)
                                                    {
                                                        drSel[0]["ORDERSTATUS"] = MATCHED;
                                                        drSel[0]["STATUSCODE"] = MATCHED_CODE;
                                                    }
                                                    else
                                                    {
                                                        drSel[0]["ORDERSTATUS"] = ORDEREDCHANGE;
                                                        drSel[0]["STATUSCODE"] = ORDEREDCHANGE_CODE;
                                                    }
                                                }
                                                else
                                                {
                                                    drSel[0]["ORDERSTATUS"] = ORDEREDCHANGE;
                                                    drSel[0]["STATUSCODE"] = ORDEREDCHANGE_CODE;
                                                }
                                                break;
                                        }
                                        break;
                                }
                            }

                        drSel[0]["MDATE"] = System.DateTime.Now.ToString(MDATE_FORMAT);
                        drSel[0]["NETWORKID"] = networkid;
                        // Once "2" is present, later fills, reductions and error replies can
                        // retire the row, and they no longer add "E".
                        drSel[0]["RAWSTATUS"] = drSel[0]["RAWSTATUS"].ToString() + "2";
                        drSel[0].EndEdit();
                        // As in ReceivedOrder, a new order's reply also indexes the row by its
                        // routing key when both parts are non-blank.
                        if (exectype == "0")
                            if (webcode != "LIV" && networkid != "00000000")
                            {
                                if (webcode.Trim().Length > 0 && networkid.Trim().Length > 0) _NetWorkidData[orderdate + webcode + networkid] = dr;
                            }
                            else
                            {
                                if (brokerid.Trim().Length > 0 && orderno.Trim().Length > 0) _OrderNoData[brokerid + orderno] = dr;
                            }
                        // The snapshot is taken after the edits and before any removal, so a
                        // retired row's final state is what goes to DelTmp and to subscribers.
                        ReplyObject.ReplyDr = _OrderReply.NewRow();
                        CopySrcToDesRow(ReplyObject.ReplyDr, drSel[0]);
                        // Retirement after an acknowledgement: the row leaves the table and the
                        // live indexes only when nothing is unmatched and some step beyond the
                        // acknowledgement has been seen. "12" (sent, then acknowledged) and "2"
                        // (acknowledgement only) stay live even at zero unmatched, and so does
                        // ORDERTYPE "M"; after "E" (a fill or reduction came first) any order
                        // with nothing unmatched retires.
                        if (!drSel[0]["RAWSTATUS"].ToString().Contains("E"))
                        {
                            if (drSel[0]["RAWSTATUS"].ToString() != "12" && drSel[0]["RAWSTATUS"].ToString() != "2")
                            {
                                // For example, a row at "124" (sent, replied, filled) that gets
                                // another reply reaches "1242"; with an after-quantity of 0 and
                                // ORDERTYPE not "M", it retires. A row that Combine reset to "1"
                                // and that is replied to again reaches "12" and stays live.
                                if ((int)drSel[0]["NOMATCHQTY"] == 0 && drSel[0]["RAWSTATUS"].ToString().Contains("2") && ordertype != "M")
                                {
                                    // On retirement the snapshot goes into DelTmp under the
                                    // routing key, then the entry for this packet's trimmed
                                    // sequence and the key entry are removed, and finally the row
                                    // itself.
                                    if (webcode != "LIV" && networkid != "00000000") _DelTmp[orderdate + webcode + networkid] = ReplyObject.ReplyDr;
                                    else _DelTmp[brokerid + orderno] = ReplyObject.ReplyDr;
                                    _SeqData.Remove(seq);
                                    if (webcode != "LIV" && networkid != "00000000") _NetWorkidData.Remove(orderdate + webcode + networkid);
                                    else _OrderNoData.Remove(brokerid + orderno);
                                    _OrderReply.Rows.Remove(drSel[0]);
                                }
                            }
                        }
                        else
                        {
                            // For example, a new order whose whole quantity filled before its
                            // reply goes "1", "14", "14E", then "14E2" here. NOMATCHQTY was
                            // recomputed to 0 above, so the row retires now.
                            if ((int)drSel[0]["NOMATCHQTY"] == 0 && drSel[0]["RAWSTATUS"].ToString().Contains("2"))
                            {
                                if (webcode != "LIV" && networkid != "00000000") _DelTmp[orderdate + webcode + networkid] = ReplyObject.ReplyDr;
                                else _DelTmp[brokerid + orderno] = ReplyObject.ReplyDr;
                                _SeqData.Remove(seq);
                                if (webcode != "LIV" && networkid != "00000000") _NetWorkidData.Remove(orderdate + webcode + networkid);
                                else _OrderNoData.Remove(brokerid + orderno);
                                _OrderReply.Rows.Remove(drSel[0]);
                            }
                        }

                    }
                    else
                    {
                        // No live row was found, so DelTmp decides whether this is a retired order
                        // or a new one.
                        bool IsContains = false;
                        if (webcode != "LIV" && networkid != "00000000")
                        {
                            IsContains = _DelTmp.ContainsKey(orderdate + webcode + networkid);
                        }
                        else
                        {
                            IsContains = _DelTmp.ContainsKey(brokerid + orderno);
                        }
                        if (!IsContains)
                        {
                            // A row first seen through a reply takes NOMATCHQTY from the
                            // after-quantity; MATCHQTY and DELQTY keep their 0 defaults.
                            dr = _OrderReply.NewRow();
                            dr["ORDERNO"] = orderno;
                            dr["TRADEDATE"] = orderdate;
                            dr["ORDERTIME"] = ordertime;
                            dr["INVESTORACNO"] = investoracno;
                            dr["SUBACT"] = subact;
                            dr["BS"] = bs;
                            dr["PRODUCTID"] = productid;
                            dr["ORDERPRICE"] = orderprice;
                            dr["ORDERQTY"] = orderquantity;
                            dr["NOMATCHQTY"] = afterqty;
                            dr["STATUSCODE"] = "";
                            dr["NETWORKID"] = networkid;
                            dr["PRODUCTKIND"] = productkind;
                            dr["OPENOFFSETFLAG"] = offset;
                            dr["ORDERTYPE"] = ordertype;
                            dr["ORDERCONDITION"] = ordercondition;
                            dr["SEQ"] = seq;
                            dr["MDATE"] = System.DateTime.Now.ToString(MDATE_FORMAT);
                            dr["SOURCECODE"] = sourcecode;
                            dr["MULTIPLEKIND"] = Function.getMultipleKind(dr["PRODUCTKIND"].ToString(), productid);
                            if (exectype == "0")
                            {
                                dr["SOURCECODE"] = sourcecode;
                            }
                            dr["ORDERKIND"] = orderkind;
                            dr["BROKERID"] = brokerid;
                            dr["WEBCODE"] = webcode;
                            // Status depends only on the execution type here. A type not listed
                            // leaves ORDERSTATUS DBNull and STATUSCODE empty.
                            switch (exectype)
                            {
                                case "0":
                                    dr["ORDERSTATUS"] = ORDERED;
                                    dr["STATUSCODE"] = ORDERED_CODE;
                                    break;
                                case "5":
                                    dr["ORDERSTATUS"] = ORDERINGDEL;
                                    dr["STATUSCODE"] = ORDEREDDEL_CODE;
                                    break;
                                case "4":
                                    dr["ORDERSTATUS"] = ORDERINGCANCEL;
                                    dr["STATUSCODE"] = ORDEREDCHANGE_CODE;
                                    break;
                                case "M":
                                    dr["ORDERSTATUS"] = ORDEREDCHANGE;
                                    dr["STATUSCODE"] = "";
                                    break;
                            }
                            // RAWSTATUS starts as DBNull, which reads as "", so the new row holds
                            // "2". It retires on the first later fill, reduction or error reply
                            // that leaves nothing unmatched.
                            dr["RAWSTATUS"] = dr["RAWSTATUS"].ToString() + "2";
                            _OrderReply.Rows.Add(dr);
                            ReplyObject.ReplyDr = dr;
                            if (seq.Trim() != "")
                            {
                                _SeqData[seq.Trim()] = dr;
                            }
                            if (webcode != "LIV" && networkid != "00000000")
                            {
                                if (webcode.Trim().Length > 0 && networkid.Trim().Length > 0) _NetWorkidData[orderdate + webcode + networkid] = dr;
                            }
                            else
                            {
                                if (brokerid.Trim().Length > 0 && orderno.Trim().Length > 0) _OrderNoData[brokerid + orderno] = dr;
                            }
                        }
                        else
                        {
                            // For a retired order the snapshot is returned. A reprice reply also
                            // writes its price into the snapshot and raises DbUpateRow with it;
                            // other types return the snapshot unchanged.
                            if (webcode != "LIV" && networkid != "00000000")
                            {
                                ReplyObject.ReplyDr = _DelTmp[orderdate + webcode + networkid];
                            }
                            else
                            {
                                ReplyObject.ReplyDr = _DelTmp[brokerid + orderno];
                            }
                            if (exectype == "M")
                            {
                                ReplyObject.ReplyDr["ORDERPRICE"] = orderprice;
                                onDbUpateRow(ReplyObject.ReplyDr);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                onError(ex.StackTrace + ex.Message);
            }
            return ReplyObject;
        }
        /// <summary>
        /// Receiveds the error reply.
        /// </summary>
        /// <param name="seq">The sequence.</param>
        /// <param name="NewSeq">The new sequence.</param>
        /// <param name="SOLNOBEXMessageTime">The SOLNOBEX message time.</param>
        /// <param name="buffer">The buffer.</param>
        /// <returns>ReplyObject.</returns>
        private ReplyObject ReceivedErrorReply(string seq, string NewSeq, string SOLNOBEXMessageTime, byte[] buffer)
        {
            // Handles an error reply. The status code and text come from the packet, RAWSTATUS
            // gains "5", and the row retires or is marked "E" by the same test as fills and
            // reductions.
            ReplyObject ReplyObject = new ReplyObject();
            try
            {
                ReplyObject.OldSeq = seq;
                ReplyObject.NewSeq = NewSeq;

                SockClientParserFunction.ReplyError Reply;
                Reply = new SockClientParserFunction.ReplyError();
                // The ReplyError struct is read from byte 50, as in the other reply parsers.
                ParserStruct<SockClientParserFunction.ReplyError>.ByteArrayToStructure(buffer, 50, ref Reply);

                string networkid = Encoding.ASCII.GetString(Reply.NETWORKID);
                string productkind = Encoding.ASCII.GetString(Reply.PRODUCTKIND);
                string investoracno = Encoding.ASCII.GetString(Reply.INVESTORACNO);
                string subact = Encoding.ASCII.GetString(Reply.SUBACT);
                string exectype = Encoding.ASCII.GetString(Reply.EXECTYPE); ReplyObject.Exectype = exectype;
                string orderno = Encoding.ASCII.GetString(Reply.ORDERNO);
                string bs = Encoding.ASCII.GetString(Reply.BS);
                string productid = Encoding.ASCII.GetString(Reply.COMMODITYID);
                string ordertype = Encoding.ASCII.GetString(Reply.ORDERTYPE);
                // As in ReceivedReply, a field that does not parse throws before the lock, and the
                // book stays untouched.
                decimal orderprice = decimal.Parse(Encoding.ASCII.GetString(Reply.ORDERPRICE));
                int orderquantity = int.Parse(Encoding.ASCII.GetString(Reply.ORDERQUANTITY));
                int afterqty = int.Parse(Encoding.ASCII.GetString(Reply.AFTERQUANTITY));
                int beforeqty = int.Parse(Encoding.ASCII.GetString(Reply.BEFOREQUANTITY));
                string offset = Encoding.ASCII.GetString(Reply.OPENOFFSETFLAG);
                string ordercondition = Encoding.ASCII.GetString(Reply.ORDERCONDITION);
                string brokerid = Encoding.ASCII.GetString(Reply.BROKERID);
                string orderdate = Encoding.ASCII.GetString(Reply.TRADEDATE);
                string ordertime = Encoding.ASCII.GetString(Reply.ORDERTIME);
                string statuscode = Encoding.ASCII.GetString(Reply.STATUSCODE);
                string webcode = Encoding.ASCII.GetString(Reply.WEBCODE);
                string sourcecode = Encoding.ASCII.GetString(Reply.SOURCECODE);
                // ORDERSTATUS alone is decoded with Encoding.Default rather than ASCII, which
                // would turn every byte above 0x7F into '?'. Encoding.Default is the system code
                // page on .NET Framework and UTF-8 on .NET Core and later.
                string orderstatus = Encoding.Default.GetString(Reply.ORDERSTATUS);
                ordertime = ordertime.Substring(0, 2) + ":" + ordertime.Substring(2, 2) + ":" + ordertime.Substring(4, 2);
                string orderkind = Encoding.ASCII.GetString(Reply.ORDERKIND);
                seq = seq.Trim();

                lock (_OrderReply)
                {
                    DataRow[] drSel;
                    DataRow dr;
                    // Unlike ReceivedReply, the sequence index is tried first whatever the
                    // execution type.
                    if (seq.Trim() != "")
                    {
                        _SeqData.TryGetValue(seq.Trim(), out dr);
                        if (dr == null)
                        {
                            if (webcode != "LIV" && networkid != "00000000")
                            {
                                _NetWorkidData.TryGetValue(orderdate + webcode + networkid, out dr);
                            }
                            else
                            {
                                _OrderNoData.TryGetValue(brokerid + orderno, out dr);
                            }
                        }
                    }
                    else
                    {
                        if (webcode != "LIV" && networkid != "00000000")
                        {
                            _NetWorkidData.TryGetValue(orderdate + webcode + networkid, out dr);
                        }
                        else
                        {
                            _OrderNoData.TryGetValue(brokerid + orderno, out dr);
                        }
                    }
                    if (dr == null)
                    {
                        drSel = new DataRow[0];
                    }
                    else
                    {
                        drSel = new DataRow[] { dr };
                    }
                    if (drSel.Length != 0)
                    {
                        drSel[0].BeginEdit();
                        drSel[0]["ORDERNO"] = orderno;
                        drSel[0]["TRADEDATE"] = orderdate;
                        drSel[0]["ORDERTIME"] = ordertime;
                        drSel[0]["MDATE"] = System.DateTime.Now.ToString(MDATE_FORMAT);
                        drSel[0]["SUBACT"] = subact;
                        drSel[0]["NETWORKID"] = networkid;
                        // STATUSCODE and ORDERSTATUS are replaced by the packet's values. If the
                        // code written here is exactly "ERRDS48", the reply, fill and reduce
                        // parsers leave the status columns alone from then on.
                        drSel[0]["STATUSCODE"] = statuscode;
                        drSel[0]["ORDERSTATUS"] = orderstatus;
                        drSel[0]["WEBCODE"] = webcode;
                        drSel[0]["ORDERKIND"] = orderkind;
                        drSel[0]["RAWSTATUS"] = drSel[0]["RAWSTATUS"].ToString() + "5";
                        drSel[0].EndEdit();
                        ReplyObject.ReplyDr = _OrderReply.NewRow();
                        CopySrcToDesRow(ReplyObject.ReplyDr, drSel[0]);
                        // The row retires when nothing is unmatched and a reply has already been
                        // applied; for example "125" with NOMATCHQTY 0. Without a "2", "15"
                        // becomes "15E" and stays live, so the later reply takes the recomputing
                        // branch. A row holding "2" with a remainder just keeps "125".
                        if ((int)drSel[0]["NOMATCHQTY"] == 0 && drSel[0]["RAWSTATUS"].ToString().Contains("2"))
                        {
                            if (webcode != "LIV" && networkid != "00000000") _DelTmp[orderdate + webcode + networkid] = ReplyObject.ReplyDr;
                            else _DelTmp[brokerid + orderno] = ReplyObject.ReplyDr;
                            _SeqData.Remove(seq);
                            if (webcode != "LIV" && networkid != "00000000") _NetWorkidData.Remove(orderdate + webcode + networkid);
                            else _OrderNoData.Remove(brokerid + orderno);
                            _OrderReply.Rows.Remove(drSel[0]);
                        }
                        else if (!drSel[0]["RAWSTATUS"].ToString().Contains("2"))
                        {
                            drSel[0]["RAWSTATUS"] = drSel[0]["RAWSTATUS"].ToString() + "E";
                        }
                    }
                    else
                    {
                        bool IsContains = false;
                        if (webcode != "LIV" && networkid != "00000000")
                        {
                            IsContains = _DelTmp.ContainsKey(orderdate + webcode + networkid);
                        }
                        else
                        {
                            IsContains = _DelTmp.ContainsKey(brokerid + orderno);
                        }
                        if (!IsContains)
                        {
                            // A row created from an error keeps NOMATCHQTY, MATCHQTY and DELQTY at
                            // 0. Its RAWSTATUS becomes "5E", since no reply has been seen.
                            dr = _OrderReply.NewRow();
                            dr["ORDERNO"] = orderno;
                            dr["TRADEDATE"] = orderdate;
                            dr["ORDERTIME"] = ordertime;
                            dr["INVESTORACNO"] = investoracno;
                            dr["SUBACT"] = subact;
                            dr["BS"] = bs;
                            dr["PRODUCTID"] = productid;
                            dr["NETWORKID"] = networkid;
                            dr["ORDERPRICE"] = orderprice;
                            dr["ORDERQTY"] = orderquantity;

                            dr["PRODUCTKIND"] = productkind;
                            dr["OPENOFFSETFLAG"] = offset.Trim();
                            dr["ORDERCONDITION"] = ordercondition;
                            dr["MULTIPLEKIND"] = Function.getMultipleKind(dr["PRODUCTKIND"].ToString(), productid);

                            dr["STATUSCODE"] = statuscode;
                            dr["ORDERSTATUS"] = orderstatus;
                            dr["MDATE"] = System.DateTime.Now.ToString(MDATE_FORMAT);
                            dr["SEQ"] = seq.Trim();
                            dr["WEBCODE"] = webcode;
                            dr["BROKERID"] = brokerid;
                            dr["ORDERTYPE"] = ordertype;
                            dr["SOURCECODE"] = sourcecode;
                            dr["ORDERKIND"] = orderkind;
                            dr["RAWSTATUS"] = dr["RAWSTATUS"].ToString() + "5";
                            if (!dr["RAWSTATUS"].ToString().Contains("2"))
                            {
                                dr["RAWSTATUS"] = dr["RAWSTATUS"].ToString() + "E";
                            }
                            _OrderReply.Rows.Add(dr);
                            ReplyObject.ReplyDr = dr;
                            if (seq.Trim() != "")
                            {
                                _SeqData[seq.Trim()] = dr;
                            }
                            if (webcode != "LIV" && networkid != "00000000")
                            {
                                if (webcode.Trim().Length > 0 && networkid.Trim().Length > 0) _NetWorkidData[orderdate + webcode + networkid] = dr;
                            }
                            else
                            {
                                if (brokerid.Trim().Length > 0 && orderno.Trim().Length > 0) _OrderNoData[brokerid + orderno] = dr;
                            }
                        }
                        else
                        {
                            // For a retired order, the packet's status code and text are written
                            // into the snapshot, and DbUpateRow is raised with it.
                            if (webcode != "LIV" && networkid != "00000000")
                            {
                                ReplyObject.ReplyDr = _DelTmp[orderdate + webcode + networkid];
                            }
                            else
                            {
                                ReplyObject.ReplyDr = _DelTmp[brokerid + orderno];
                            }
                            ReplyObject.ReplyDr["STATUSCODE"] = statuscode;
                            ReplyObject.ReplyDr["ORDERSTATUS"] = orderstatus;
                            onDbUpateRow(ReplyObject.ReplyDr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                onError(ex.StackTrace + ex.Message);
            }
            return ReplyObject;
        }

        /// <summary>
        /// Receiveds the match reply.
        /// </summary>
        /// <param name="seq">The sequence.</param>
        /// <param name="NewSeq">The new sequence.</param>
        /// <param name="SOLNOBEXMessageTime">The SOLNOBEX message time.</param>
        /// <param name="buffer">The buffer.</param>
        /// <returns>ReplyObject.</returns>
        private ReplyObject ReceivedMatchReply(string seq, string NewSeq, string SOLNOBEXMessageTime, byte[] buffer)
        {
            // Handles a fill. It adds the fill to the order's MATCHQTY, derives NOMATCHQTY and a
            // fill status, retires or marks the row, and builds a separate per-fill detail row.
            // Copies of both rows go back in ReplyObject.
            ReplyObject ReplyObject = new ReplyObject();
            try
            {
                ReplyObject.OldSeq = seq;
                ReplyObject.NewSeq = NewSeq;

                SockClientParserFunction.MatchReply Reply;
                Reply = new SockClientParserFunction.MatchReply();
                ParserStruct<SockClientParserFunction.MatchReply>.ByteArrayToStructure(buffer, 50, ref Reply);

                string matchtime = Encoding.ASCII.GetString(Reply.MATCHTIME);
                string networkid = Encoding.ASCII.GetString(Reply.NETWORKID);
                string productkind = Encoding.ASCII.GetString(Reply.PRODUCTKIND);
                string brokerid = Encoding.ASCII.GetString(Reply.BROKERID);
                string orderno = Encoding.ASCII.GetString(Reply.ORDERNO);
                string investoracno = Encoding.ASCII.GetString(Reply.INVESTORACNO);
                string subact = Encoding.ASCII.GetString(Reply.SUBACT);
                // Only the product id is trimmed here, since it feeds getMultipleKind and
                // getMultipleProductID.
                string productid = Encoding.ASCII.GetString(Reply.COMMODITYID).Trim();
                string bs = Encoding.ASCII.GetString(Reply.BS);
                string ordertype = Encoding.ASCII.GetString(Reply.ORDERTYPE);
                string offset = Encoding.ASCII.GetString(Reply.OPENOFFSETFLAG);
                decimal matchprice = decimal.Parse(Encoding.ASCII.GetString(Reply.MATCHPRICE));
                int matchquantity = int.Parse(Encoding.ASCII.GetString(Reply.MATCHQUNTITY));
                // The multiple kind and the two product ids are derived before any lock. If
                // getMultipleProductID returns fewer than two elements, the [1] index throws and
                // neither the book nor the detail table is touched.
                string multiplekind = Function.getMultipleKind(productkind, productid);
                string productid1 = Function.getMultipleProductID(multiplekind, productid)[0];
                string bs1 = Encoding.ASCII.GetString(Reply.BS1);
                decimal matchprice1 = decimal.Parse(Encoding.ASCII.GetString(Reply.MATCHPRICE1));
                int matchquantity1 = int.Parse(Encoding.ASCII.GetString(Reply.MATCHQUNTITY1));
                string productid2 = Function.getMultipleProductID(multiplekind, productid)[1];
                string bs2 = Encoding.ASCII.GetString(Reply.BS2);
                decimal matchprice2 = decimal.Parse(Encoding.ASCII.GetString(Reply.MATCHPRICE2));
                int matchquantity2 = int.Parse(Encoding.ASCII.GetString(Reply.MATCHQUNTITY2));
                string matchseq = Encoding.ASCII.GetString(Reply.SEQUENCENO);
                string orderdate = Encoding.ASCII.GetString(Reply.TRADEDATE);
                string webcode = Encoding.ASCII.GetString(Reply.WEBCODE);
                // The six-digit match time gains colons, so "093015" becomes "09:30:15".
                matchtime = matchtime.Substring(0, 2) + ":" + matchtime.Substring(2, 2) + ":" + matchtime.Substring(4, 2);
                string orderkind = Encoding.ASCII.GetString(Reply.ORDERKIND);
                seq = seq.Trim();
                lock (_OrderReply)
                {
                    DataRow[] drSel;
                    DataRow dr;
                    // Sequence first when the packet carries one, then the routing key, as in the
                    // other reply parsers.
                    if (seq.Trim() != "")
                    {
                        _SeqData.TryGetValue(seq.Trim(), out dr);
                        if (dr == null)
                        {
                            if (webcode != "LIV" && networkid != "00000000")
                            {
                                _NetWorkidData.TryGetValue(orderdate + webcode + networkid, out dr);
                            }
                            else
                            {
                                _OrderNoData.TryGetValue(brokerid + orderno, out dr);
                            }
                        }
                    }
                    else
                    {
                        if (webcode != "LIV" && networkid != "00000000")
                        {
                            _NetWorkidData.TryGetValue(orderdate + webcode + networkid, out dr);
                        }
                        else
                        {
                            _OrderNoData.TryGetValue(brokerid + orderno, out dr);
                        }
                    }
                    if (dr == null)
                    {
                        drSel = new DataRow[0];
                    }
                    else
                    {
                        drSel = new DataRow[] { dr };
                    }
                    if (drSel.Length != 0)
                    {
                        drSel[0].BeginEdit();
                        drSel[0]["ORDERNO"] = orderno;
                        drSel[0]["TRADEDATE"] = orderdate;
                        // MATCHQTY accumulates across fills.
                        drSel[0]["MATCHQTY"] = int.Parse(drSel[0]["MATCHQTY"].ToString()) + matchquantity;
                        // The remainder is recomputed only when ORDERQTY is positive. ORDERQTY 10
                        // with MATCHQTY 3 and a fill of 4 gives MATCHQTY 7; with DELQTY 1,
                        // NOMATCHQTY becomes 2, and a result below zero is stored as 0. With
                        // ORDERQTY 0, the old NOMATCHQTY stays.
                        if ((int)drSel[0]["ORDERQTY"] > 0)
                        {
                            if ((int)drSel[0]["ORDERQTY"] - (int)drSel[0]["MATCHQTY"] - (int)drSel[0]["DELQTY"] > 0) drSel[0]["NOMATCHQTY"] = (int)drSel[0]["ORDERQTY"] - (int)drSel[0]["MATCHQTY"] - (int)drSel[0]["DELQTY"];
                            else drSel[0]["NOMATCHQTY"] = 0;
                        }
                        // The status counts fills only, not DELQTY. ORDERQTY 10, MATCHQTY 7 and
                        // DELQTY 3 leave NOMATCHQTY at 0 but set MATCHEDPART. A row with ORDERQTY
                        // 0 is set to MATCHED.
                        if (drSel[0]["STATUSCODE"].ToString() != "ERRDS48")
                            if ((int)drSel[0]["ORDERQTY"] > 0)
                            {
                                if ((int)drSel[0]["ORDERQTY"] - (int)drSel[0]["MATCHQTY"] > 0)
                                {
                                    drSel[0]["ORDERSTATUS"] = MATCHEDPART;
                                    drSel[0]["STATUSCODE"] = MATCHEDPART_CODE;
                                }
                                else
                                {
                                    drSel[0]["ORDERSTATUS"] = MATCHED;
                                    drSel[0]["STATUSCODE"] = MATCHED_CODE;
                                }
                            }
                            else
                            {
                                drSel[0]["ORDERSTATUS"] = MATCHED;
                                drSel[0]["STATUSCODE"] = MATCHED_CODE;
                            }
                        drSel[0]["BROKERID"] = brokerid;
                        drSel[0]["NETWORKID"] = networkid;
                        drSel[0]["MDATE"] = System.DateTime.Now.ToString(MDATE_FORMAT);
                        drSel[0]["OPENOFFSETFLAG"] = offset;
                        drSel[0]["WEBCODE"] = webcode;
                        drSel[0]["SUBACT"] = subact;
                        drSel[0]["ORDERKIND"] = orderkind;
                        // The fill code is appended after the edits, so the retirement test below
                        // sees it.
                        drSel[0]["RAWSTATUS"] = drSel[0]["RAWSTATUS"].ToString() + "4";
                        drSel[0].EndEdit();
                        ReplyObject.ReplyDr = _OrderReply.NewRow();
                        CopySrcToDesRow(ReplyObject.ReplyDr, drSel[0]);

                        // The row retires when nothing is unmatched and a reply has been applied,
                        // for example "124". A fill before any reply gives "14", marked "14E";
                        // this keeps the row live and sends the later reply through the
                        // recomputing branch.
                        if ((int)drSel[0]["NOMATCHQTY"] == 0 && drSel[0]["RAWSTATUS"].ToString().Contains("2"))
                        {
                            if (webcode != "LIV" && networkid != "00000000") _DelTmp[orderdate + webcode + networkid] = ReplyObject.ReplyDr;
                            else _DelTmp[brokerid + orderno] = ReplyObject.ReplyDr;
                            _SeqData.Remove(seq);
                            if (webcode != "LIV" && networkid != "00000000") _NetWorkidData.Remove(orderdate + webcode + networkid);
                            else _OrderNoData.Remove(brokerid + orderno);
                            _OrderReply.Rows.Remove(drSel[0]);
                        }
                        else if (!drSel[0]["RAWSTATUS"].ToString().Contains("2"))
                        {
                            drSel[0]["RAWSTATUS"] = drSel[0]["RAWSTATUS"].ToString() + "E";
                        }
                    }
                    else
                    {
                        bool IsContains = false;
                        if (webcode != "LIV" && networkid != "00000000")
                        {
                            IsContains = _DelTmp.ContainsKey(orderdate + webcode + networkid);
                        }
                        else
                        {
                            IsContains = _DelTmp.ContainsKey(brokerid + orderno);
                        }
                        if (!IsContains)
                        {
                            // A fill for an unknown order creates a row with ORDERQTY 0, MATCHQTY
                            // equal to this fill, ORDERPRICE set to the match price, and status
                            // MATCHED. Because ORDERQTY is 0, later fills add to MATCHQTY but
                            // leave NOMATCHQTY unchanged.
                            dr = _OrderReply.NewRow();
                            dr["ORDERNO"] = orderno;
                            dr["TRADEDATE"] = orderdate;
                            dr["ORDERTIME"] = matchtime;
                            dr["INVESTORACNO"] = investoracno;
                            dr["SUBACT"] = subact;
                            dr["PRODUCTKIND"] = productkind;
                            dr["BS"] = bs;
                            dr["PRODUCTID"] = productid;
                            dr["MATCHQTY"] = int.Parse(dr["MATCHQTY"].ToString()) + matchquantity;
                            dr["ORDERPRICE"] = matchprice;
                            dr["NETWORKID"] = networkid;
                            dr["SEQ"] = seq.Trim();
                            dr["ORDERSTATUS"] = MATCHED;
                            dr["STATUSCODE"] = MATCHED_CODE;
                            dr["MULTIPLEKIND"] = Function.getMultipleKind(dr["PRODUCTKIND"].ToString(), productid);
                            dr["BROKERID"] = brokerid;
                            dr["WEBCODE"] = webcode;
                            dr["ORDERKIND"] = orderkind;
                            dr["MDATE"] = System.DateTime.Now.ToString(MDATE_FORMAT);
                            dr["ORDERTYPE"] = ordertype;
                            // With no reply seen, the new row's history becomes "4E".
                            dr["RAWSTATUS"] = dr["RAWSTATUS"].ToString() + "4";
                            if (!dr["RAWSTATUS"].ToString().Contains("2"))
                            {
                                dr["RAWSTATUS"] = dr["RAWSTATUS"].ToString() + "E";
                            }
                            _OrderReply.Rows.Add(dr);
                            ReplyObject.ReplyDr = dr;
                            if (seq.Trim() != "")
                            {
                                _SeqData[seq.Trim()] = dr;
                            }
                            if (webcode != "LIV" && networkid != "00000000")
                            {
                                if (webcode.Trim().Length > 0 && networkid.Trim().Length > 0) _NetWorkidData[orderdate + webcode + networkid] = dr;
                            }
                            else
                            {
                                if (brokerid.Trim().Length > 0 && orderno.Trim().Length > 0) _OrderNoData[brokerid + orderno] = dr;
                            }
                        }
                        else
                        {
                            // For a retired order the snapshot is returned as stored; this fill is
                            // not added to it and no DbUpateRow is raised.
                            if (webcode != "LIV" && networkid != "00000000")
                            {
                                ReplyObject.ReplyDr = _DelTmp[orderdate + webcode + networkid];
                            }
                            else
                            {
                                ReplyObject.ReplyDr = _DelTmp[brokerid + orderno];
                            }
                        }
                    }
                }
                // The detail table has its own lock, taken after the book's lock has been
                // released.
                lock (_MatchDetailReply)
                {
                    DataRow ReplyMatchDr = _MatchDetailReply.NewRow();
                    ReplyMatchDr["INVESTORACNO"] = investoracno;
                    ReplyMatchDr["SUBACT"] = subact;
                    ReplyMatchDr["ORDERNO"] = orderno;
                    ReplyMatchDr["TRADEDATE"] = orderdate;
                    ReplyMatchDr["MATCHTIME"] = matchtime;
                    ReplyMatchDr["BS"] = bs;
                    ReplyMatchDr["PRODUCTID"] = productid;
                    ReplyMatchDr["MATCHPRICE"] = matchprice;
                    ReplyMatchDr["MATCHQTY"] = matchquantity;
                    ReplyMatchDr["BS1"] = bs1;
                    ReplyMatchDr["PRODUCTID1"] = productid1;
                    ReplyMatchDr["MATCHPRICE1"] = matchprice1;
                    ReplyMatchDr["MATCHQTY1"] = matchquantity1;
                    ReplyMatchDr["BS2"] = bs2;
                    ReplyMatchDr["PRODUCTID2"] = productid2;
                    ReplyMatchDr["MATCHPRICE2"] = matchprice2;
                    ReplyMatchDr["MATCHQTY2"] = matchquantity2;
                    ReplyMatchDr["NETWORKID"] = networkid;
                    ReplyMatchDr["PRODUCTKIND"] = productkind;
                    ReplyMatchDr["OPENOFFSETFLAG"] = offset;
                    ReplyMatchDr["BROKERID"] = brokerid;
                    ReplyMatchDr["WEBCODE"] = webcode;
                    ReplyMatchDr["MATCHSEQ"] = matchseq;
                    ReplyMatchDr["MDATE"] = System.DateTime.Now.ToString(MDATE_FORMAT);
                    ReplyMatchDr["MULTIPLEKIND"] = Function.getMultipleKind(ReplyMatchDr["PRODUCTKIND"].ToString(), productid);
                    ReplyMatchDr["ORDERKIND"] = orderkind;
                    // The detail row is added, which applies the key check, then copied into a
                    // detached row for the caller and removed, leaving the table as it was.
                    _MatchDetailReply.Rows.Add(ReplyMatchDr);
                    ReplyObject.ReplyMatchDr = _MatchDetailReply.NewRow();
                    CopySrcToDesRow(ReplyObject.ReplyMatchDr, ReplyMatchDr);
                    _MatchDetailReply.Rows.Remove(ReplyMatchDr);
                }
            }
            catch (Exception ex)
            {
                onError(ex.StackTrace + ex.Message);
            }
            return ReplyObject;
        }
        /// <summary>
        /// Receiveds the delete reply.
        /// </summary>
        /// <param name="seq">The sequence.</param>
        /// <param name="NewSeq">The new sequence.</param>
        /// <param name="SOLNOBEXMessageTime">The SOLNOBEX message time.</param>
        /// <param name="buffer">The buffer.</param>
        /// <returns>ReplyObject.</returns>
        private ReplyObject ReceivedDeleteReply(string seq, string NewSeq, string SOLNOBEXMessageTime, byte[] buffer)
        {
            // Handles reduce and cancel replies. It adds the removed amount (before-quantity minus
            // after-quantity) to DELQTY, recomputes NOMATCHQTY and the status, appends "3", and
            // retires or marks the row like the other parsers.
            ReplyObject ReplyObject = new ReplyObject();
            try
            {
                ReplyObject.OldSeq = seq;
                ReplyObject.NewSeq = NewSeq;

                SockClientParserFunction.Reply Reply;
                Reply = new SockClientParserFunction.Reply();
                ParserStruct<SockClientParserFunction.Reply>.ByteArrayToStructure(buffer, 50, ref Reply);

                string networkid = Encoding.ASCII.GetString(Reply.NETWORKID);
                string productkind = Encoding.ASCII.GetString(Reply.PRODUCTKIND);
                string investoracno = Encoding.ASCII.GetString(Reply.INVESTORACNO);
                string subact = Encoding.ASCII.GetString(Reply.SUBACT);
                string exectype = Encoding.ASCII.GetString(Reply.EXECTYPE); ReplyObject.Exectype = exectype;
                string orderno = Encoding.ASCII.GetString(Reply.ORDERNO);
                string bs = Encoding.ASCII.GetString(Reply.BS);
                string productid = Encoding.ASCII.GetString(Reply.COMMODITYID);
                string ordertype = Encoding.ASCII.GetString(Reply.ORDERTYPE);
                decimal orderprice = decimal.Parse(Encoding.ASCII.GetString(Reply.ORDERPRICE));
                int orderquantity = int.Parse(Encoding.ASCII.GetString(Reply.ORDERQUANTITY));
                int afterqty = int.Parse(Encoding.ASCII.GetString(Reply.AFTERQUANTITY));
                int beforeqty = int.Parse(Encoding.ASCII.GetString(Reply.BEFOREQUANTITY));
                string brokerid = Encoding.ASCII.GetString(Reply.BROKERID);
                string orderdate = Encoding.ASCII.GetString(Reply.TRADEDATE);
                string ordertime = Encoding.ASCII.GetString(Reply.ORDERTIME);
                string webcode = Encoding.ASCII.GetString(Reply.WEBCODE);
                string sourcecode = Encoding.ASCII.GetString(Reply.SOURCECODE);
                string orderkind = Encoding.ASCII.GetString(Reply.ORDERKIND);
                seq = seq.Trim();
                // The six-digit time gains colons, as in ReceivedReply.
                ordertime = ordertime.Substring(0, 2) + ":" + ordertime.Substring(2, 2) + ":" + ordertime.Substring(4, 2);
                lock (_OrderReply)
                {
                    DataRow[] drSel;
                    DataRow dr;
                    // Sequence first when the packet carries one, then the routing key.
                    if (seq.Trim() != "")
                    {
                        _SeqData.TryGetValue(seq.Trim(), out dr);
                        if (dr == null)
                        {
                            if (webcode != "LIV" && networkid != "00000000")
                            {
                                _NetWorkidData.TryGetValue(orderdate + webcode + networkid, out dr);
                            }
                            else
                            {
                                _OrderNoData.TryGetValue(brokerid + orderno, out dr);
                            }
                        }
                    }
                    else
                    {
                        if (webcode != "LIV" && networkid != "00000000")
                        {
                            _NetWorkidData.TryGetValue(orderdate + webcode + networkid, out dr);
                        }
                        else
                        {
                            _OrderNoData.TryGetValue(brokerid + orderno, out dr);
                        }
                    }
                    if (dr == null)
                    {
                        drSel = new DataRow[0];
                    }
                    else
                    {
                        drSel = new DataRow[] { dr };
                    }

                    if (drSel.Length != 0)
                    {
                        drSel[0].BeginEdit();
                        drSel[0]["ORDERNO"] = orderno;
                        drSel[0]["TRADEDATE"] = orderdate;
                        drSel[0]["ORDERTIME"] = ordertime;
                        drSel[0]["SUBACT"] = subact;
                        drSel[0]["WEBCODE"] = webcode;
                        drSel[0]["ORDERKIND"] = orderkind;

                        // DELQTY grows by before minus after, capped so that ORDERQTY - MATCHQTY -
                        // DELQTY stays at zero or above. ORDERQTY 10, MATCHQTY 3 and DELQTY 0,
                        // with before 7 and after 2, give DELQTY 5. With DELQTY 2 and before 7,
                        // after 0, the total 9 would overshoot, so DELQTY becomes 7. With ORDERQTY
                        // 0 no cap applies.
                        if ((int)drSel[0]["ORDERQTY"] > 0)
                        {
                            if ((int)drSel[0]["ORDERQTY"] - (int)drSel[0]["MATCHQTY"] - ((int)drSel[0]["DELQTY"] + (beforeqty - afterqty)) >= 0) drSel[0]["DELQTY"] = (int)drSel[0]["DELQTY"] + (beforeqty - afterqty);
                            else drSel[0]["DELQTY"] = (int)drSel[0]["ORDERQTY"] - (int)drSel[0]["MATCHQTY"];
                        }
                        else drSel[0]["DELQTY"] = (int)drSel[0]["DELQTY"] + (beforeqty - afterqty);

                        // NOMATCHQTY is ORDERQTY - DELQTY - MATCHQTY floored at 0, computed only
                        // when ORDERQTY is positive; the first example above gives 10 - 5 - 3 = 2.
                        if ((int)drSel[0]["ORDERQTY"] > 0)
                        {
                            if ((int)drSel[0]["ORDERQTY"] - (int)drSel[0]["DELQTY"] - (int)drSel[0]["MATCHQTY"] > 0) drSel[0]["NOMATCHQTY"] = (int)drSel[0]["ORDERQTY"] - (int)drSel[0]["DELQTY"] - (int)drSel[0]["MATCHQTY"];
                            else drSel[0]["NOMATCHQTY"] = 0;
                        }
                        // With fills, condition "R" gives ORDEREDCANCEL for type "4" and
                        // ORDEREDDEL for "5", and any other condition gives ORDEREDCANCEL. Without
                        // fills, "4" gives ORDEREDCANCEL, while "5" gives ORDEREDCANCEL when
                        // nothing remains unmatched and ORDEREDDEL otherwise.
                        if (drSel[0]["STATUSCODE"].ToString() != "ERRDS48")
                            if ((int)drSel[0]["MATCHQTY"] > 0)
                            {
                                if (drSel[0]["ORDERCONDITION"].ToString() == "R")
                                {
                                    if (exectype == "4")
                                    {
                                        drSel[0]["ORDERSTATUS"] = ORDEREDCANCEL;
                                        drSel[0]["STATUSCODE"] = ORDEREDCANCEL_CODE;
                                    }
                                    else
                                    {
                                        drSel[0]["ORDERSTATUS"] = ORDEREDDEL;
                                        drSel[0]["STATUSCODE"] = ORDEREDDEL_CODE;
                                    }
                                }
                                else
                                {
                                    drSel[0]["ORDERSTATUS"] = ORDEREDCANCEL;
                                    drSel[0]["STATUSCODE"] = ORDEREDCANCEL_CODE;
                                }
                            }
                            else
                            {
                                if (exectype == "4")
                                {
                                    drSel[0]["ORDERSTATUS"] = ORDEREDCANCEL;
                                    drSel[0]["STATUSCODE"] = ORDEREDCANCEL_CODE;
                                }
                                else
                                {
                                    if ((int)drSel[0]["NOMATCHQTY"] == 0)
                                    {
                                        drSel[0]["ORDERSTATUS"] = ORDEREDCANCEL;
                                        drSel[0]["STATUSCODE"] = ORDEREDCANCEL_CODE;
                                    }
                                    else
                                    {
                                        drSel[0]["ORDERSTATUS"] = ORDEREDDEL;
                                        drSel[0]["STATUSCODE"] = ORDEREDDEL_CODE;
                                    }
                                }
                            }
                        drSel[0]["NETWORKID"] = networkid;
                        drSel[0]["MDATE"] = System.DateTime.Now.ToString(MDATE_FORMAT);
                        // The reduce or cancel code is appended before the retirement test below.
                        drSel[0]["RAWSTATUS"] = drSel[0]["RAWSTATUS"].ToString() + "3";
                        drSel[0].EndEdit();
                        ReplyObject.ReplyDr = _OrderReply.NewRow();
                        CopySrcToDesRow(ReplyObject.ReplyDr, drSel[0]);
                        // For example "123" with NOMATCHQTY 0 retires. "13", seen before any
                        // reply, becomes "13E" and stays live.
                        if ((int)drSel[0]["NOMATCHQTY"] == 0 && drSel[0]["RAWSTATUS"].ToString().Contains("2"))
                        {
                            if (webcode != "LIV" && networkid != "00000000") _DelTmp[orderdate + webcode + networkid] = ReplyObject.ReplyDr;
                            else _DelTmp[brokerid + orderno] = ReplyObject.ReplyDr;
                            _SeqData.Remove(seq);
                            if (webcode != "LIV" && networkid != "00000000") _NetWorkidData.Remove(orderdate + webcode + networkid);
                            else _OrderNoData.Remove(brokerid + orderno);
                            _OrderReply.Rows.Remove(drSel[0]);
                        }
                        else if (!drSel[0]["RAWSTATUS"].ToString().Contains("2"))
                        {
                            drSel[0]["RAWSTATUS"] = drSel[0]["RAWSTATUS"].ToString() + "E";
                        }
                    }
                    else
                    {
                        bool IsContains = false;
                        if (webcode != "LIV" && networkid != "00000000")
                        {
                            IsContains = _DelTmp.ContainsKey(orderdate + webcode + networkid);
                        }
                        else
                        {
                            IsContains = _DelTmp.ContainsKey(brokerid + orderno);
                        }
                        if (!IsContains)
                        {
                            // A row created from a reduce or cancel reply takes NOMATCHQTY from
                            // the after-quantity and DELQTY as before minus after, added to the 0
                            // default. ORDERQTY, MATCHQTY and ORDERPRICE stay 0, and
                            // ORDERCONDITION and OPENOFFSETFLAG are left unset.
                            dr = _OrderReply.NewRow();
                            dr["ORDERNO"] = orderno;
                            dr["TRADEDATE"] = orderdate;
                            dr["ORDERTIME"] = ordertime;
                            dr["INVESTORACNO"] = investoracno;
                            dr["SUBACT"] = subact;
                            dr["BS"] = bs;
                            dr["PRODUCTID"] = productid;

                            dr["PRODUCTKIND"] = productkind;
                            dr["NOMATCHQTY"] = afterqty;

                            dr["DELQTY"] = (int)dr["DELQTY"] + (beforeqty - afterqty);
                            if (exectype == "4")
                            {
                                dr["ORDERSTATUS"] = ORDEREDCANCEL;
                                dr["STATUSCODE"] = ORDEREDCANCEL_CODE;
                            }
                            else
                            {
                                dr["ORDERSTATUS"] = ORDEREDDEL;
                                dr["STATUSCODE"] = ORDEREDDEL_CODE;
                            }

                            dr["NETWORKID"] = networkid;
                            dr["SEQ"] = seq.Trim();

                            dr["BROKERID"] = brokerid;
                            dr["MULTIPLEKIND"] = Function.getMultipleKind(dr["PRODUCTKIND"].ToString(), productid);
                            dr["MDATE"] = System.DateTime.Now.ToString(MDATE_FORMAT);
                            dr["WEBCODE"] = webcode;
                            dr["ORDERKIND"] = orderkind;
                            dr["ORDERTYPE"] = ordertype;
                            dr["SOURCECODE"] = sourcecode;
                            // With no reply seen, the new row's history becomes "3E".
                            dr["RAWSTATUS"] = dr["RAWSTATUS"].ToString() + "3";
                            if (!dr["RAWSTATUS"].ToString().Contains("2"))
                            {
                                dr["RAWSTATUS"] = dr["RAWSTATUS"].ToString() + "E";
                            }
                            _OrderReply.Rows.Add(dr);
                            ReplyObject.ReplyDr = dr;
                            if (seq.Trim() != "")
                            {
                                _SeqData[seq.Trim()] = dr;
                            }
                            if (webcode != "LIV" && networkid != "00000000")
                            {
                                if (webcode.Trim().Length > 0 && networkid.Trim().Length > 0) _NetWorkidData[orderdate + webcode + networkid] = dr;
                            }
                            else
                            {
                                if (brokerid.Trim().Length > 0 && orderno.Trim().Length > 0) _OrderNoData[brokerid + orderno] = dr;
                            }
                        }
                        else
                        {
                            // For a retired order the snapshot is returned unchanged, and no event
                            // other than ReceivedReturn follows.
                            if (webcode != "LIV" && networkid != "00000000")
                            {
                                ReplyObject.ReplyDr = _DelTmp[orderdate + webcode + networkid];
                            }
                            else
                            {
                                ReplyObject.ReplyDr = _DelTmp[brokerid + orderno];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                onError(ex.StackTrace + ex.Message);
            }
            return ReplyObject;
        }
        #endregion

        #region Over ride method
        /// <summary>
        /// Execute user define on error
        /// </summary>
        /// <param name="msg">The message.</param>
        private void onError(string msg)
        {
            // With no Error subscriber, the message is dropped without any other trace.
            if (ErrorHandler != null)
            {
                ErrorHandler(msg);
            }
        }
        /// <summary>
        /// Execute user define on received action
        /// </summary>
        /// <param name="ReceiveAcion">The kind of packet received.</param>
        /// <param name="ReplyObject">ReplyObject - the parsed reply</param>
        private void onReceivedReturn(ReceivedAcion ReceiveAcion, ReplyObject ReplyObject)
        {
            // Raised only when there is a subscriber. Every caller in this class passes a newly
            // created ReplyObject, so the null check does not skip any of them.
            if (ReceivedReturnHandler != null)
            {
                if (ReplyObject != null) ReceivedReturnHandler(new ReceivedReturnEventArgs(ReceiveAcion, ReplyObject));
            }
        }

        /// <summary>
        /// Raises the row update notification.
        /// </summary>
        /// <param name="dr">The row.</param>
        private void onDbUpateRow(DataRow dr)
        {
            // With no subscriber, the updated snapshot stays only in DelTmp.
            if (DbUpateRowHandler != null)
            {
                DbUpateRowHandler(dr);
            }
        }

        #endregion
    }
}

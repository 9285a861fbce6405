/*
 * Value type holding four public string fields; the constructor sets all four at once, and a
 * default instance leaves each null.
 */
namespace BrilaNo
{
    struct AccountInfo
    {
        public string ACTNO_S;
        public string SUBACNO;
        public string FBHNO;
        public string IB;

        public AccountInfo(string actno_s, string subacno, string fbhno, string ib)
        {
            ACTNO_S = actno_s;
            SUBACNO = subacno;
            FBHNO = fbhno;
            IB = ib;
        }
    }
}

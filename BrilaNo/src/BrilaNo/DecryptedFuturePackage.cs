/*
 * Groups ten string request fields as public read-write properties with no logic or validation;
 * any property not set stays null.
 */
namespace BrilaNo
{
    class DecryptedFuturePackage
    {
        public string fbhno { get; set; }
        public string ib { get; set; }
        public string cust_id { get; set; }
        public string curr { get; set; }
        public string market { get; set; }
        public string qry_type { get; set; }
        public string group { get; set; }
        public string trader { get; set; }
        public string sta_date { get; set; }
        public string end_date { get; set; }
    }
}

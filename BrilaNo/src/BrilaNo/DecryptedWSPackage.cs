/*
 * Plain property bag of thirteen strings, two byte arrays and two string arrays, all public
 * get/set, with no logic; unset properties stay null.
 */
namespace BrilaNo
{
    class DecryptedWSPackage
    {
        public string company { get; set; }
        public string investorno { get; set; }
        public string id { get; set; }
        public string collect_id { get; set; }
        public string is_default { get; set; }
        /// <summary>
        /// When passed through CommonFunction.SerializeObject, these byte arrays become JSON arrays
        /// of numbers, not Base64 strings.
        /// </summary>
        public byte[] byt_data1 { get; set; }
        public byte[] byt_data2 { get; set; }
        public string no1 { get; set; }
        public string no2 { get; set; }
        public string time1 { get; set; }
        public string time2 { get; set; }
        public string kind { get; set; }
        public string page { get; set; }
        public string showdelete { get; set; }
        public string sort { get; set; }
        public string[] param1 { get; set; }
        public string[] param2 { get; set; }
    }
}

/*
 * Holds seven string fields and one string array, agdata, as settable public properties with no
 * logic; unset members stay null.
 */
namespace BrilaNo
{
    class DecryptedSSOPackage
    {
        public string id { get; set; }
        public string syscode { get; set; }
        public string sysver { get; set; }
        public string op { get; set; }
        public string np { get; set; }
        public string[] agdata { get; set; }
        public string ip { get; set; }
        public string publicip { get; set; }
    }
}

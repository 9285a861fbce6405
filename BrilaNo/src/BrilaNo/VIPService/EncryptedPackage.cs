namespace BrilaNo.VIPService
{
    /// <summary>
    /// Data contract of the VIP web service: the three Base64 parts that CommonFunction.ClientEncrypt
    /// builds. Nothing here calls the service itself.
    /// </summary>
    public class EncryptedPackage
    {
        public string EncryptedAesKey { get; set; }
        public string Iv { get; set; }
        public string CipherText { get; set; }
    }
}

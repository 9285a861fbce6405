/*
 * Two static helpers that work independently. ClientEncrypt applies hybrid encryption: it encrypts
 * the UTF-8 bytes of a string with a fresh AES-256-CBC key and IV, then encrypts that key with the
 * embedded RSA public key using OAEP padding, and returns all three parts Base64-encoded.
 * SerializeObject turns any object into JSON-like text by recursing over strings, primitives,
 * dates, sequences and public properties, and EscapeString escapes the string content.
 */
using System;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BrilaNo.VIPService;

namespace BrilaNo
{
    class CommonFunction
    {
        /// <summary>
        /// RSA 公鑰
        /// </summary>
        private static readonly string PublicRSAKey = "<RSAKeyValue><Modulus>xygZGUowoA3uuaBievORtmXsDMJirCF6pOESalqjYp4ev9RBNIwmEUVREDEyPTOvyex04A5bXHWoN2zboeTsHXkNa9FtMOJk8IICBOo3kodh7qsAKi7KtNbmBJUG9Km4K7AM6MbDcdlftS3QCgnmUgUidaXUNDc/AVcz4n6wNSJmNqPUysVkyK2C4yDkQZBxGmERW0CtOMaLeAX/I2rA37O+EUlz/FI4TOnpDFgTXpfEjuWXWCrJ/JRyoI6F5ItFcURYA99tRPwnfLGh1fwVYopzY4oLYIzStUUdBI6z/acxaIWeKKIdvBAraTFttrnD0MysJ0Sg+1uA3mzZ2kTrDQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// 用戶端加密 (AES+RSA)
        /// </summary>
        /// <param name="plainText">明文</param>
        /// <returns>EncryptedPackage 實體</returns>
        public static EncryptedPackage ClientEncrypt(string plainText)
        {
            // FromXmlString replaces the 2048-bit key made here with the imported one. Only the
            // public half is present, so this object can encrypt but not decrypt.
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                //Step 1 : 匯入 RSA 公鑰
                rsa.FromXmlString(PublicRSAKey);

                using (var aes = new AesManaged())
                {
                    aes.KeySize = 256;
                    aes.BlockSize = 128;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    //Step 2: 產生一組明文加密用的對稱金鑰(AES(256Bits))，及初始向量(IV(128Bits))
                    aes.GenerateKey();
                    // A new key and IV are made on each call, so encrypting the same text twice
                    // gives different ciphertext. The receiver needs both, which is why the IV is
                    // returned in Base64 beside the wrapped key.
                    aes.GenerateIV();

                    //Step 3: 明文加密(有加密過的資料:CipherText)
                    byte[] encryptedData;
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    {
                        byte[] plainData = Encoding.UTF8.GetBytes(plainText);
                        // PKCS7 padding rounds the output up to the next multiple of 16: 5 UTF-8
                        // bytes give 16, and 16 bytes give 32. The key is then wrapped with OAEP
                        // (the true argument), which limits a 2048-bit RSA key to small inputs;
                        // the 32-byte AES key fits.
                        encryptedData = encryptor.TransformFinalBlock(plainData, 0, plainData.Length);
                    }

                    //Step 4: 計算對稱金鑰的密文(有加密過的金鑰:AES Key)
                    byte[] encryptedKey = rsa.Encrypt(aes.Key, true);

                    //回傳:加密結果model
                    return new EncryptedPackage
                    {
                        EncryptedAesKey = Convert.ToBase64String(encryptedKey),
                        Iv = Convert.ToBase64String(aes.IV),
                        CipherText = Convert.ToBase64String(encryptedData)
                    };
                }
            }
        }

        public static string SerializeObject(object obj)
        {
            // Null at any depth, including null property values and null list items, is written as
            // the bare token null.
            if (obj == null) return "null";
            Type t = obj.GetType();

            // Strings are tested before IEnumerable because string also implements IEnumerable and
            // would otherwise come out as an array of characters.
            if (t == typeof(string))
            {
                return "\"" + EscapeString(obj.ToString()) + "\"";
            }
            else if (t.IsPrimitive || obj is decimal)
            {
                // ToLower is what turns the Boolean True into true; numbers keep their ToString
                // text.
                return obj.ToString().ToLower();
            }
            else if (obj is DateTime dt)
            {
                // No zone or milliseconds are written, so two DateTimes that differ only below a
                // second serialize the same.
                return $"\"{dt:yyyy-MM-dd HH:mm:ss}\"";
            }
            else if (obj is IEnumerable enumerable)
            {
                // Any other sequence, including arrays, lists and byte[], becomes a bracketed,
                // comma-separated list of recursively serialized items: byte[] {1, 2} gives [1,2],
                // and an empty sequence gives []. A dictionary yields KeyValuePair items, so each
                // entry appears as an object with Key and Value.
                StringBuilder arraySb = new StringBuilder();
                arraySb.Append("[");
                bool first = true;
                foreach (var item in enumerable)
                {
                    if (!first) arraySb.Append(",");
                    arraySb.Append(SerializeObject(item));
                    first = false;
                }
                arraySb.Append("]");
                return arraySb.ToString();
            }

            // Anything else becomes an object of its public instance properties, in the order
            // reflection returns them. Fields are not read, so an AccountInfo, whose members are
            // fields, serializes as {}.
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            var props = t.GetProperties();
            for (int i = 0; i < props.Length; i++)
            {
                var value = props[i].GetValue(obj, null);
                sb.Append("\"" + props[i].Name + "\":" + SerializeObject(value));
                // A comma follows every property except the last, so no trailing comma appears.
                if (i < props.Length - 1) sb.Append(",");
            }
            sb.Append("}");
            return sb.ToString();
        }

        private static string EscapeString(string s)
        {
            // Backslashes are doubled first. Doing it later would also double the backslashes
            // added for quotes and line breaks. Other control characters become \u escapes.
            return string.Concat(s.Replace("\\", "\\\\").Replace("\"", "\\\"")
                    .Replace("\n", "\\n").Replace("\r", "\\r")
                    .Select(c => c < ' ' ? "\\u" + ((int)c).ToString("x4") : c.ToString()));
        }
    }
}

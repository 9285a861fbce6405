/*
 * Checks the JSON that CommonFunction.SerializeObject produces for the request package types and
 * for plain values, and the sizes and randomness of ClientEncrypt's three Base64 parts.
 */
using System;
using System.Text;
using BrilaNo;
using Xunit;

namespace Tests
{
    public class CommonFunctionTests
    {
        [Fact]
        public void SerializesTheRequestPackages()
        {
            // The id holds a quote, a backslash and CR LF, which must come out as \", \\, \r and
            // \n. Unset fields appear as null, in declaration order.
            var sso = new DecryptedSSOPackage { id = "a\"b\\c\r\nd", agdata = new[] { "x", "y" } };
            Assert.Equal("{\"id\":\"a\\\"b\\\\c\\r\\nd\",\"syscode\":null,\"sysver\":null,\"op\":null,\"np\":null,\"agdata\":[\"x\",\"y\"],\"ip\":null,\"publicip\":null}",
                CommonFunction.SerializeObject(sso));
            var ws = new DecryptedWSPackage { company = "C", byt_data1 = new byte[] { 1, 200 } };
            Assert.Contains("\"byt_data1\":[1,200],\"byt_data2\":null", CommonFunction.SerializeObject(ws));
            Assert.StartsWith("{\"fbhno\":\"F001\",\"ib\":null,", CommonFunction.SerializeObject(new DecryptedFuturePackage { fbhno = "F001" }));
            Assert.Equal("[true,false,12.5]", CommonFunction.SerializeObject(new object[] { true, false, 12.5m }));
            // The 123 milliseconds are dropped from the output.
            Assert.Equal("\"2026-12-13 09:05:07\"", CommonFunction.SerializeObject(new DateTime(2026, 12, 13, 9, 5, 7, 123)));
        }

        [Fact]
        public void ClientEncryptPacksKeyIvAndCipherText()
        {
            string text = "委託" + "12345678901234";
            var a = CommonFunction.ClientEncrypt(text);
            Assert.Equal(256, Convert.FromBase64String(a.EncryptedAesKey).Length);
            Assert.Equal(16, Convert.FromBase64String(a.Iv).Length);
            Assert.Equal(20, Encoding.UTF8.GetByteCount(text));
            // 20 plaintext bytes give 32 cipher bytes, two 16-byte blocks.
            Assert.Equal(32, Convert.FromBase64String(a.CipherText).Length);
            var b = CommonFunction.ClientEncrypt(text);
            // Two calls on the same text differ in both the cipher text and the wrapped key.
            Assert.NotEqual(a.CipherText, b.CipherText);
            Assert.NotEqual(a.EncryptedAesKey, b.EncryptedAesKey);
        }
    }
}

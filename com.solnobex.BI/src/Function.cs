/*
 * Static helpers that convert order-message fields to program values and back. They split a
 * combined product id into its two legs, pack prices as fixed-width digit text or big-endian
 * binary integers and read them back, encode numeric ids in base 36, and AES-encrypt byte
 * payloads. getMultipleKind picks the separator that getMultipleProductID then uses to choose a
 * cutting layout. setPrice writes digits that getPrice reads back for the same h and t,
 * setPriceCOMP reverses getPriceCOMP, String2Int reverses Int2String, and AESDecrypt reverses
 * AESEncrypt because both build the same key and IV. No method keeps state between calls.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.IO;

namespace com.solnobex.BI
{
    public class Function
    {
        /// <summary>
        /// 判斷落格種類
        /// </summary>
        /// <param name="ProductKind"></param>
        /// <param name="ProductId"></param>
        /// <returns></returns>
        public static String getMultipleKind(String ProductKind, String ProductId)
        {
            String Kind = "0";
   
            int iLength = ProductId.Trim().Length;

            // Only product kind "3" looks inside the id, testing '/', ':' and '-' in that order so
            // the first one found wins, e.g. "ABC12345AB:CD" gives ":"; kind "4" is always "/",
            // and any other kind or an id with no separator gives "0", which getMultipleProductID
            // maps to two empty legs.
            switch (ProductKind)
            {
                //選擇權
                case "3":
                    if (ProductId.Contains("/"))
                    {
                        Kind = "/";
                    }
                    else if (ProductId.Contains(":"))
                    {
                        Kind = ":";
                    }
                    else if (ProductId.Contains("-"))
                    {
                        Kind = "-";
                    }
                    else
                    {
                        Kind = "0";
                    }
                    break;
                case "4":
                    Kind = "/";
                    break;
                default:
                    break;
            }

            return Kind;
        }

        /// <summary>
        /// 取得複式商品代號
        /// </summary>
        /// <param name="MultipleKind"></param>
        /// <param name="ProductId"></param>
        /// <returns></returns>
        public static String[] getMultipleProductID(String MultipleKind, String ProductId)
        {
            // Both entries stay null when the kind is unknown or the trimmed length matches no
            // layout below, so a caller sees null there rather than the empty strings that kind
            // "0" gives.
            String[] arrProductID = new string[2];

            // The layout is chosen by the trimmed length, but the substrings are cut from
            // ProductId as given, so the id is expected to carry no leading blanks.
            int iLength = ProductId.Trim().Length;

            String strFirstFlag, strSecondFlag, strFirstMonth, strSecondMonth, strFirstStrik, strSecondStrick;

            switch (MultipleKind)
            {
                case "0":
                    arrProductID[0] = "";
                    arrProductID[1] = "";
                    break;
                case "/":
                    switch (iLength)
                    {
                        // A shared 3-char prefix with two 2-char tails: "ABC01/02" gives "ABC01"
                        // and "ABC02".
                        case 8:
                            strFirstFlag = strSecondFlag = ProductId.Substring(0, 3);
                            strFirstMonth = ProductId.Substring(3, 2);
                            strSecondMonth = ProductId.Substring(6, 2);
                            arrProductID[0] = strFirstFlag + strFirstMonth;
                            arrProductID[1] = strSecondFlag + strSecondMonth;
                            break;
                        // Each leg has its own 3-char prefix: "ABC01/DEF02" gives "ABC01" and
                        // "DEF02".
                        case 11:
                            strFirstFlag = ProductId.Substring(0, 3);
                            strSecondFlag = ProductId.Substring(6, 3);
                            strFirstMonth = ProductId.Substring(3, 2);
                            strSecondMonth = ProductId.Substring(9, 2);
                            arrProductID[0] = strFirstFlag + strFirstMonth;
                            arrProductID[1] = strSecondFlag + strSecondMonth;
                            break;
                        // A shared 8-char head, then the 2-char tails at index 8 and 11:
                        // "ABC12345AB/CD" gives "ABC12345AB" and "ABC12345CD".
                        case 13:
                            strFirstFlag = strSecondFlag = ProductId.Substring(0, 3);
                            strFirstMonth = strSecondMonth = ProductId.Substring(3, 5);
                            strFirstStrik = ProductId.Substring(8, 2);
                            strSecondStrick = ProductId.Substring(11, 2);
                            arrProductID[0] = strFirstFlag + strFirstMonth + strFirstStrik;
                            arrProductID[1] = strSecondFlag + strSecondMonth + strSecondStrick;
                            break;
                        // Two layouts share this length and are told apart by where the '/' sits.
                        // At index 10, each leg has its own prefix but reuses the 5 chars at index
                        // 3, so "ABC12345XY/DEFZW" gives "ABC12345XY" and "DEF12345ZW". Otherwise
                        // the separator is at index 8 and the tail at 14 is shared, so
                        // "ABC12345/67890XY" gives "ABC12345XY" and "ABC67890XY".
                        case 16:
                            if (ProductId.Substring(10, 1) == "/")
                            {
                                strFirstFlag = ProductId.Substring(0, 3);
                                strSecondFlag = ProductId.Substring(11, 3);
                                strFirstStrik = strSecondStrick = ProductId.Substring(3, 5);
                                strFirstMonth = ProductId.Substring(8, 2);
                                strSecondMonth = ProductId.Substring(14, 2);
                                arrProductID[0] = strFirstFlag + strFirstStrik + strFirstMonth;
                                arrProductID[1] = strSecondFlag + strSecondStrick + strSecondMonth;
                            }
                            else
                            {
                                strFirstFlag = strSecondFlag = ProductId.Substring(0, 3);
                                strFirstStrik = ProductId.Substring(3, 5);
                                strSecondStrick = ProductId.Substring(9, 5);
                                strSecondMonth = strFirstMonth = ProductId.Substring(14, 2);
                                arrProductID[0] = strFirstFlag + strFirstStrik + strFirstMonth;
                                arrProductID[1] = strSecondFlag + strSecondStrick + strSecondMonth;
                            }
                            break;
                    }
                    break;
                case ":":
                    switch (iLength)
                    {
                        // Same cut as the "-" case: "ABC12345AB:CD" gives "ABC12345AB" and
                        // "ABC12345CD".
                        case 13:
                            strFirstFlag = strSecondFlag = ProductId.Substring(0, 3);
                            strFirstStrik = strFirstMonth = ProductId.Substring(3, 5);
                            strSecondMonth = ProductId.Substring(8, 2);
                            strSecondStrick = ProductId.Substring(11, 2);
                            arrProductID[0] = strFirstFlag + strFirstStrik + strSecondMonth;
                            arrProductID[1] = strSecondFlag + strFirstMonth + strSecondStrick;
                            break;
                        // Both legs share the 3-char prefix but have their own 5-char middle and
                        // 2-char tail: "ABC12345AB:67890CD" gives "ABC12345AB" and "ABC67890CD".
                        case 18:
                            strFirstFlag = strSecondFlag = ProductId.Substring(0, 3);
                            strFirstStrik = ProductId.Substring(3, 5);
                            strSecondMonth = ProductId.Substring(11, 5);
                            strFirstMonth = ProductId.Substring(8, 2);
                            strSecondStrick = ProductId.Substring(16, 2);
                            arrProductID[0] = strFirstFlag + strFirstStrik + strFirstMonth;
                            arrProductID[1] = strSecondFlag + strSecondMonth + strSecondStrick;
                            break;
                    }
                    break;
                // There is no length check here: an id shorter than 13 characters makes Substring
                // throw ArgumentOutOfRangeException, and a longer one is cut as if it were 13
                // long.
                case "-":
                    strFirstFlag = strSecondFlag = ProductId.Substring(0, 3);
                    strFirstStrik = strFirstMonth = ProductId.Substring(3, 5);
                    strSecondMonth = ProductId.Substring(8, 2);
                    strSecondStrick = ProductId.Substring(11, 2);
                    arrProductID[0] = strFirstFlag + strFirstStrik + strSecondMonth;
                    arrProductID[1] = strSecondFlag + strFirstMonth + strSecondStrick;
                    break;
                default:
                    break;
            }
            return arrProductID;
        }

        /// <summary>
        /// 價格轉換 1100-0000000000
        /// </summary>
        /// <param name="h"></param>
        /// <param name="t"></param>
        /// <param name="OrderPrice"></param>
        /// <returns></returns>
        public static decimal getPrice(int h, int t, string OrderPrice)
        {
            // Takes h digits before the point and the next t after it: with h=4 and t=2, "001250"
            // becomes "0012.50" and parses to 12.50. Characters past h+t are ignored, and a string
            // shorter than h+t throws.
            return Decimal.Parse(OrderPrice.Substring(0, h) + "." + OrderPrice.Substring(h, t));
        }

        /// <summary>
        /// 價格轉換 1100.0000000000
        /// </summary>
        /// <param name="h"></param>
        /// <param name="t"></param>
        /// <param name="OrderPrice"></param>
        /// <returns></returns>
        public static byte[] setPriceByte(int h, int t, decimal OrderPrice)
        {
            // The sign is dropped, so -12.5 and 12.5 produce the same bytes.
            if (OrderPrice < 0)
            {
                OrderPrice = OrderPrice * -1;
            }
            // The integer part is zero-padded to h but never cut, and the fraction is padded with
            // zeros and then truncated to t digits, not rounded. With h=4 and t=2, 12.5 becomes
            // "001250" and 1.239 becomes "000123", written as ASCII.
            String[] p = OrderPrice.ToString().Split('.');
            if (p.Length > 1)
            {
                return System.Text.Encoding.ASCII.GetBytes(p[0].PadLeft(h, '0') + p[1].PadRight(t, '0').Substring(0, t));
            }
            else
            {
                return System.Text.Encoding.ASCII.GetBytes(p[0].PadLeft(h, '0') + "0".PadRight(t, '0'));
            }
        }
        /// <summary>
        /// 價格轉換 1100-0000000000
        /// </summary>
        /// <param name="h"></param>
        /// <param name="t"></param>
        /// <param name="OrderPrice"></param>
        /// <returns></returns>
        public static string setPrice(int h, int t, decimal OrderPrice)
        {
            // Gives the same digits as setPriceByte, but as a string; getPrice with the same h and
            // t reads them back, minus the dropped sign.
            if (OrderPrice < 0)
            {
                OrderPrice = OrderPrice * -1;
            }
            String[] p = OrderPrice.ToString().Split('.');
            if (p.Length > 1)
            {
                return p[0].PadLeft(h, '0') + p[1].PadRight(t, '0').Substring(0, t);
            }
            else
            {
                return p[0].PadLeft(h, '0') + "0".PadRight(t, '0');
            }
        }

        /// <summary>
        /// Packs a price as a scaled integer in big-endian order: 8 bytes when h+t exceeds 9, 4
        /// when it exceeds 4, and 2 otherwise. An empty Sign selects the unsigned type and any
        /// other value the signed one.
        /// </summary>
        public static byte[] getPriceCOMP(string Sign, int h, int t, decimal Price)
        {
            int Length = h + t;
            string[] Prices = Price.ToString().Split('.');
            string OrderPrice = "0";
            byte[] result = null;
            if (Prices.Length > 1)
            {
                // The integer part is padded with spaces rather than zeros, which Parse accepts as
                // leading white space. With h=4 and t=2, 12.5 becomes "  1250", is parsed as 1250
                // and is written as 00 00 04 E2.
                OrderPrice = Prices[0].PadLeft(h, ' ') + Prices[1].PadRight(t, '0').Substring(0, t);
                if (Length > 9)
                {
                    // BitConverter writes in machine order, so on little-endian hosts the array is
                    // reversed to put the most significant byte first. A digit string too large
                    // for the chosen width, or a negative price with an empty Sign, makes Parse
                    // throw OverflowException.
                    result = Sign == "" ? BitConverter.GetBytes(UInt64.Parse(OrderPrice)) : BitConverter.GetBytes(Int64.Parse(OrderPrice));
                    if (BitConverter.IsLittleEndian) Array.Reverse(result);
                }
                else if (Length > 4)
                {
                    result = Sign == "" ? BitConverter.GetBytes(UInt32.Parse(OrderPrice)) : BitConverter.GetBytes(Int32.Parse(OrderPrice));
                    if (BitConverter.IsLittleEndian) Array.Reverse(result);
                }
                else
                {
                    result = Sign == "" ? BitConverter.GetBytes(UInt16.Parse(OrderPrice)) : BitConverter.GetBytes(Int16.Parse(OrderPrice));
                    if (BitConverter.IsLittleEndian) Array.Reverse(result);
                }
            }
            else
            {
                // A whole number gets t zeros appended, so 12 with t=2 is parsed as 1200.
                OrderPrice = Prices[0].PadLeft(h, ' ') + "".PadRight(t, '0');
                if (Length > 9)
                {
                    result = Sign == "" ? BitConverter.GetBytes(UInt64.Parse(OrderPrice)) : BitConverter.GetBytes(Int64.Parse(OrderPrice));
                    if (BitConverter.IsLittleEndian) Array.Reverse(result);
                }
                else if (Length > 4)
                {
                    result = Sign == "" ? BitConverter.GetBytes(UInt32.Parse(OrderPrice)) : BitConverter.GetBytes(Int32.Parse(OrderPrice));
                    if (BitConverter.IsLittleEndian) Array.Reverse(result);
                }
                else
                {
                    result = Sign == "" ? BitConverter.GetBytes(UInt16.Parse(OrderPrice)) : BitConverter.GetBytes(Int16.Parse(OrderPrice));
                    if (BitConverter.IsLittleEndian) Array.Reverse(result);
                }
            }
            return result;
        }

        /// <summary>
        /// Reverses getPriceCOMP, so h and t must match the values used to pack: h+t decides how
        /// many bytes are read from the start of Price, and t decides where the point goes.
        /// </summary>
        public static string setPriceCOMP(string Sign, int h, int t, byte[] Price)
        {
            int Length = h + t;
            string OrderPrice = "";
            // The array is cloned before reversing so the caller's bytes keep their big-endian
            // order. The reversal assumes Price holds exactly the 8, 4 or 2 bytes for this width.
            if (BitConverter.IsLittleEndian) Array.Reverse(Price = (byte[])Price.Clone());
            if (Length > 9)
            {
                if (t > 0)
                {
                    OrderPrice = Sign == "" ? BitConverter.ToUInt64(Price, 0).ToString() : BitConverter.ToInt64(Price, 0).ToString();
                    // Left-padding to h+t gives at least t digits before the point is inserted:
                    // 1250 with h=4 and t=2 becomes "001250" and then "0012.50".
                    OrderPrice = OrderPrice.PadLeft(Length, '0');
                    OrderPrice = OrderPrice.Substring(0, OrderPrice.Length - t) + "." + OrderPrice.Substring(OrderPrice.Length - t, t);
                }
                else
                {
                    OrderPrice = Sign == "" ? BitConverter.ToUInt64(Price, 0).ToString() : BitConverter.ToInt64(Price, 0).ToString();
                }
            }
            else if (Length > 4)
            {
                if (t > 0)
                {
                    OrderPrice = Sign == "" ? BitConverter.ToUInt32(Price, 0).ToString() : BitConverter.ToInt32(Price, 0).ToString();
                    OrderPrice = OrderPrice.PadLeft(Length, '0');
                    OrderPrice = OrderPrice.Substring(0, OrderPrice.Length - t) + "." + OrderPrice.Substring(OrderPrice.Length - t, t);
                }
                else
                {
                    OrderPrice = Sign == "" ? BitConverter.ToUInt32(Price, 0).ToString() : BitConverter.ToInt32(Price, 0).ToString();
                }
            }
            else
            {
                if (t > 0)
                {
                    OrderPrice = Sign == "" ? BitConverter.ToUInt16(Price, 0).ToString() : BitConverter.ToInt16(Price, 0).ToString();
                    OrderPrice = OrderPrice.PadLeft(Length, '0');
                    OrderPrice = OrderPrice.Substring(0, OrderPrice.Length - t) + "." + OrderPrice.Substring(OrderPrice.Length - t, t);
                }
                else
                {
                    OrderPrice = Sign == "" ? BitConverter.ToUInt16(Price, 0).ToString() : BitConverter.ToInt16(Price, 0).ToString();
                }
            }
            // Leading zeros are trimmed, so "0012.50" returns "12.50", and a value below 1 keeps
            // no zero before the point (5 with t=2 gives ".05"). PadLeft(1, '0') only matters when
            // everything was trimmed, turning zero with t=0 back into "0".
            return OrderPrice.TrimStart('0').PadLeft(1, '0');
        }

        /// <summary>
        /// 轉換印固平台的REQUESTID
        /// </summary>
        /// <param name="intValue"></param>
        /// <returns></returns>
        public static string Int2String(long intValue)
        {
            string result = string.Empty; // result願意存放轉化後的字符串   
            
            // This is the base-36 digit alphabet: each character's index is its digit value, and
            // String2Int uses the same one.
            string seedValue = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            // Zero yields an empty string because the loop never runs. Each pass takes the lowest
            // base-36 digit and prepends it, so 100 gives 28 ('S') and then 2, returning "2S". A
            // negative value gives a negative remainder, and Substring throws.
            while (intValue != 0)
            {
                int iIndex = (int)(intValue % seedValue.Length);

                result = seedValue.Substring(iIndex, 1) + result;

                intValue /= seedValue.Length;

            }

            return result;
        }

        /// <summary>
        /// 將印固posid轉換繳回數字
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static long String2Int(String strValue)
        {
            // Any character outside upper-case A-Z and 0-9, lower case included, makes the result
            // 0, the same value an empty string yields.
            Regex reg = new Regex("[^A-Z0-9]");
            if (!reg.IsMatch(strValue))
            {
                long result = 0;

                String seedValue = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

                // Leading zeros are stripped; an all-zero string is left unchanged and still sums
                // to 0.
                for (int i = 0; i < strValue.Length; i++)
                {
                    if (strValue.Substring(i, 1) != "0")
                    {
                        strValue = strValue.Substring(i, strValue.Length - i);
                        break;
                    }
                }
                //然後我們把長度的每個位數轉化為數字,然後通過除餘求出後位的數字的值,比如6379,個位的大小就是9,然後10位(也就是制定基數)就是7 
                for (int i = 0; i < strValue.Length; i++)
                {
                    int temp = seedValue.IndexOf(strValue.Substring(i, 1));

                    // The place value comes from Math.Pow as a double and is cast to long, so "2S"
                    // sums 2 × 36 + 28 × 1 = 100.
                    long PlaceValue = (long)System.Math.Pow(seedValue.Length, strValue.Length - 1 - i);

                    result += temp * PlaceValue;

                }

                return result;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Encrypts the ASCII bytes of plainText, where characters outside ASCII become '?'. The
        /// ciphertext is exactly as long as the input because 8-bit CFB without padding works byte
        /// by byte.
        /// </summary>
        public static byte[] AESEncrypt(string plainText)
        {
            byte[] EncryptBytes = Encoding.ASCII.GetBytes(plainText);
            byte[] Encrypted;

            string kvPassword = "CHANGE_ME_KEY";

            // The key and IV come from the same string, padded right and left with '_' to 16
            // characters, to fit the 128-bit key and block sizes set below. AESDecrypt derives
            // them the same way, and the two must stay in step.
            byte[] Key = Encoding.ASCII.GetBytes(kvPassword.PadRight(16, '_'));
            byte[] Vector = Encoding.ASCII.GetBytes(kvPassword.PadLeft(16, '_'));

            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                rijAlg.BlockSize = 128;
                rijAlg.KeySize = 128;
                rijAlg.Mode = CipherMode.CFB;
                rijAlg.FeedbackSize = 8;
                rijAlg.Padding = PaddingMode.None;
                rijAlg.Key = Key;
                rijAlg.IV = Vector;

                using (ICryptoTransform encryptor = rijAlg.CreateEncryptor())
                {
                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            using (BinaryWriter swEncrypt = new BinaryWriter(csEncrypt, Encoding.ASCII))
                            {
                                swEncrypt.Write(EncryptBytes);
                                // Closing the writer closes the CryptoStream, which flushes its
                                // final block into msEncrypt. ToArray has to come after this, and
                                // it still works on the closed MemoryStream.
                                swEncrypt.Close();
                                Encrypted = msEncrypt.ToArray();
                            }
                        }
                    }
                }
            }
            return Encrypted;
        }

        /// <summary>
        /// Inverse of AESEncrypt, using the same key, IV, mode and feedback size; it returns raw
        /// bytes and leaves text decoding to the caller.
        /// </summary>
        public static byte[] AESDecrypt(byte[] cipherBytes)
        {
            byte[] plaintext;

            string kvPassword = "CHANGE_ME_KEY";

            byte[] Key = Encoding.ASCII.GetBytes(kvPassword.PadRight(16, '_'));
            byte[] Vector = Encoding.ASCII.GetBytes(kvPassword.PadLeft(16, '_'));

            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                rijAlg.BlockSize = 128;
                rijAlg.KeySize = 128;
                rijAlg.Mode = CipherMode.CFB;
                rijAlg.FeedbackSize = 8;
                rijAlg.Padding = PaddingMode.None;
                rijAlg.Key = Key;
                rijAlg.IV = Vector;

                using (ICryptoTransform decryptor = rijAlg.CreateDecryptor())
                {
                    using (MemoryStream msDecrypt = new MemoryStream(cipherBytes))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (BinaryReader srDecrypt = new BinaryReader(csDecrypt, Encoding.ASCII))
                            {
                                // The cipher adds no padding, so the plaintext is as long as the
                                // ciphertext.
                                plaintext = srDecrypt.ReadBytes(cipherBytes.Length);  //用srDecrypt來進行解密
                            }
                        }
                    }
                }
            }
            return plaintext;
        }
    }
}

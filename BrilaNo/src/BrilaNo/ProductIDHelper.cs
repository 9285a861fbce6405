/*
 * Converts between option expiry dates and the contract codes used here: letter codes for the Nth
 * weekday of a month, TX/MX-style weekly product classes, week names such as W2 or F3, and
 * call/put month letters. GetExpiryZ and GetWeekCodeFromDate both compute weekdays with Zeller's
 * congruence and share WeekMap, so a letter added there changes both directions. All state is
 * read-only lookup tables built when the type loads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrilaNo
{
    internal static class ProductIDHelper
    {
        #region ─── 期交所到期日 ───

        /// <summary>
        /// Month lengths for a non-leap year, January first; GetExpiryZ raises February to 29 in
        /// leap years.
        /// </summary>
        private static readonly int[] DaysInMonth = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
        /// <summary>
        /// Maps a week letter to (occurrence, weekday). No letter is given for the third Wednesday,
        /// so GetWeekCodeFromDate and GetWeekLetter return blank for that pair.
        /// </summary>
        private static readonly Dictionary<char, WeekInfo> WeekMap = new Dictionary<char, WeekInfo>
{
    // 第 1 個
    { 'A', new WeekInfo(1, 1) }, // 週一
    { 'F', new WeekInfo(1, 2) }, // 週二
    { 'K', new WeekInfo(1, 3) }, // 週三
    { 'P', new WeekInfo(1, 4) }, // 週四
    { 'U', new WeekInfo(1, 5) }, // 週五

    // 第 2 個
    { 'B', new WeekInfo(2, 1) }, // 週一
    { 'G', new WeekInfo(2, 2) }, // 週二
    { 'L', new WeekInfo(2, 3) }, // 週三
    { 'Q', new WeekInfo(2, 4) }, // 週四
    { 'V', new WeekInfo(2, 5) }, // 週五

    // 第 3 個
    { 'C', new WeekInfo(3, 1) }, // 週一
    { 'H', new WeekInfo(3, 2) }, // 週二
    { 'R', new WeekInfo(3, 4) }, // 週四
    { 'X', new WeekInfo(3, 5) }, // 週五

    // 第 4 個
    { 'D', new WeekInfo(4, 1) }, // 週一
    { 'I', new WeekInfo(4, 2) }, // 週二
    { 'M', new WeekInfo(4, 3) }, // 週三
    { 'S', new WeekInfo(4, 4) }, // 週四
    { 'Y', new WeekInfo(4, 5) }, // 週五

    // 第 5 個
    { 'E', new WeekInfo(5, 1) }, // 週一
    { 'J', new WeekInfo(5, 2) }, // 週二
    { 'N', new WeekInfo(5, 3) }, // 週三
    { 'T', new WeekInfo(5, 4) }, // 週四
    { 'Z', new WeekInfo(5, 5) }  // 週五
};
        /// <summary>
        /// Occurrence is the Nth such weekday in the month (1–5). Weekday uses 1=Monday..5=Friday,
        /// which matches the Sunday=0 day numbers the methods below compute.
        /// </summary>
        public struct WeekInfo
        {
            public int Occurrence;
            public int Weekday;

            public WeekInfo(int occurrence, int weekday)
            {
                Occurrence = occurrence;
                Weekday = weekday;
            }
        }
        /// <summary>
        /// Returns the expiry as yyyymmdd. It returns 0 for a year before 1900, for a month outside
        /// 1–12, or for an Nth weekday the month does not have.
        /// </summary>
        public static int GetExpiryZ(int year, int month, string kind_id, string weekCode = "")
        {
            if (year < 1900 || month < 1 || month > 12)
                return 0;

            // 預設值
            int weekday = 3; // Wednesday
            int occurrence = 3; // 第 3 個

            // 如果有指定 WeekCode → 優先處理
            WeekInfo info;
            // A week code found in WeekMap takes priority over kind_id; only its first character
            // is read.
            if (!string.IsNullOrWhiteSpace(weekCode) && WeekMap.TryGetValue(weekCode[0], out info))
            {
                occurrence = info.Occurrence;
                weekday = info.Weekday;
            }
            else
            {
                // 否則依據 kind_id 特例覆蓋
                char third = '3';
                // The third character of kind_id is used only with a TX or MX prefix; any other
                // kind_id keeps '3', the third Wednesday.
                if (!string.IsNullOrEmpty(kind_id) && kind_id.Length >= 3)
                {
                    string prefix = kind_id.Substring(0, 2);
                    if (prefix == "TX" || prefix == "MX")
                    {
                        third = kind_id[2];
                    }
                }

                switch (third)
                {
                    // 月份結算：第 3 個週三
                    case '3':
                    case 'F':
                    case 'O':
                        weekday = 3; // Wednesday
                        occurrence = 3; // 第 3 個
                        break;

                    // 僅週三結算：依數字
                    case '1': weekday = 3; occurrence = 1; break;
                    case '2': weekday = 3; occurrence = 2; break;
                    case '4': weekday = 3; occurrence = 4; break;
                    case '5': weekday = 3; occurrence = 5; break;

                    // 週五結算
                    case 'U': weekday = 5; occurrence = 1; break; // 第一個週五
                    case 'V': weekday = 5; occurrence = 2; break; // 第二個週五
                    case 'X': weekday = 5; occurrence = 3; break; // 第三個週五
                    case 'Y': weekday = 5; occurrence = 4; break; // 第四個週五
                    case 'Z': weekday = 5; occurrence = 5; break; // 第五個週五

                    // 預設：保留第三個週三
                    default:
                        weekday = 3;
                        occurrence = 3;
                        break;
                }
            }

            // 計算該月1號的星期幾
            int m = month;
            int y = year;
            // Zeller's congruence treats January and February as months 13 and 14 of the previous
            // year.
            if (m < 3)
            {
                m += 12;
                y -= 1;
            }
            int k = 1;
            int q = y % 100;
            int j = y / 100;
            // Zeller's congruence for day 1 gives 0=Saturday; the shift below converts it to
            // Sunday=0. For March 2024, h=146, 146%7=6 (Friday), so firstDow=5.
            int h = k + 13 * (m + 1) / 5 + q + q / 4 + j / 4 + 5 * j;
            int firstWeekday = h % 7;
            if (firstWeekday < 0) firstWeekday += 7;
            int firstDow = (firstWeekday + 6) % 7; // Sunday=0

            // 找出第一個符合 weekday 的日期
            int offset = (weekday - firstDow + 7) % 7;
            int firstTarget = 1 + offset;

            // 找第 N 個
            int day = firstTarget + (occurrence - 1) * 7;

            // 檢查天數合法性
            int daysInMonth = DaysInMonth[month - 1];
            if (month == 2 && (year % 400 == 0 || (year % 4 == 0 && year % 100 != 0)))
                daysInMonth = 29;

            // A fifth occurrence can run past the month's end. For example, in a 30-day month
            // starting on Friday the fifth Wednesday would be day 34, so the method gives 0.
            if (day > daysInMonth)
            {
                return 0;
            }

            return year * 10000 + month * 100 + day;
        }


        #endregion
        #region ─── WeekCode ───
        /// <summary>
        /// Reverses the WeekMap side of GetExpiryZ: it works out which occurrence of its weekday
        /// the date is and returns that letter. It returns a space for weekends and for pairs with
        /// no letter; 2024-03-20 is a third Wednesday, so it gives ' '.
        /// </summary>
        public static char GetWeekCodeFromDate(int year, int month, int day)
        {
            // 計算該日是星期幾
            int m = month;
            int y = year;
            if (m < 3)
            {
                m += 12;
                y -= 1;
            }
            int q = y % 100;
            int j = y / 100;
            int h = day + 13 * (m + 1) / 5 + q + q / 4 + j / 4 + 5 * j;
            int dayWeekday = h % 7;
            if (dayWeekday < 0) dayWeekday += 7;
            int dayDow = (dayWeekday + 6) % 7;
            // Saturday (6) and Sunday (0) have no codes.
            if (dayDow < 1 || dayDow > 5) return ' '; // 僅判斷 週一~週五

            // 計算該月1號是星期幾
            int firstH = 1 + 13 * (m + 1) / 5 + q + q / 4 + j / 4 + 5 * j;
            int firstWeekday = firstH % 7;
            if (firstWeekday < 0) firstWeekday += 7;
            int firstDow = (firstWeekday + 6) % 7;

            // 找出該月第一個該星期幾
            int offset = (dayDow - firstDow + 7) % 7;
            int firstTarget = 1 + offset;

            // 依日期算出第幾個
            int occurrence = (day - firstTarget) / 7 + 1;

            // 查表比對
            foreach (var kvp in WeekMap)
            {
                if (kvp.Value.Occurrence == occurrence && kvp.Value.Weekday == dayDow)
                    return kvp.Key;
            }

            return ' '; // 若找不到
        }

        #endregion
        #region ─── 期貨到契約月份對應 ───
        /// <summary>
        /// Product classes that already carry their week. GetProductWeekName returns these names
        /// directly, and GetProductAddWeekName appends nothing for these classes.
        /// </summary>
        private static readonly Dictionary<string, string> specialMap = new Dictionary<string, string>
        {
            // 台指系
            { "TX1", "W1" }, { "TX2", "W2" }, { "TX4", "W4" }, { "TX5", "W5" },
            { "MX1", "W1" }, { "MX2", "W2" }, { "MX4", "W4" }, { "MX5", "W5" },

            { "TXU", "F1" }, { "TXV", "F2" }, { "TXX", "F3" }, { "TXY", "F4" }, { "TXZ", "F5" },
        };

        /// <summary>
        /// Uses the same letters as WeekMap and yields weekday initial plus occurrence (M, T, W, R,
        /// F for Monday to Friday). The third Wednesday has no entry here either.
        /// </summary>
        private static readonly Dictionary<char, string> WeekNameMap = new Dictionary<char, string>
        {
            { 'A', "M1" }, { 'B', "M2" }, { 'C', "M3" }, { 'D', "M4" }, { 'E', "M5" },
            { 'F', "T1" }, { 'G', "T2" }, { 'H', "T3" }, { 'I', "T4" }, { 'J', "T5" },

            { 'K', "W1" }, { 'L', "W2" }, { 'M', "W4" }, { 'N', "W5" },
            { 'P', "R1" }, { 'Q', "R2" }, { 'R', "R3" }, { 'S', "R4" }, { 'T', "R5" },

            { 'U', "F1" }, { 'V', "F2" }, { 'X', "F3" }, { 'Y', "F4" }, { 'Z', "F5" }
        };
        /// <summary>
        /// The product class is checked before Code, so "TX2" gives "W2" whatever Code holds.
        /// Otherwise the first letter of Code is looked up ("L" gives "W2"), and no match gives an
        /// empty string.
        /// </summary>
        public static string GetProductWeekName(string ProductClass, string Code = "")
        {
            if (!string.IsNullOrWhiteSpace(ProductClass) && specialMap.TryGetValue(ProductClass, out string mapped))
                return mapped;

            if (!string.IsNullOrWhiteSpace(Code) && WeekNameMap.TryGetValue(Code[0], out string name))
                return name;
            return "";
        }

        private static readonly Dictionary<string, string> weekToProduct = new Dictionary<string, string>
{
    { "W1", "TX1" }, { "W2", "TX2" }, { "W4", "TX4" }, { "W5", "TX5" },
    { "F1", "TXU" }, { "F2", "TXV" }, { "F3", "TXX" }, { "F4", "TXY" }, { "F5", "TXZ" }
};
        /// <summary>
        /// Only TXO is rewritten: TXO with week "F3" becomes "TXX". Any other class, a blank week
        /// or an unmapped week returns ProductClass unchanged.
        /// </summary>
        public static string GetProductClassFromWeek(string ProductClass, string week)
        {
            if (ProductClass != "TXO" || string.IsNullOrWhiteSpace(week))
                return ProductClass;

            if (weekToProduct.TryGetValue(week, out string converted))
                return converted;

            return ProductClass; // 無法映射就原樣回傳
        }
        #endregion
        #region ─── 選擇權契約後綴轉名稱 ───
        private static readonly HashSet<string> txoSet = new HashSet<string>
{
    "TX1", "TX2", "TX4", "TX5",
    "TXU", "TXV", "TXX", "TXY", "TXZ"
};
        private static readonly HashSet<string> mxfSet = new HashSet<string>
{
    "MX1", "MX2", "MX4", "MX5"
};
        /// <summary>
        /// Folds the weekly TX and MX classes listed in the sets back to TXO and MXF; any other
        /// class is returned as given.
        /// </summary>
        public static string GetProductClassWeekName(string ProductClass)
        {
            string result = ProductClass;
            if (txoSet.Contains(ProductClass))
                result = "TXO";
            else if (mxfSet.Contains(ProductClass))
                result = "MXF";
            return result;
        }
        #endregion
        #region ─── C.P對回 ───

        /// <summary>
        /// Letters A–L (calls) and M–X (puts) both map to months 1–12, so 'C' and 'O' both give 3.
        /// monthcode must be non-empty; any other first letter gives 0.
        /// </summary>
        public static int GetProductPeriod(string monthcode)
        {
            char monthCode = monthcode[0];
            if (monthCode >= 'A' && monthCode <= 'L')
                return (monthCode - 'A') + 1; // 1月 = 1 ... 12月 = 12
            else if (monthCode >= 'M' && monthCode <= 'X')
                return (monthCode - 'M') + 1; // M = 1月 ... X = 12月
            else
                return 0; // 不是合法的月份代碼
        }

        private static readonly string[] cperiod = new[]
{
        "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L"
    };
        private static readonly string[] pperiod = new[]
{
        "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X"
    };
        /// <summary>
        /// month must be 1–12 to index the arrays. An empty cp or "C" selects the call letter and
        /// any other cp the put letter, so getMonthCode(3, "P") is "O".
        /// </summary>
        public static string getMonthCode(int month, string cp)
        {
            if (cp == "" || cp == "C")
                return cperiod[month - 1];
            else
                return pperiod[month - 1];
        }
        #endregion
        #region ─── 相關雜項功能 ───
        /// <summary>
        /// Returns COMMODITY_ID from the first row, in table order, whose four string columns all
        /// match exactly. It returns an empty string when no row matches or that cell is null.
        /// </summary>
        public static string GetOptionDataFirstProductID(
        DataTable OptionData,
        string KIND_ID,
        string SETTLEMENT_MONTH,
        string EXPIRY_TYPE,
        string END_DATE)
        {
            return OptionData.AsEnumerable()
                .Where(row =>
                    row.Field<string>("KIND_ID") == KIND_ID &&
                    row.Field<string>("SETTLEMENT_MONTH") == SETTLEMENT_MONTH &&
                    row.Field<string>("EXPIRY_TYPE") == EXPIRY_TYPE &&
                    row.Field<string>("END_DATE") == END_DATE)
                .Select(row => row.Field<string>("COMMODITY_ID"))
                .FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Accepts exactly two characters: W (Wednesday) or F (Friday) followed by a digit giving
        /// the occurrence. For example, "W2" finds 'G'.
        /// </summary>
        public static string GetWeekLetter(string weekCode)
        {
            if (weekCode.Length != 2) return string.Empty;

            char prefix = weekCode[0];
            if (!int.TryParse(weekCode[1].ToString(), out int weekNumber)) return string.Empty;

            int weekday;
            switch (prefix)
            {
                case 'W': weekday = 3; break; // 週三
                case 'F': weekday = 5; break; // 週五
                default: return string.Empty;
            }

            var match = WeekMap.FirstOrDefault(x => x.Value.Occurrence == weekNumber && x.Value.Weekday == weekday);
            // When nothing matches, FirstOrDefault gives a default pair whose key is '\0', which
            // becomes an empty string; "W3" ends here because there is no third-Wednesday letter.
            return match.Key == '\0' ? string.Empty : match.Key.ToString();
        }

        public static bool HasWeekMapKey(char weekCode)
        {
            return WeekMap.ContainsKey(weekCode);
        }

        /// <summary>
        /// The week name comes from the last character of CommodityId; an empty id gives '\0',
        /// which matches nothing. Classes in specialMap, checked after upper-casing, return
        /// baseName alone. Otherwise a non-blank week name is appended after a space, so class
        /// "TXO" with an id ending in 'L' gives baseName + " W2".
        /// </summary>
        public static string GetProductAddWeekName(string baseName, string ProductClass, string CommodityId)
        {
            string weekName = GetProductWeekName(ProductClass, CommodityId.LastOrDefault().ToString());
            return specialMap.ContainsKey(ProductClass.ToUpper())?baseName:
                (!string.IsNullOrWhiteSpace(weekName) ? $"{baseName} {weekName}" : $"{baseName}");
        }

        #endregion
    }
}

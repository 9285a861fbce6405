/*
 * Tests ProductIDHelper's calendar and naming helpers: expiry days by year, month and class code,
 * the week letter of a date, week names and class codes in both directions, call and put month
 * letters, and the first product id found in an option-data table.
 */
using System.Data;
using BrilaNo;
using Xunit;

namespace Tests
{
    public class ProductIDHelperTests
    {
        [Fact]
        public void ExpiryDates()
        {
            // Different class codes in the same month give different expiry days, and the optional
            // last argument changes the day too.
            Assert.Equal(20240515, ProductIDHelper.GetExpiryZ(2024, 5, "TXF"));
            Assert.Equal(20240522, ProductIDHelper.GetExpiryZ(2024, 5, "TX4"));
            Assert.Equal(20240503, ProductIDHelper.GetExpiryZ(2024, 5, "TXU"));
            Assert.Equal(20240515, ProductIDHelper.GetExpiryZ(2024, 5, "TE1"));
            Assert.Equal(20240510, ProductIDHelper.GetExpiryZ(2024, 5, "TX1", "V"));
            Assert.Equal(20240103, ProductIDHelper.GetExpiryZ(2024, 1, "TX1"));
            // An out-of-range year, month 13, or class "TX5" in month 6 gives 0 instead of
            // throwing.
            Assert.Equal(0, ProductIDHelper.GetExpiryZ(1899, 5, "TXF"));
            Assert.Equal(0, ProductIDHelper.GetExpiryZ(2024, 13, "TXF"));
            Assert.Equal(0, ProductIDHelper.GetExpiryZ(2024, 6, "TX5"));
            Assert.Equal(20240229, ProductIDHelper.GetExpiryZ(2024, 2, "TXF", "T"));
        }

        [Fact]
        public void WeekCodeOfADate()
        {
            // A date with a week letter returns that letter; a date without one returns a space,
            // not an exception.
            Assert.Equal('K', ProductIDHelper.GetWeekCodeFromDate(2024, 5, 1));
            Assert.Equal('A', ProductIDHelper.GetWeekCodeFromDate(2024, 5, 6));
            Assert.Equal('X', ProductIDHelper.GetWeekCodeFromDate(2024, 5, 17));
            Assert.Equal('U', ProductIDHelper.GetWeekCodeFromDate(2024, 1, 5));
            Assert.Equal(' ', ProductIDHelper.GetWeekCodeFromDate(2024, 5, 4));
            Assert.Equal(' ', ProductIDHelper.GetWeekCodeFromDate(2024, 5, 15));
        }

        [Fact]
        public void WeekNamesBothWays()
        {
            // Takes a class alone, or a class plus a week letter; "TXO" with "W" has no name and
            // returns "".
            Assert.Equal("W1", ProductIDHelper.GetProductWeekName("TX1"));
            Assert.Equal("F3", ProductIDHelper.GetProductWeekName("TXO", "X"));
            Assert.Equal("", ProductIDHelper.GetProductWeekName("TXO", "W"));
            // In the reverse lookup "F3" gives "TXX", while "W3" with "TXO" and "W1" with "MXF"
            // leave the class unchanged.
            Assert.Equal("TXX", ProductIDHelper.GetProductClassFromWeek("TXO", "F3"));
            Assert.Equal("TXO", ProductIDHelper.GetProductClassFromWeek("TXO", "W3"));
            Assert.Equal("MXF", ProductIDHelper.GetProductClassFromWeek("MXF", "W1"));
            // Maps a weekly class to its base class; a class that is not weekly, like "TXF", comes
            // back as is.
            Assert.Equal("TXO", ProductIDHelper.GetProductClassWeekName("TXU"));
            Assert.Equal("MXF", ProductIDHelper.GetProductClassWeekName("MX2"));
            Assert.Equal("TXF", ProductIDHelper.GetProductClassWeekName("TXF"));
            Assert.Equal("K", ProductIDHelper.GetWeekLetter("W1"));
            Assert.Equal("X", ProductIDHelper.GetWeekLetter("F3"));
            // Week names with no letter, such as "W3" or "X1", return "" rather than throwing.
            Assert.Equal("", ProductIDHelper.GetWeekLetter("W3"));
            Assert.Equal("", ProductIDHelper.GetWeekLetter("X1"));
            Assert.True(ProductIDHelper.HasWeekMapKey('K'));
            Assert.False(ProductIDHelper.HasWeekMapKey('O'));
            // The week name is appended after a space for "TXO" with a full product id; "tx1" or
            // an empty id leaves the name unchanged.
            Assert.Equal("台指 W1", ProductIDHelper.GetProductAddWeekName("台指", "TXO", "TXO12000L6K"));
            Assert.Equal("台指", ProductIDHelper.GetProductAddWeekName("台指", "tx1", "TXO12000L6K"));
            Assert.Equal("台指", ProductIDHelper.GetProductAddWeekName("台指", "TXO", ""));
        }

        [Fact]
        public void CallAndPutMonthLetters()
        {
            // "C" and "O" both give 3, and "Z" gives 0.
            Assert.Equal(3, ProductIDHelper.GetProductPeriod("C6"));
            Assert.Equal(3, ProductIDHelper.GetProductPeriod("O6"));
            Assert.Equal(0, ProductIDHelper.GetProductPeriod("Z6"));
            // With an empty kind, month 12 gives "L". For month 3 the call letter is "C" and the
            // put letter is "O", twelve letters later.
            Assert.Equal("L", ProductIDHelper.getMonthCode(12, ""));
            Assert.Equal("C", ProductIDHelper.getMonthCode(3, "C"));
            Assert.Equal("O", ProductIDHelper.getMonthCode(3, "P"));
        }

        [Fact]
        public void FirstProductIdOfOptionData()
        {
            var t = new DataTable();
            foreach (string c in new[] { "KIND_ID", "SETTLEMENT_MONTH", "EXPIRY_TYPE", "END_DATE", "COMMODITY_ID" }) t.Columns.Add(c, typeof(string));
            t.Rows.Add("TXO", "202605", "W", "20260520", "TXO1");
            t.Rows.Add("TXO", "202605", "M", "20260520", "TXO2");
            t.Rows.Add("TXO", "202605", "M", "20260520", "TXO3");
            // The first row is skipped because its EXPIRY_TYPE is "W"; of the two "M" rows the
            // first one, "TXO2", is returned.
            Assert.Equal("TXO2", ProductIDHelper.GetOptionDataFirstProductID(t, "TXO", "202605", "M", "20260520"));
            // When no row has that month, the result is "" rather than null.
            Assert.Equal("", ProductIDHelper.GetOptionDataFirstProductID(t, "TXO", "202606", "M", "20260520"));
        }
    }
}

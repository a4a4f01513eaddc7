/*
 * Checks the SQL text the virtualizing grid pages with. The filter builder turns each column's
 * value list into an IN condition and hands each value to a callback for a parameter name. Sorting
 * gains a key tiebreak, and paging uses OFFSET/FETCH. A second test checks literal and identifier
 * quoting under a comma-decimal culture.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using Xunit;

namespace WELRORA.XceedDatagridExtensions.Tests
{
    /// <summary>The SQL the query screen's virtualizing grid reads its pages with.</summary>
    public class QueryScreenSqlTests
    {
        [Fact]
        public void PageQueryFiltersSortsAndPagesWithParameters()
        {
            var values = new List<object>();
            var filters = new Dictionary<string, IList>
            {
                { "MHIS_MethodNr", new List<object> { 3, 7 } },
                { "SAMP_Operator", new List<object> { "Ann", null } },
                { "FormField01", new List<object>() }
            };

            // The callback records each value and names it by its position. So @p0, @p1 and @p2
            // stand for 3, 7 and "Ann". The null is never passed and becomes IS NULL instead, and
            // the empty FormField01 list adds no condition.
            string filter = XceedDatagridVirtualization.BuildFilterCondition(filters, false, v => { values.Add(v); return "@p" + (values.Count - 1); });
            // The primary key is appended ascending after the requested sort, so rows with equal
            // sample numbers still keep one fixed order across pages.
            string orderBy = XceedDatagridVirtualization.BuildOrderBy(new[] { new SortDescription("MRES_SampleNr", ListSortDirection.Descending) }, "MRES_PrimaryKey");
            // Offset and page size take @p3 and @p4, continuing after the three filter parameters.
            string sql = XceedDatagridVirtualization.PageQuery("View_Query", filter, orderBy, "@p3", "@p4");

            Assert.Equal("SELECT * FROM [View_Query] WHERE ([MHIS_MethodNr] IN (@p0, @p1) AND ([SAMP_Operator] IN (@p2) OR [SAMP_Operator] IS NULL))"
                         + " ORDER BY [MRES_SampleNr] DESC, [MRES_PrimaryKey] ASC OFFSET @p3 ROWS FETCH NEXT @p4 ROWS ONLY", sql);
            Assert.Equal(new object[] { 3, 7, "Ann" }, values.ToArray());
        }

        [Fact]
        public void LiteralQueryKeepsValuesInsideTheirQuotesInAnyCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Each quote is doubled and the N prefix added, so the injected statement stays
                // inside one string literal.
                Assert.Equal("N'O''Brien''; DROP TABLE x; --'", XceedDatagridVirtualization.ToSqlLiteral("O'Brien'; DROP TABLE x; --"));
                // The decimal point is kept even though de-DE would format "1,5".
                Assert.Equal("1.5", XceedDatagridVirtualization.ToSqlLiteral(1.5));
                // A closing bracket inside the name is doubled, so it cannot end the identifier
                // early.
                Assert.Equal("[a]]b]", XceedDatagridVirtualization.Quote("a]b"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}

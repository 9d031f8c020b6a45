/*
 * Checks which addresses Is_valid_email accepts, and that ExcelAPI reports a missing Excel by
 * return values rather than exceptions, with no StandIn running.
 */
using System.Collections.Generic;
using System.Data;
using Server;
using Xunit;

namespace Server.Tests
{
    public class MailAndExcelTests
    {
        [Fact]
        public void Is_valid_email_needs_a_parsable_address_with_a_dot()
        {
            Assert.True(MailAPI.Is_valid_email("station@example.com"));
            // Rejected even though parsable, because its domain has no dot.
            Assert.False(MailAPI.Is_valid_email("station@localhost"));
            Assert.False(MailAPI.Is_valid_email("not an address"));
        }

        [Fact]
        public void Excel_absent_is_reported_instead_of_thrown()
        {
            ExcelAPI excel = new ExcelAPI();

            // Every later call also returns -1 or false after creation failed, instead of
            // throwing.
            Assert.Equal(-1, excel.Create_excel_application("debug"));
            Assert.Equal(-1, excel.Create_new_sheet("sheet2"));
            Assert.False(excel.Add_row(1, new List<string> { "a", "b" }));
            Assert.False(excel.Add_table(new DataTable()));
            Assert.False(excel.Save_excel("/tmp", "debug file 1"));
            Assert.False(excel.Release_excel());
        }
    }
}

/*
 * Integration tests that call DbConnector's static check, repair and raw-query helpers against a
 * live server and assert on the answer objects they return. The check and repair tests expect one
 * OK answer for each of forty tables. The third test expects empty results for malformed or null
 * table lists. A list naming a real table and an absent one yields OK for the first and an Error
 * answer for the second.
 */
using System.Linq;
using System.Threading.Tasks;
using MySqlConnector;
using Xunit;

namespace DatabaseRepair.Tests
{
    /// <summary>
    /// Runs against a MariaDB or MySQL server on 127.0.0.1:3306 loaded with stubs/database.sql.
    /// </summary>
    public class DbConnectorTests
    {
        [Fact]
        public async Task CheckTablesAnswersOkForEachOfTheFortyTables()
        {
            var answers = await DbConnector.CheckTables();

            Assert.Equal(40, answers.Count);
            // Forty answers over forty distinct table names means no table is reported twice.
            Assert.Equal(40, answers.Select(a => a.Table).Distinct().Count());
            Assert.All(answers, a => Assert.Equal("check status OK", a.Operation + " " + a.MessageType + " " + a.Message));
            // ToString is expected to prefix the table name to the same space-joined fields.
            Assert.Contains(answers, a => a.ToString() == "storage.tbl_zpayment check status OK");
        }

        [Fact]
        public async Task RepairTablesAnswersOkForEachOfTheFortyTablesAndWritesCsvLines()
        {
            var answers = await DbConnector.RepairTables();

            Assert.Equal(40, answers.Count);
            Assert.Equal(40, answers.Select(a => a.Table).Distinct().Count());
            Assert.All(answers, a => Assert.Equal("repair status OK", a.Operation + " " + a.MessageType + " " + a.Message));
            // ToCsv joins table, operation, message type and message with ", ", and this assertion
            // relies on settings.tbl_additions coming back first.
            Assert.Equal("settings.tbl_additions, repair, status, OK", answers[0].ToCsv());
        }

        [Fact]
        public async Task CheckAndRepairTableRejectBadListsAndReportMissingTables()
        {
            // A quote followed by a second statement must produce no answers at all, not an Error
            // answer.
            Assert.Empty(await DbConnector.CheckTable("settings.tbl_tax'; DROP TABLE settings.tbl_tax"));
            Assert.Empty(await DbConnector.RepairTable("settings.tbl_tax, (select 1)"));
            Assert.Empty(await DbConnector.CheckTable(null));
            Assert.Empty(await DbConnector.RepairTable(null));

            var checks = await DbConnector.CheckTable("settings.tbl_tax, temp.tbl_missing");
            Assert.Contains(checks, a => a.ToString() == "settings.tbl_tax check status OK");
            Assert.Contains(checks, a => a.Table == "temp.tbl_missing" && a.MessageType == "Error");

            // The trailing semicolon is expected to leave both names usable.
            var repairs = await DbConnector.RepairTable("log.events, log.tbl_missing;");
            Assert.Contains(repairs, a => a.ToString() == "log.events repair status OK");
            Assert.Contains(repairs, a => a.Table == "log.tbl_missing" && a.MessageType == "Error");
        }

        [Fact]
        public async Task RawQueryCommandBindsPlaceholdersByPosition()
        {
            using (var connection = new MySqlConnection("Server=127.0.0.1;Port=3306;Uid=dbclient;Pwd=<password>;"))
            {
                await connection.OpenAsync();
                using (var command = DbConnector.RawQueryCommand("SELECT CONCAT(?, '-', ?)", connection, new[] { "first", "second" }))
                {
                    // The first array element fills the first placeholder, giving "first-second"
                    // rather than "second-first".
                    Assert.Equal("first-second", await command.ExecuteScalarAsync());
                }
            }
        }
    }
}

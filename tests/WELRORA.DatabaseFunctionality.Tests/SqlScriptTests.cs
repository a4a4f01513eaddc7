/*
 * Checks Utils.SqlScriptBatches, which splits a script into batches at GO lines and replaces
 * $(Name) variables from a dictionary. It also checks Utils.ExecuteSqlScriptFromFile against a
 * server that cannot be reached.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using WELRORA.UtilsManaged;
using Xunit;

namespace WELRORA.DatabaseFunctionality.Tests
{
    public class SqlScriptTests
    {
        /// <summary>
        /// Supplies the two variables the creation script refers to.
        /// </summary>
        private static Dictionary<string, string> Variables(string name, string directory) =>
            new Dictionary<string, string> { { "DatabaseName", name }, { "DatabaseDirectory", directory } };

        [Fact]
        public void TheCreationScriptSplitsIntoBatchesForTheGivenDatabase()
        {
            string script = File.ReadAllText(Path.Combine("Database", "SPCDatabaseVersion0062.sql"));

            var batches = Utils.SqlScriptBatches(script, Variables("SPCDatabase", @"C:\Data"));

            Assert.Contains("USE [master]", batches[0]);
            Assert.Contains(@"DECLARE @dir nvarchar(260) = N'C:\Data';", batches[1]);
            Assert.Contains("DECLARE @name sysname = N'SPCDatabase';", batches[1]);
            Assert.Equal("USE [SPCDatabase]", batches[2].Trim());
            // After substitution and splitting, no $( placeholder and no separator line may remain
            // in any batch.
            Assert.DoesNotContain(batches, b => b.Contains("$(") || b.Trim().ToUpperInvariant() == "GO");
        }

        [Fact]
        public void AValueStaysOneNameOrOneText()
        {
            // Worked case: the lower-case go with trailing spaces still splits, and the empty
            // batch between it and the last GO is dropped, which leaves two batches.
            var batches = Utils.SqlScriptBatches("USE [$(DatabaseName)]\nGO\nSELECT N'$(DatabaseName)'\ngo  \n\nGO\n", Variables("a]b'c", ""));

            Assert.Equal(2, batches.Count);
            // Inside brackets the value's ] is doubled; inside the N'' string its quote is doubled
            // instead.
            Assert.Equal("USE [a]]b'c]", batches[0].Trim());
            Assert.Equal("SELECT N'a]b''c'", batches[1].Trim());
        }

        [Fact]
        public void AVariableWithoutValueIsRefused()
        {
            Assert.Throws<WELRORAApplicationException>(() => Utils.SqlScriptBatches("USE [$(Other)]", Variables("x", "")));
        }

        [Fact]
        public void AServerThatCannotBeReachedFailsTheScript()
        {
            string script = Path.Combine("Database", "SPCDatabaseVersion0062.sql");
            Assert.Throws<SqlException>(() => Utils.ExecuteSqlScriptFromFile("Data Source=127.0.0.1,1;Connect Timeout=3;User ID=spc;Password=spc", script, "SPCDatabase"));
        }
    }
}

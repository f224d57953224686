/*
 * Tests the local SQLite settings store behind SqliteFlexiQuoteDatabase, and also the SHA-1 helper
 * and the main page view model's validation. Constructing the database class builds the schema on
 * the file: the first test reads tables and a seeded row right after `new`, with no other setup.
 * The constructor deletes the file before every test, so each test starts from an empty file.
 * Scalar opens its own connection to read back what the database class wrote.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace PelriVan.Tests
{
    /// <summary>
    /// Each test starts on a new database file, Test.sqlite beside the tests (App.config).
    /// </summary>
    public class LocalDataTests
    {
        private static readonly string DatabaseFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Test.sqlite");
        private static readonly string ConnectionString = "Data Source=" + DatabaseFile;

        public LocalDataTests()
        {
            // File.Delete does not throw when the file is missing, so the first run works. xUnit
            // makes a new instance for each test, so this runs before every test.
            File.Delete(DatabaseFile);
        }

        /// <summary>
        /// Runs one query on a separate connection and returns the first column of the first row as
        /// text. COUNT(*) comes back as a number, which is why the asserts compare strings such as
        /// "2".
        /// </summary>
        private static string Scalar(string sql)
        {
            using (var conn = new SQLiteConnection(ConnectionString))
            using (var cmd = new SQLiteCommand(sql, conn))
            {
                conn.Open();
                return Convert.ToString(cmd.ExecuteScalar());
            }
        }

        [Fact]
        public void NewDatabaseGetsItsTablesAndTheLocalSetting()
        {
            // Construction alone must create the tables and the "local" row. "localXERO" is not
            // seeded, and ExportPath is absent until AddColumn is called.
            var database = new SqliteFlexiQuoteDatabase();

            Assert.Equal("http://localhost:5085/EstImageService.asmx", database.GetWebServiceSetting("local").Url);
            Assert.Null(database.GetWebServiceSetting("localXERO"));
            Assert.True(database.IfColumnExist("Credential", "SkipImages"));
            Assert.True(database.IfColumnExist("AccMappings", "MoneyWorksAccount"));
            Assert.False(database.IfColumnExist("Credential", "ExportPath"));
        }

        [Fact]
        public void InsertMoneyWorksWebSettingAtEachStartLeavesOneRow()
        {
            // Two instances each insert, as if the app started twice. The count of 2 is the
            // "local" row plus a single MoneyWorks row, so the second insert adds no duplicate.
            new SqliteFlexiQuoteDatabase().InsertMoneyWorksWebSetting();
            var database = new SqliteFlexiQuoteDatabase();
            database.InsertMoneyWorksWebSetting();

            Assert.Equal("2", Scalar("SELECT COUNT(*) FROM WebServiceSetting"));
            Assert.Equal("http://localhost:5085/ExportMoneyWorksService.asmx", database.GetWebServiceSetting("localMONEYWORKS").Url);
        }

        [Fact]
        public void StartAddsExportPathToCredential()
        {
            var database = new SqliteFlexiQuoteDatabase();
            database.AddColumn("Credential", "ExportPath");

            Assert.True(database.IfColumnExist("Credential", "ExportPath"));
        }

        [Fact]
        public void SavedLoginComesBackUntilDeleted()
        {
            var database = new SqliteFlexiQuoteDatabase();
            // The column is added first so the Credential table has the ExportPath value that the
            // round trip below compares.
            database.AddColumn("Credential", "ExportPath");
            // A fresh file has no saved credential, so the loaded view model's fields are null.
            Assert.Null(database.GetMainPageViewModel().CompanyLoginId);

            database.DeleteCredential();
            database.SavMainPageViewModel(new MainPageViewModel
            {
                CompanyLoginId = "DEMO", Username = "admin", Password = "demo", QuoteNo = "1001",
                SkipSupplementary = true, SkipImages = false, ExportPath = "C:\\Export"
            });
            // A new instance does the read, so the values must come from the file.
            var saved = new SqliteFlexiQuoteDatabase().GetMainPageViewModel();

            Assert.Equal(new object[] { "DEMO", "admin", "demo", true, false, "C:\\Export" },
                new object[] { saved.CompanyLoginId, saved.Username, saved.Password, saved.SkipSupplementary, saved.SkipImages, saved.ExportPath });
            database.DeleteCredential();
            Assert.Null(database.GetMainPageViewModel().Username);
        }

        /// <summary>
        /// The Accounting Mapping window's load and save, on the table the schema makes.
        /// </summary>
        [Fact]
        public void AccountingMappingEditsAreSaved()
        {
            // Built only so that the schema, including AccMappings, exists before the adapter
            // queries it.
            new SqliteFlexiQuoteDatabase();
            var ds = new DataSet();
            using (var conn = new SQLiteConnection(ConnectionString))
            {
                var da = new SQLiteDataAdapter("select * from AccMappings order by MoneyWorksAccount", conn);
                da.Fill(ds);
                // The values are positional, so they follow the column order of the filled table.
                ds.Tables[0].Rows.Add("4000", "Sales", "S1", "Repairs");
                ds.Tables[0].Rows.Add("4100", "Parts", "P1", "Parts");
                // The builder generates the adapter's insert, update and delete commands from the
                // select, which Update needs to write changes.
                new SQLiteCommandBuilder(da);
                // After this first Update, the two rows count as existing, so the next Update
                // sends changes instead of inserts.
                da.Update(ds.Tables[0]);
                ds.Tables[0].Rows[0]["UniqAccount"] = "S2";
                // Rows keep insertion order in the DataTable, so index 1 is "4100". The second
                // Update changes 4000 to S2 and deletes 4100, which leaves "4000 S2".
                ds.Tables[0].Rows[1].Delete();
                da.Update(ds.Tables[0]);
            }

            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM AccMappings"));
            Assert.Equal("4000 S2", Scalar("SELECT MoneyWorksAccount || ' ' || UniqAccount FROM AccMappings"));
        }

        [Fact]
        public void PasswordHashIsLowerCaseSha1Hex()
        {
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", new SimpleCryptography().GetSwcSha1("abc"));
        }

        [Fact]
        public void EmptyLoginFieldsAndQuoteNoAreErrors()
        {
            // The indexer returns an error message or null. Username is set and gives null, and an
            // empty ExportPath also gives null, so ExportPath is not required.
            var viewModel = new MainPageViewModel { Username = "admin", ExportPath = "" };

            Assert.NotNull(viewModel["CompanyLoginId"]);
            Assert.Null(viewModel["Username"]);
            Assert.NotNull(viewModel["Password"]);
            Assert.NotNull(viewModel["QuoteNo"]);
            Assert.Null(viewModel["ExportPath"]);
        }
    }
}

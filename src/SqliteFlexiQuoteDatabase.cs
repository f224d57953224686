/*
 * Wraps the local SQLite file. The constructor resolves the connection string and runs the schema
 * script; after that, each public method opens its own connection, runs one statement and closes
 * the connection again, so none is held between calls. The Credential table holds the saved login
 * form, read into a MainPageViewModel. WebServiceSetting maps an environment key to a service name
 * and URL. IfColumnExist and AddColumn let a caller add a text column to an existing table.
 */
using System;
using System.Configuration;
using System.Data.SQLite;
using System.IO;

namespace PelriVan
{
    /// <summary>
    /// The local SQLite database named by the Mirario1SQLite connection string. Schema.sql, shipped
    /// beside the program, is applied when the database is opened, so a new file gets its tables.
    /// </summary>
    public class SqliteFlexiQuoteDatabase
    {
        private readonly string _connectionString;

        public SqliteFlexiQuoteDatabase()
        {
            // {AppDir} in the configured string is replaced with the program's folder. A missing
            // Mirario1SQLite entry makes the indexer return null, and this line then throws.
            _connectionString = ConfigurationManager.ConnectionStrings["Mirario1SQLite"].ConnectionString.Replace("{AppDir}", AppDomain.CurrentDomain.BaseDirectory);
            // The whole of Schema.sql runs as one command each time the class is constructed, so
            // its statements must succeed again on a database that already has the tables.
            using (var conn = Open())
            using (var cmd = new SQLiteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql")), conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        private SQLiteConnection Open()
        {
            var conn = new SQLiteConnection(_connectionString);
            conn.Open();
            return conn;
        }

        private int Execute(string sql, params object[] nameValuePairs)
        {
            using (var conn = Open())
            using (var cmd = new SQLiteCommand(sql, conn))
            {
                for (var i = 0; i < nameValuePairs.Length; i += 2)
                {
                    cmd.Parameters.AddWithValue((string)nameValuePairs[i], nameValuePairs[i + 1] ?? DBNull.Value);
                }
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds the MoneyWorks service row of the "local" environment when it is missing.
        /// </summary>
        public void InsertMoneyWorksWebSetting()
        {
            // INSERT OR IGNORE skips the row when it would break a unique or primary key
            // constraint, so a repeated call then adds nothing.
            Execute("INSERT OR IGNORE INTO WebServiceSetting (Environment, Name, Url) VALUES (@environment, @name, @url)",
                "@environment", "localMONEYWORKS",
                "@name", "Local stub server (MoneyWorks)",
                "@url", "http://localhost:5085/ExportMoneyWorksService.asmx");
        }

        public bool IfColumnExist(string table, string column)
        {
            using (var conn = Open())
            using (var cmd = new SQLiteCommand("SELECT COUNT(*) FROM pragma_table_info(@table) WHERE name = @column", conn))
            {
                cmd.Parameters.AddWithValue("@table", table);
                cmd.Parameters.AddWithValue("@column", column);
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Adds a text column. Table and column are names, not values, so they cannot be parameters;
        /// the callers pass constants.
        /// </summary>
        public void AddColumn(string table, string column)
        {
            // Double quotes are SQLite's identifier quoting, so a name with spaces still works.
            // Existing rows get NULL in the new column.
            Execute(string.Format("ALTER TABLE \"{0}\" ADD COLUMN \"{1}\" TEXT", table, column));
        }

        /// <summary>
        /// The saved credential, or an empty view model when none is saved.
        /// </summary>
        public MainPageViewModel GetMainPageViewModel()
        {
            using (var conn = Open())
            using (var cmd = new SQLiteCommand("SELECT * FROM Credential LIMIT 1", conn))
            using (var reader = cmd.ExecuteReader())
            {
                // With no saved row, the result is a new view model whose strings are null and
                // whose flags are false.
                if (!reader.Read())
                {
                    return new MainPageViewModel();
                }

                // as string gives null for a NULL column. Convert.ToBoolean turns SQLite's stored
                // 0 or 1 into false or true, but throws on a NULL, so the two Skip columns must
                // hold a value.
                var credential = new LocalCredential
                {
                    CompanyLoginId = reader["CompanyLoginId"] as string,
                    Username = reader["Username"] as string,
                    Password = reader["Password"] as string,
                    SkipSupplementary = Convert.ToBoolean(reader["SkipSupplementary"]),
                    SkipImages = Convert.ToBoolean(reader["SkipImages"]),
                    ExportPath = reader["ExportPath"] as string
                };
                // Each setter raises PropertyChanged here, but the new object has no listeners
                // yet.
                return new MainPageViewModel
                {
                    CompanyLoginId = credential.CompanyLoginId,
                    Username = credential.Username,
                    Password = credential.Password,
                    SkipSupplementary = credential.SkipSupplementary,
                    SkipImages = credential.SkipImages,
                    ExportPath = credential.ExportPath
                };
            }
        }

        /// <summary>
        /// The service row of an environment key, or null when there is none.
        /// </summary>
        public WebServiceSetting GetWebServiceSetting(string environment)
        {
            using (var conn = Open())
            using (var cmd = new SQLiteCommand("SELECT Name, Url FROM WebServiceSetting WHERE Environment = @environment", conn))
            {
                cmd.Parameters.AddWithValue("@environment", environment);
                using (var reader = cmd.ExecuteReader())
                {
                    // GetString throws on NULL, so a matching row needs both Name and Url. When
                    // several rows match, the first one read is used.
                    if (!reader.Read()) return null;
                    return new WebServiceSetting { Name = reader.GetString(0), Url = reader.GetString(1) };
                }
            }
        }

        public void DeleteCredential()
        {
            // Removes every saved credential row.
            Execute("DELETE FROM Credential");
        }

        /// <summary>
        /// Inserts a row without removing earlier ones. GetMainPageViewModel reads a single row
        /// with LIMIT 1 and no ORDER BY, so a caller that keeps one saved login clears the table
        /// first with DeleteCredential. The bools are stored as 1 or 0.
        /// </summary>
        public void SavMainPageViewModel(MainPageViewModel viewModel)
        {
            Execute("INSERT INTO Credential (CompanyLoginId, Username, Password, SkipSupplementary, SkipImages, ExportPath) " +
                    "VALUES (@companyLoginId, @username, @password, @skipSupplementary, @skipImages, @exportPath)",
                "@companyLoginId", viewModel.CompanyLoginId,
                "@username", viewModel.Username,
                "@password", viewModel.Password,
                "@skipSupplementary", viewModel.SkipSupplementary,
                "@skipImages", viewModel.SkipImages,
                "@exportPath", viewModel.ExportPath);
        }
    }

    /// <summary>
    /// The Name and Url of one WebServiceSetting row, as returned by GetWebServiceSetting.
    /// </summary>
    public class WebServiceSetting
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}

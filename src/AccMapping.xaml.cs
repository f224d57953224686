/*
 * Loads every row of the AccMappings table from an SQLite database into a DataSet kept in a field,
 * shows it in an editable grid, and writes the grid's edits back when the save handler runs. The
 * constructor must run BindData first, because SaveData expects the table already loaded at
 * ds.Tables[0].
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data.SQLite;
using System.Data;
using System.Configuration;
using Galmerix.Logger;
using System.IO;

namespace PelriVan
{
    /// <summary>
    /// Interaction logic for AccMapping.xaml
    /// </summary>
    public partial class AccMapping : Window
    {
        private readonly SqliteFlexiQuoteDatabase _fqDatabase;
        string _connectionString;
        DataSet ds;
        private readonly Logger _logger;

        public AccMapping()
        {
            InitializeComponent();
            _logger = new Logger
            {
                LogType = Logger.LogTypes.File,
                FileLocation = Directory.GetCurrentDirectory(),
                FileName = "FlexiQuoteImportExport.log",
            };
            _fqDatabase = new SqliteFlexiQuoteDatabase();

            ds = new System.Data.DataSet();
            // Replacing the {AppDir} placeholder puts the database under the executable's base
            // directory, while the log file above goes to the current directory.
            _connectionString = ConfigurationManager.ConnectionStrings["Mirario1SQLite"].ConnectionString.Replace("{AppDir}", AppDomain.CurrentDomain.BaseDirectory);
            BindData();
        }

        private void BindData()
        {
            SQLiteConnection conn = new SQLiteConnection(_connectionString);
            conn.Open();
            SQLiteDataAdapter da = new SQLiteDataAdapter("select * from AccMappings order by MoneyWorksAccount", conn);
            // BindData runs once, so the table Fill adds here is the one every later ds.Tables[0]
            // refers to.
            da.Fill(ds);
            DataTable dt = ds.Tables[0];
            // The grid edits rows of the DataTable through this view, so SaveData finds them as
            // pending changes in ds.
            this.dgMappings.ItemsSource = dt.AsDataView();            
            _logger.RecordMessage("Getting bind4", Log.MessageType.Information);
            conn.Close();
        }

        private void SaveData(object sender, RoutedEventArgs e)
        {
            SQLiteConnection conn = new SQLiteConnection(_connectionString);
            conn.Open();
            SQLiteDataAdapter da = new SQLiteDataAdapter("select * from AccMappings order by MoneyWorksAccount", conn);
            // The builder derives insert, update and delete commands from the select text, which
            // needs the query to return a key column.
            SQLiteCommandBuilder cb = new SQLiteCommandBuilder(da);
            // Only rows whose state changed are written, and afterwards they are marked unchanged,
            // so a second save sends nothing new.
            da.Update(ds.Tables[0]);
            conn.Close();
            MessageBox.Show("Changes Saved!", "Accounting Mapping");
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

    public class AccMappings
    {
        public string MoneyWorksAccount { get; set; }
        public string MoneyWorksAccName { get; set; }
        public string UniqAccount { get; set; }
        public string UniqAccountName { get; set; }
    }
}

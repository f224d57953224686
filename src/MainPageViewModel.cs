/*
 * Holds the values the main page binds to and raises PropertyChanged on every set, so bound
 * controls refresh. Through IDataErrorInfo the binding asks for an error text per property; this
 * class gives one only for the three login fields and the quote number. Every setter goes through
 * SetField, which stores the value and names the property that changed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PelriVan
{
    /// <summary>
    /// The fields of MainPage's three tabs and its status box. Status is set from worker threads.
    /// </summary>
    public class MainPageViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        private string _companyLoginId;
        private string _username;
        private string _password;
        private string _quoteNo;
        private bool _skipSupplementary;
        private bool _skipImages;
        private string _exportPath;
        private string _status;

        public event PropertyChangedEventHandler PropertyChanged;

        public string CompanyLoginId { get { return _companyLoginId; } set { SetField(ref _companyLoginId, value); } }
        public string Username { get { return _username; } set { SetField(ref _username, value); } }
        public string Password { get { return _password; } set { SetField(ref _password, value); } }
        public string QuoteNo { get { return _quoteNo; } set { SetField(ref _quoteNo, value); } }
        public bool SkipSupplementary { get { return _skipSupplementary; } set { SetField(ref _skipSupplementary, value); } }
        public bool SkipImages { get { return _skipImages; } set { SetField(ref _skipImages, value); } }
        public string ExportPath { get { return _exportPath; } set { SetField(ref _exportPath, value); } }
        public string Status { get { return _status; } set { SetField(ref _status, value); } }

        /// <summary>
        /// The object-level error is always null; errors are reported per property by the indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// An empty login field or quote number is an error. An empty ExportPath is not: the export
        /// code reports it itself.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "CompanyLoginId":
                        return string.IsNullOrEmpty(CompanyLoginId) ? "Company ID must be entered." : null;
                    case "Username":
                        return string.IsNullOrEmpty(Username) ? "Username must be entered." : null;
                    case "Password":
                        return string.IsNullOrEmpty(Password) ? "Password must be entered." : null;
                    case "QuoteNo":
                        return string.IsNullOrEmpty(QuoteNo) ? "Quote No must be entered." : null;
                }
                // Any other name, including the two Skip flags and Status, gives null, which the
                // binding takes as no error.
                return null;
            }
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so the QuoteNo
        /// setter raises PropertyChanged for "QuoteNo" without passing it.
        /// </summary>
        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The old and new values are not compared, so setting the same value again still
            // notifies.
            field = value;
            // Reading the event into a local first means a handler removed on another thread after
            // the null check is still a valid call target.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

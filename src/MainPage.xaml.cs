/*
 * Loads saved entries and service settings from the local database into a view model that becomes
 * the page's DataContext. From that page the user can download a quote's XML and images, or export
 * invoices and customers to tab-separated and CSV files. Each button validates the bound fields,
 * saves the entries, and runs the remote work on a worker thread. Each remote call first fetches a
 * key for the company and user, hashes the password with it, and sends only the hash. Worker
 * threads enable and disable controls and show balloon tips through the Dispatcher. They also
 * append progress lines to the view model's Status, which is mirrored to a log file.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Hardcodet.Wpf.TaskbarNotification;
using System.Collections.Generic;
using System.Configuration;

using PelriVan.EstImageWebService;
using PelriVan.MoneyWorksWebService;
using PelriVan.XeroWebService;

using Galmerix.Logger;

namespace PelriVan
{

    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage
    {
        private const string SaltKey = "SALT_KEY_PLACEHOLDER";
        private const string EnvironmentKey = "environment";
        /// <summary>
        /// Shared by the UI thread and the worker threads. Bindings read it, the click handlers
        /// save it, and the background methods read credentials from it and append to its Status.
        /// </summary>
        private readonly MainPageViewModel _mainPageViewModel;
        /// <summary>
        /// Environment name from the application settings. It selects the quote service's URL
        /// setting directly, and with a suffix added, the URL settings of the two export services.
        /// </summary>
        private readonly string _environment;
        private readonly SqliteFlexiQuoteDatabase _fqDatabase;
        private readonly Logger _logger;
        /// <summary>
        /// Set by each quote click that fetches the supplementary list. The continuation reads its
        /// Result on the UI thread once the task has finished.
        /// </summary>
        private Task<string[]> _getSubQuoteNoListTask;
        /// <summary>
        /// Holds the last supplementary list fetched, or null when that fetch failed.
        /// </summary>
        private string[] _subQuoteNoList = null;

        public MainPage()
        {
            InitializeComponent();
            ShowsNavigationUI = false;

            // The logger is configured first so that every later start-up step, including database
            // failures, can be written to the log file in the working directory.
            _logger = new Logger();
            _logger.LogType = Logger.LogTypes.File;
            _logger.FileLocation = Directory.GetCurrentDirectory();
            _logger.FileName = "uniqms.log";

            _fqDatabase = new SqliteFlexiQuoteDatabase();

            _logger.RecordMessage("Getting application setting", Log.MessageType.Information);
            var appSettings = ConfigurationManager.AppSettings;
            // When the key is missing from the configuration, this is null. Null is not "local",
            // so the test button is hidden, and the export URL lookups use the suffix alone.
            _environment = appSettings[EnvironmentKey];

            _fqDatabase.InsertMoneyWorksWebSetting();

            // Adds the column only when it is missing, so this step does nothing on later starts.
            // It runs before the view model is read below.
            if (!_fqDatabase.IfColumnExist("Credential","ExportPath"))
            {
                _fqDatabase.AddColumn("Credential", "ExportPath");
            }

            // Stays null when reading fails, which leaves the status bar text unchanged.
            WebServiceSetting webServiceSetting = null;
            _logger.RecordMessage("Getting setting from database", Log.MessageType.Information);
            // A database failure is only logged. The page still continues with whatever these two
            // calls returned before the exception, and with an empty view model if none was read.
            try
            {
                _mainPageViewModel = _fqDatabase.GetMainPageViewModel();
                webServiceSetting = _fqDatabase.GetWebServiceSetting(_environment);
            }
            catch (Exception ex)
            {
                _logger.RecordMessage("SQLite error: " + ex.Message, Log.MessageType.Information);
                _mainPageViewModel = _mainPageViewModel ?? new MainPageViewModel();
            }

            _logger.RecordMessage("Intialisation completed.", Log.MessageType.Information);

            // The test button stays visible only when the environment is exactly "local"; the
            // comparison is case sensitive.
            if (_environment != "local")
            {
                buttonTest.Visibility = Visibility.Hidden;
            }

            // The server name appears in the status bar only when a setting was found. The cast
            // requires the application's main window to be a MainWindow.
            if (webServiceSetting != null)
                ((MainWindow)Application.Current.MainWindow).StatusBarItemServer.Content = webServiceSetting.Name;
            
            // The view model is bound only after it is loaded, so the fields open with the saved
            // values. Focus then goes to the first empty field.
            DataContext = _mainPageViewModel;

            SetTextBoxFocus();
        }

        /// <summary>
        /// Replaces the whole status text with one line ending in CR LF and writes the same text to
        /// the log file. For example, OverwriteLog("A") followed by AppendLog("B") leaves Status as
        /// A, CR LF, B, CR LF.
        /// </summary>
        private void OverwriteLog(string logMessage)
        {
            _mainPageViewModel.Status = logMessage + "\r\n";
            _logger.RecordMessage(logMessage, Log.MessageType.Information);
        }
        /// <summary>
        /// Called from worker threads as well as the UI thread. Each call adds one line, so a run
        /// builds up a transcript in Status and the log file.
        /// </summary>
        private void AppendLog(string logMessage)
        {
            _mainPageViewModel.Status += logMessage + "\r\n";
            _logger.RecordMessage(logMessage, Log.MessageType.Information);
        }

        /// <summary>
        /// Shows a balloon tip from the tray icon. Worker threads reach it only through
        /// Dispatcher.BeginInvoke with PopupNotificationDelegate.
        /// </summary>
        private void ShowPopUpNotification(string message, BalloonIcon icon)
        {
            taskbarIcon.ShowBalloonTip("EstImage Downloader", message, icon);
        }

        /// <summary>
        /// Focuses the first empty field in the order company, username, password, quote number,
        /// and stops there. For example, with company and username filled but no password, the
        /// password box gets focus. When all four are filled, focus is left where it is.
        /// </summary>
        private void SetTextBoxFocus()
        {
            if (string.IsNullOrEmpty(_mainPageViewModel.CompanyLoginId))
            {
                FocusManager.SetFocusedElement(this, textBoxCompanyId);
                return;
            }
            if (string.IsNullOrEmpty(_mainPageViewModel.Username))
            {
                 FocusManager.SetFocusedElement(this, textBoxUsername);
                return;
            }
            if (string.IsNullOrEmpty(_mainPageViewModel.Password))
            {
                FocusManager.SetFocusedElement(this, passwordBox);
                return;
            }
            if (string.IsNullOrEmpty(_mainPageViewModel.QuoteNo))
            {
                FocusManager.SetFocusedElement(this, textBoxQuoteNo);
            }
        }

        /// <summary>
        /// Same first-empty rule for the controls ending in M, with the export path as the last
        /// field instead of the quote number.
        /// </summary>
        private void SetMoneyWorksTextBoxFocus()
        {
            if (string.IsNullOrEmpty(_mainPageViewModel.CompanyLoginId))
            {
                FocusManager.SetFocusedElement(this, textBoxCompanyIdM);
                return;
            }
            if (string.IsNullOrEmpty(_mainPageViewModel.Username))
            {
                FocusManager.SetFocusedElement(this, textBoxUsernameM);
                return;
            }
            if (string.IsNullOrEmpty(_mainPageViewModel.Password))
            {
                FocusManager.SetFocusedElement(this, passwordBoxM);
                return;
            }
            if (string.IsNullOrEmpty(_mainPageViewModel.ExportPath))
            {
                FocusManager.SetFocusedElement(this, textBoxExportPathM);
            }
        }
        /// <summary>
        /// Same first-empty rule for the controls ending in X.
        /// </summary>
        private void SetXeroTextBoxFocus()
        {
            if (string.IsNullOrEmpty(_mainPageViewModel.CompanyLoginId))
            {
                FocusManager.SetFocusedElement(this, textBoxCompanyIdX);
                return;
            }
            if (string.IsNullOrEmpty(_mainPageViewModel.Username))
            {
                FocusManager.SetFocusedElement(this, textBoxUsernameX);
                return;
            }
            if (string.IsNullOrEmpty(_mainPageViewModel.Password))
            {
                FocusManager.SetFocusedElement(this, passwordBoxX);
                return;
            }
            if (string.IsNullOrEmpty(_mainPageViewModel.ExportPath))
            {
                FocusManager.SetFocusedElement(this, textBoxExportPathX);
            }
        }
        /// <summary>
        /// Enables or disables the quote-download controls together, so no second download or exit
        /// can start while one runs. Only these controls are listed; the export fields and buttons
        /// keep their state. Worker threads call it through the Dispatcher because WPF controls may
        /// only be touched on the thread that created them.
        /// </summary>
        private void SetFormControlStatus(bool isEnabled)
        {
            buttonGetQuote.IsEnabled = isEnabled;
            buttonExit.IsEnabled = isEnabled;
            textBoxCompanyId.IsEnabled = isEnabled;
            textBoxUsername.IsEnabled = isEnabled;
            passwordBox.IsEnabled = isEnabled;
            textBoxQuoteNo.IsEnabled = isEnabled;
            checkBoxSkipSupplementary.IsEnabled = isEnabled;
            checkBoxSkipImages.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Runs on a worker thread. It disables the form, picks the service URL, gets a key for the
        /// company and user, and hashes the password with it. It then downloads the quote XML and,
        /// unless images are skipped, each image, writing them under the export path the server
        /// returns. Success and both catch blocks re-enable the form and show a balloon. A file
        /// name rejected by GetExportFilePath counts as a failure, and files written before a
        /// failure stay on disk.
        /// </summary>
        private void GetEstImageQuote(string companyLoginId, string username, string password, string quoteNo, string[] subQuoteNoStrings, bool includeAdditionals, bool includeMain)
        {
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                      new SetWindowControlStatusDelegate(SetFormControlStatus), false);

                var estImageService = new EstImageService();
                // The setting is read again for each download, so a URL changed in the database
                // applies to the next run without a restart.
                var webServiceSetting = _fqDatabase.GetWebServiceSetting(_environment);
                var webServiceName = "default"; // If setting url is not defined in the database. It will use default url define within Web service reference.
                if (webServiceSetting != null)
                {
                    estImageService.Url = webServiceSetting.Url;
                    webServiceName = webServiceSetting.Name;
                }

                AppendLog(string.Format("Retrieving EstImage data from {0}...", webServiceName));
                // The server key is requested on every call, for the company and user entered now.
                var passwordSalt = estImageService.TestConnection(companyLoginId, username);

                // The plain password is never sent to the service. It is joined with the returned
                // key and hashed, and only that hash goes to the later calls. For example,
                // password P and key K give the hash of the string PK.
                var cryptography = new SimpleCryptography();
                var passwordHash = cryptography.GetSwcSha1(password + passwordSalt);

                // The sub-quote array and both flags arrive as the click or the supplementary
                // dialog set them. For a plain quote number with supplementary skipped, the array
                // is empty and both flags are false.
                var estImageXml = estImageService.GetEstImageXml(companyLoginId, username, passwordHash, quoteNo, subQuoteNoStrings, includeAdditionals, includeMain);

                // The name is the returned RegistrationNumber plus .xml. GetExportFilePath throws
                // if it resolves outside the export path, and the general catch below reports that
                // as a failed download.
                var xmlFilePath = GetExportFilePath(estImageXml.ExportPath, estImageXml.RegistrationNumber + ".xml");
                // StreamWriter with a path creates the file or overwrites an existing one, so
                // downloading the same quote again replaces the earlier XML.
                var xmlFile = new StreamWriter(xmlFilePath);
                xmlFile.WriteLine(estImageXml.XmlData);
                xmlFile.Close();
                AppendLog(string.Format("Quote file {0} created.", xmlFilePath));
                
                // SkipImages is read from the shared view model at the moment this line runs.
                if (!_mainPageViewModel.SkipImages)
                {
                    // Downloads image files 
                    foreach (var estImageImageId in estImageXml.ImageIds)
                    {
                        var estImageImage = estImageService.GetEstImageImage(companyLoginId, username, passwordHash, estImageImageId);
                        // A null image is skipped without a log line, and the remaining ids are
                        // still fetched.
                        if (estImageImage == null) continue;
                        var imageFilePath = GetExportFilePath(estImageImage.ExportPath, estImageImage.FileName);
                        // WriteAllBytes also overwrites an existing file of the same name.
                        File.WriteAllBytes(imageFilePath, estImageImage.ImageData);
                        AppendLog(string.Format("Image File: {0} created.", imageFilePath));
                    }
                }

                // BeginInvoke only queues the call, so this thread goes on to log and queue the
                // balloon without waiting for the form to be re-enabled.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                      new SetWindowControlStatusDelegate(SetFormControlStatus), true);

                AppendLog("Download completed.");

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new PopupNotificationDelegate(ShowPopUpNotification), "Download completed", BalloonIcon.Info);
            }
            catch (FaultException faultEx)
            {
                // Service faults are caught ahead of the general handler so the fault code is
                // logged too. C# requires the more specific catch to come first.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                      new SetWindowControlStatusDelegate(SetFormControlStatus), true);

                AppendLog(string.Format("Error code: {0}, Error Desc: {1}", faultEx.Code, faultEx.Message));

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new PopupNotificationDelegate(ShowPopUpNotification), "Download failed", BalloonIcon.Error);
            }
            catch (Exception ex)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                      new SetWindowControlStatusDelegate(SetFormControlStatus), true);
                AppendLog(ex.Message);

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new PopupNotificationDelegate(ShowPopUpNotification), "Download failed", BalloonIcon.Error);
            }
        }

        /// <summary>
        /// Joins the export folder and a server-supplied file name, and requires the result to lie
        /// strictly inside that folder. With exportPath C:\Out and fileName A1.xml, the base is
        /// C:\Out\ and the result C:\Out\A1.xml, which is returned. With fileName ..\A1.xml, the
        /// result C:\A1.xml lacks the base prefix and throws. An empty name gives a result no
        /// longer than the base and also throws. A relative export path resolves against the
        /// current directory, and the prefix test ignores case.
        /// </summary>
        private static string GetExportFilePath(string exportPath, string fileName)
        {
            var basePath = Path.GetFullPath(exportPath + "\\");
            var filePath = Path.GetFullPath(exportPath + "\\" + fileName);
            if (filePath.Length <= basePath.Length || !filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(string.Format("Invalid file name: {0}", fileName));
            }
            return filePath;
        }

        /// <summary>
        /// Fetches the supplementary sub-quote numbers on a pool thread, using the same URL choice
        /// and key-and-hash steps as GetEstImageQuote. On success it leaves the form disabled,
        /// because the continuation goes on to ask the user and start the download. On any
        /// exception it logs, re-enables the form and returns null.
        /// </summary>
        private string[] GetSubQuoteNoList(string companyLoginId, string username, string password, string quoteNo)
        {
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                      new SetWindowControlStatusDelegate(SetFormControlStatus), false);

                var estImageService = new EstImageService();
                var webServiceSetting = _fqDatabase.GetWebServiceSetting(_environment);
                var webServiceName = "default"; // If setting url is not defined in the database. It will use default url define within Web service reference.
                if (webServiceSetting != null)
                {
                    estImageService.Url = webServiceSetting.Url;
                    webServiceName = webServiceSetting.Name;
                }

                AppendLog(string.Format("Retrieving supplemetary from {0}...", webServiceName));
                // This call gets its own key; the one fetched later by the download is requested
                // separately.
                var passwordSalt = estImageService.TestConnection(companyLoginId, username);

                var cryptography = new SimpleCryptography();
                var passwordHash = cryptography.GetSwcSha1(password + passwordSalt);

                return estImageService.GetSubQuoteNoList(companyLoginId, username, passwordHash, quoteNo);
            }
            catch (FaultException faultEx)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                      new SetWindowControlStatusDelegate(SetFormControlStatus), true);
                AppendLog(string.Format("Error code: {0}, Error Desc: {1}", faultEx.Code, faultEx.Message));
                return null;
            }
            catch (Exception ex)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                      new SetWindowControlStatusDelegate(SetFormControlStatus), true);
                AppendLog(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Runs on the UI thread as the continuation of the supplementary task, so Result is
        /// already set and does not block, and dialogs can be shown here. With a non-empty list the
        /// user is asked about additionals. Only a Yes opens the selection dialog, and the ticked
        /// sub-quote numbers are passed on. An empty list or a No starts the download with no
        /// sub-quotes and includeAdditionals false.
        /// </summary>
        private void GetSubQuoteNoListTaskCompletionWork()
        {
            var selectedSupp = new List<string>();
            var includeAdditionals = false;
            _subQuoteNoList = _getSubQuoteNoListTask.Result;
            // Null means GetSubQuoteNoList already logged the error and re-enabled the form. This
            // adds the failure balloon and starts no download.
            if (_subQuoteNoList == null)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                         new SetWindowControlStatusDelegate(SetFormControlStatus), true);

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new PopupNotificationDelegate(ShowPopUpNotification), "Download failed", BalloonIcon.Error);
                return;
            }

            if (_subQuoteNoList.Length > 0)
            {
                // Confirmation to include supplementary
                var result = MessageBox.Show("Do you want to include additional?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    includeAdditionals = true;
                    // ShowDialog blocks until the window closes, so SuppViewModel is read only
                    // after the user has chosen. A Yes with nothing ticked still sets
                    // includeAdditionals, with an empty array.
                    var supplementaryWindow = new SelectSupplementaryWindow(_mainPageViewModel.QuoteNo, _subQuoteNoList);
                    supplementaryWindow.Owner = Window.GetWindow(this);
                    supplementaryWindow.ShowDialog();

                    foreach (var viewModel in supplementaryWindow.SuppViewModel)
                    {
                        if (viewModel.Selected)
                        {
                            selectedSupp.Add(viewModel.SubQuoteNo);
                        }
                    }
                }
            }

            // includeMain is false because this path is reached only when the sub-quote part is
            // absent or 0. The full QuoteNo from the view model, such as 12345 or 12345/0, is
            // sent.
            new Thread(() => GetEstImageQuote(_mainPageViewModel.CompanyLoginId,
                _mainPageViewModel.Username, _mainPageViewModel.Password, _mainPageViewModel.QuoteNo,
                selectedSupp.ToArray(), includeAdditionals, false)).Start();
        }

        /// <summary>
        /// UpdateSource pushes each control's current value into the view model and runs its
        /// binding validation at once, so the error checks that follow see the text as it stands
        /// now. The password box is bound through the PasswordBoxAssistant attached property.
        /// </summary>
        private void ValidateFields()
        {
            textBoxCompanyId.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            textBoxUsername.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            passwordBox.GetBindingExpression(PasswordBoxAssistant.BoundPassword).UpdateSource();
            textBoxQuoteNo.GetBindingExpression(TextBox.TextProperty).UpdateSource();

        }
        /// <summary>
        /// Same as ValidateFields for the controls ending in M.
        /// </summary>
        private void ValidateMoneyWorksFields()
        {
            textBoxCompanyIdM.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            textBoxUsernameM.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            passwordBoxM.GetBindingExpression(PasswordBoxAssistant.BoundPassword).UpdateSource();
            textBoxExportPathM.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }
        /// <summary>
        /// Same as ValidateFields for the controls ending in X.
        /// </summary>
        private void ValidateXeroFields()
        {
            textBoxCompanyIdX.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            textBoxUsernameX.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            passwordBoxX.GetBindingExpression(PasswordBoxAssistant.BoundPassword).UpdateSource();
            textBoxExportPathX.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        /// <summary>
        /// Validates the quote fields, saves them, then picks one of three paths from the quote
        /// number. The text before the first slash is the main quote, and the text after it is the
        /// sub-quote, or "0" when there is no slash. For example, 12345 and 12345/0 give sub-quote
        /// 0, while 12345/2 gives 2. Anything after a second slash is ignored.
        /// </summary>
        private void buttonGetQuote_Click(object sender, RoutedEventArgs e)
        {
            ValidateFields();

            // check the textbox status. if any textbox has error. jump out of this method.
            if (Validation.GetHasError(textBoxQuoteNo)
                || Validation.GetHasError(textBoxCompanyId)
                || Validation.GetHasError(textBoxUsername)
                || Validation.GetHasError(passwordBox))
            {
                // On any validation error nothing is saved or started, and focus moves by the
                // first-empty rule of SetTextBoxFocus.
                SetTextBoxFocus();
                return;
            }

            var fullQuoteNo = _mainPageViewModel.QuoteNo;

            // The entries are stored before any network call, so they are kept for the next start
            // even if the download then fails.
            _fqDatabase.DeleteCredential();
            _fqDatabase.SavMainPageViewModel(_mainPageViewModel);
            
            var quoteNo = fullQuoteNo.Split(new string[] {"/"}, StringSplitOptions.None);
            var quoteNoWithoutSubQuote = quoteNo[0];
            var subQuote = quoteNo.Length > 1 ? quoteNo[1] : "0";

            // Clears the transcript so only this run's lines appear.
            _mainPageViewModel.Status = "";

            // Get Supplementary unless Skip Supplementary checked
            if (subQuote == "0" && !_mainPageViewModel.SkipSupplementary)
            {
                // The continuation gets the UI thread's scheduler so it can show dialogs there,
                // while the list itself is fetched on a pool thread. Only the part before the
                // slash is sent for the list.
                var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
                _getSubQuoteNoListTask = Task<string[]>.Factory.StartNew(
                    () => GetSubQuoteNoList(_mainPageViewModel.CompanyLoginId, _mainPageViewModel.Username, _mainPageViewModel.Password, quoteNoWithoutSubQuote));

                _getSubQuoteNoListTask.ContinueWith((Task<string[]> t) => GetSubQuoteNoListTaskCompletionWork(), scheduler);
            }
            else if (subQuote == "0" && _mainPageViewModel.SkipSupplementary)
            {
                // Skipped supplementary and includes all 
                new Thread(() => GetEstImageQuote(_mainPageViewModel.CompanyLoginId,
                            _mainPageViewModel.Username, _mainPageViewModel.Password, _mainPageViewModel.QuoteNo,
                            new string[] { }, false, false)).Start();
            }
            else
            {
                // Confirmation to include main quote
                var result = MessageBox.Show("Do you want to include Main Quote?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);
                // A sub-quote was given, for example 12345/2. No supplementary list is fetched,
                // the full number is sent, and the answer only decides includeMain.
                var includeMain = (result == MessageBoxResult.Yes);

                // The thread lambdas read credentials from the view model when they run, not at
                // the moment of the click.
                new Thread(() => GetEstImageQuote(_mainPageViewModel.CompanyLoginId,
                            _mainPageViewModel.Username, _mainPageViewModel.Password, fullQuoteNo,
                            new string[] { }, false, includeMain)).Start();
            }
        }

        /// <summary>
        /// Exit is disabled through SetFormControlStatus while a quote download runs.
        /// </summary>
        private void buttonExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// With the array holding 2 and the list 1, 2, 3, only 2 passes the filter. Status
        /// therefore gains the text Item 1: 2 with no line break. The button is hidden outside the
        /// local environment.
        /// </summary>
        private void buttonTest_Click(object sender, RoutedEventArgs e)
        {
            string[] stringArray = { "2" };
            var l = new List<string>();
            l.Add("1");
            l.Add("2");
            l.Add("3");
            var foundKeys = l.Where(a => stringArray.Contains(a));
            foreach(var i in foundKeys)
            {
                _mainPageViewModel.Status += "Item 1: " + i;
            }
            
        }

        private void buttonViewLog_Click(object sender, RoutedEventArgs e)
        {
            // The window receives only the logger's file name and is shown modally over this
            // page's window.
            var viewLogWindow = new ViewLogWindow(_logger.FileName) {Owner = Window.GetWindow(this)};
            viewLogWindow.ShowDialog();            
        }

        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            // The folder dialog opens at the current export path, and the path changes only when
            // the user confirms with OK. The using block disposes the dialog either way.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = _mainPageViewModel.ExportPath })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    _mainPageViewModel.ExportPath = dialog.SelectedPath;
                }
            }
        }

        private void buttonAccMapping_Click(object sender, RoutedEventArgs e)
        {
            var accMapping = new AccMapping { Owner = Window.GetWindow(this) };
            accMapping.ShowDialog();
        }

        /// <summary>
        /// Validates the controls ending in M, saves the entries like the quote button does, clears
        /// the transcript and runs the export on a new thread. ExportMWInvoices checks separately
        /// that the export path is not empty.
        /// </summary>
        private void buttonExportMW_Click(object sender, RoutedEventArgs e)
        {
            ValidateMoneyWorksFields();
            // check the textbox status. if any textbox has error. jump out of this method.
            if (Validation.GetHasError(textBoxExportPathM)
                || Validation.GetHasError(textBoxCompanyIdM)
                || Validation.GetHasError(textBoxUsernameM)
                || Validation.GetHasError(passwordBoxM))
            {
                SetMoneyWorksTextBoxFocus();
                return;
            }

            _fqDatabase.DeleteCredential();
            _fqDatabase.SavMainPageViewModel(_mainPageViewModel);

            _mainPageViewModel.Status = "";

            new Thread(() => ExportMWInvoices(_mainPageViewModel.CompanyLoginId,
                        _mainPageViewModel.Username, _mainPageViewModel.Password,
                        _mainPageViewModel.ExportPath)).Start();
            
        }

        /// <summary>
        /// Same steps as the other export button, for the comma-separated export.
        /// </summary>
        private void buttonExportXero_Click(object sender, RoutedEventArgs e)
        {
            ValidateXeroFields();
            // check the textbox status. if any textbox has error. jump out of this method.
            if (Validation.GetHasError(textBoxExportPathX)
                || Validation.GetHasError(textBoxCompanyIdX)
                || Validation.GetHasError(textBoxUsernameX)
                || Validation.GetHasError(passwordBoxX))
            {
                SetXeroTextBoxFocus();
                return;
            }

            _fqDatabase.DeleteCredential();
            _fqDatabase.SavMainPageViewModel(_mainPageViewModel);

            _mainPageViewModel.Status = "";

            new Thread(() => ExportXeroInvoices(_mainPageViewModel.CompanyLoginId,
                        _mainPageViewModel.Username, _mainPageViewModel.Password,
                        _mainPageViewModel.ExportPath)).Start();
        }

        /// <summary>
        /// Runs on a worker thread and writes two tab-separated text files into exportPath. One
        /// file gets a row per asset, and the other a row per invoice in invoice number order. It
        /// uses the same key-and-hash login as the quote download, but calls CheckLogin before
        /// fetching data. UpdateExportedAssets is called only after both files are closed. Both
        /// catch blocks re-enable the form and show a failure balloon.
        /// </summary>
        private void ExportMWInvoices(string companyLoginId, string username, string password, string exportPath)
        {
            try
            {
                // This check comes before the form is disabled, so returning here leaves the form
                // usable and shows no balloon.
                if (string.IsNullOrEmpty(exportPath))
                {
                    AppendLog("Export Path must be entered.");
                    return;
                }

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                      new SetWindowControlStatusDelegate(SetFormControlStatus), false);

                var exportMoneyWorksService = new ExportMoneyWorksService();
                // The setting key is the environment name with a fixed suffix, so each export
                // service has its own URL entry apart from the quote service. With no environment
                // configured, only the suffix is looked up.
                var webServiceSetting = _fqDatabase.GetWebServiceSetting(_environment + "MONEYWORKS");
                var webServiceName = "default"; // If setting url is not defined in the database. It will use default url define within Web service reference.
                if (webServiceSetting != null)
                {
                    exportMoneyWorksService.Url = webServiceSetting.Url;
                    webServiceName = webServiceSetting.Name;
                }

                AppendLog(string.Format("Retrieving exporting data from {0}...", webServiceName));
                var passwordSalt = exportMoneyWorksService.GetPasswordKey(companyLoginId, username);

                var cryptography = new SimpleCryptography();
                var passwordHash = cryptography.GetSwcSha1(password + passwordSalt);

                // Only the exact string false stops the export, and the form is re-enabled with no
                // log line or balloon. Any other reply, including an empty one, lets it continue.
                if (exportMoneyWorksService.CheckLogin(companyLoginId, username, passwordHash) == "false")
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                          new SetWindowControlStatusDelegate(SetFormControlStatus), true);
                    return;
                }

                var invoiceAndAssets = exportMoneyWorksService.GetInvoicesAndAssets(companyLoginId, username, passwordHash);

                // OrderBy is lazy, so the sort runs when the invoice file is written further down.
                // The assets keep the order the service returned.
                var invoices = invoiceAndAssets.AllInvoices.OrderBy(i => i.InvoiceNo);
                var assets = invoiceAndAssets.AllAssets;

                // create Customers text file
                var separater = "\t";
                // DateTime.Now is read separately for each file, so the two names can differ by a
                // second. An export into the same folder within the same second overwrites the
                // earlier file.
                var exportCustomerFileName = exportPath + "\\MoneyWorks_Customers_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";
                var Customers = new StreamWriter(exportCustomerFileName);
                //Write a title row
                var titleRow = "Code" + separater + "Name" + separater;
                titleRow += "Address1" + separater + "Address2" + separater + "Address3" + separater + "Address4" + separater;
                titleRow += "State" + separater + "Postcode" + separater + "AddressCountry" + separater + "Phone" + separater;
                titleRow += "AfterHours" + separater + "Mobile" + separater + "Fax" + separater + "Email" + separater;
                titleRow += "CustomerType" + separater + "SupplierType" + separater + "TaxNumber";
                Customers.WriteLine(titleRow);
                // All is used only to visit every asset; the lambda returns true each time, so All
                // never stops early. The name column is Name and First joined by a comma and
                // trimmed of outer whitespace. Smith and John give Smith,John, and a null First
                // gives Smith, with the comma kept.
                assets.All(a =>
                {
                    var dataRow = a.AssetCode + separater;
                    dataRow += (a.Name + "," + a.First).Trim() + separater;
                    dataRow += a.Address1 + separater;
                    dataRow += a.Address2 + separater;
                    dataRow += a.Address3 + separater;
                    dataRow += a.Address4 + separater;
                    dataRow += a.State + separater;
                    dataRow += a.Postcode + separater;
                    dataRow += a.Country + separater;
                    dataRow += a.Phone1 + separater;
                    dataRow += a.Phone2 + separater;
                    dataRow += a.Phone3 + separater;
                    dataRow += a.Fax + separater;
                    dataRow += a.Email + separater;
                    dataRow += "2" + separater;
                    dataRow += a.SupplierType + separater;
                    dataRow += a.ABN + separater;
                    
                    Customers.WriteLine(dataRow);
                    return true;
                });

                // create Invoice txt file
                var exportFileName = exportPath + "\\MoneyWorks_Invoices_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";
                var Invoices = new StreamWriter(exportFileName);
                //Write a title row
                titleRow = "NameCode" + separater + "Type" + separater + "OurRef" + separater + "TransDate" + separater;
                titleRow += "Detail.Description" + separater + "Detail.Account" + separater + "Detail.Gross" + separater + "Detail.net" + separater + "Detail.Tax" + separater;
                Invoices.WriteLine(titleRow);
                // Same All pattern; enumerating the ordered sequence here performs the sort.
                invoices.All(i =>
                {
                    var dataRow = i.NameCode + separater;
                    dataRow += "DI" + separater;
                    dataRow += i.InvoiceNo + separater;
                    // A missing invoice date becomes DateTime's default value, midnight on 1
                    // January of year 1. Dates are formatted with the current culture's default
                    // format.
                    dataRow += i.InvoiceDate.GetValueOrDefault() + separater;
                    dataRow += "Flexiquote Invoice" + separater;
                    dataRow += i.ExternalAccount + separater;
                    // Amounts are written with two decimals, rounded: 12.5 becomes 12.50 and 3.456
                    // becomes 3.46. The current culture's decimal separator is used.
                    dataRow += i.Detail_Gross.ToString("0.00") + separater;
                    dataRow += i.Detail_Net.ToString("0.00") + separater;
                    dataRow += i.Detail_Tax.ToString("0.00") + separater;

                    Invoices.WriteLine(dataRow);
                    return true;
                });
                // StreamWriter buffers its output, so the files are complete only once their
                // writers are closed here.
                Customers.Close();
                Customers.Dispose();
                Invoices.Close();
                Invoices.Dispose();

                AppendLog(string.Format("Quote file {0} created.", exportFileName));
                AppendLog(string.Format("Quote file {0} created.", exportCustomerFileName));
                
                // Called only after both files are written and closed; an exception before this
                // point skips it.
                exportMoneyWorksService.UpdateExportedAssets(companyLoginId, username);

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                      new SetWindowControlStatusDelegate(SetFormControlStatus), true);

                AppendLog("Download completed.");

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new PopupNotificationDelegate(ShowPopUpNotification), "Download completed", BalloonIcon.Info);
            }
            catch (FaultException faultEx)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                      new SetWindowControlStatusDelegate(SetFormControlStatus), true);
                AppendLog(string.Format("Error code: {0}, Error Desc: {1}", faultEx.Code, faultEx.Message));

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new PopupNotificationDelegate(ShowPopUpNotification), "Download failed", BalloonIcon.Error);
            }
            catch (Exception ex)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                      new SetWindowControlStatusDelegate(SetFormControlStatus), true);
                AppendLog(ex.Message);

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new PopupNotificationDelegate(ShowPopUpNotification), "Download failed", BalloonIcon.Error);
            }
        }

        /// <summary>
        /// Runs on a worker thread with the same steps as ExportMWInvoices. It writes a single
        /// comma-separated file with one row per invoice, in invoice number order, and no customer
        /// file.
        /// </summary>
        private void ExportXeroInvoices(string companyLoginId, string username, string password, string exportPath)
        {
            try
            {
                if (string.IsNullOrEmpty(exportPath))
                {
                    AppendLog("Export Path must be entered.");
                    return;
                }

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                      new SetWindowControlStatusDelegate(SetFormControlStatus), false);

                var exportXeroService = new ExportXeroService();
                var webServiceSetting = _fqDatabase.GetWebServiceSetting(_environment + "XERO");
                var webServiceName = "default"; // If setting url is not defined in the database. It will use default url define within Web service reference.
                if (webServiceSetting != null)
                {
                    exportXeroService.Url = webServiceSetting.Url;
                    webServiceName = webServiceSetting.Name;
                }

                AppendLog(string.Format("Retrieving exporting data from {0}...", webServiceName));
                var passwordSalt = exportXeroService.GetPasswordKey(companyLoginId, username);

                var cryptography = new SimpleCryptography();
                var passwordHash = cryptography.GetSwcSha1(password + passwordSalt);

                if (exportXeroService.CheckLogin(companyLoginId, username, passwordHash) == "false")
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                          new SetWindowControlStatusDelegate(SetFormControlStatus), true);
                    return;
                }

                var invoiceAndAssets = exportXeroService.GetInvoicesAndAssets(companyLoginId, username, passwordHash);

                var invoices = invoiceAndAssets.AllInvoices.OrderBy(i => i.InvoiceNo);

                var separater = ",";

                // create Invoice csv file
                var exportFileName = exportPath + "\\Xero_Invoices_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".csv";
                var Invoices = new StreamWriter(exportFileName);
                //Write a title row
                var titleRow = "ContactName" + separater + "EmailAddress" + separater;
                titleRow += "POAddressLine1" + separater + "POCity" + separater + "PORegion" + separater + "InvoiceNumber" + separater;
                titleRow += "Reference" + separater + "InvoiceDate" + separater + "DueDate" + separater + "Description" + separater + "Quantity" + separater;
                titleRow += "UnitAmount" + separater + "AccountCode" + separater + "TaxType" ;
                Invoices.WriteLine(titleRow);
                invoices.All(i =>
                {
                    // Text fields that contain a comma are wrapped in double quotes so they stay
                    // one CSV column. For example, Smith, John becomes "Smith, John". A null field
                    // is written empty.
                    var dataRow = (i.ContactName?.Contains(",") == true ?  string.Format("\"{0}\"", i.ContactName) : i.ContactName) + separater;
                    // The email column is written as it is, without the comma check applied to the
                    // name and address fields.
                    dataRow += i.EmailAddress  + separater;
                    dataRow += (i.POAddressLine1?.Contains(",") == true ? string.Format("\"{0}\"", i.POAddressLine1) : i.POAddressLine1) + separater;
                    dataRow += (i.POCity?.Contains(",") == true ? string.Format("\"{0}\"", i.POCity) : i.POCity) + separater;
                    dataRow += (i.PORegion?.Contains(",") == true ? string.Format("\"{0}\"", i.PORegion) : i.PORegion) + separater;
                    // The columns after the invoice number are the fixed reference, the invoice
                    // date and an empty due date column from the lone separator below. Then come
                    // the fixed description, a quantity of 1, and the amount as the unit amount.
                    dataRow += i.InvoiceNo + separater;
                    dataRow += "Flexiquote Invoice" + separater;
                    dataRow += i.InvoiceDate.GetValueOrDefault() + separater;
                    dataRow += separater;
                    dataRow += "Flexiquote Invoice"+ separater;
                    dataRow += "1"+ separater;
                    // Two decimals as in the tab-separated export, so 99.9 becomes 99.90.
                    dataRow += i.Amount.ToString("0.00")+ separater;
                    dataRow += i.ExternalAccount + separater;
                    dataRow += i.TaxType + separater;
                    Invoices.WriteLine(dataRow);
                    return true;
                });
                // Closing flushes the buffered rows. Only after that is the file reported and
                // UpdateExportedAssets called.
                Invoices.Close();
                Invoices.Dispose();

                AppendLog(string.Format("Quote file {0} created.", exportFileName));
                
                exportXeroService.UpdateExportedAssets(companyLoginId, username);

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                      new SetWindowControlStatusDelegate(SetFormControlStatus), true);

                AppendLog("Download completed.");

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new PopupNotificationDelegate(ShowPopUpNotification), "Download completed", BalloonIcon.Info);
            }
            catch (FaultException faultEx)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                      new SetWindowControlStatusDelegate(SetFormControlStatus), true);
                AppendLog(string.Format("Error code: {0}, Error Desc: {1}", faultEx.Code, faultEx.Message));

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new PopupNotificationDelegate(ShowPopUpNotification), "Download failed", BalloonIcon.Error);
            }
            catch (Exception ex)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                      new SetWindowControlStatusDelegate(SetFormControlStatus), true);
                AppendLog(ex.Message);

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new PopupNotificationDelegate(ShowPopUpNotification), "Download failed", BalloonIcon.Error);
            }
        }

        private delegate void OneArgDelegate(string arg);

        /// <summary>
        /// Typed delegates matching ShowPopUpNotification and SetFormControlStatus.
        /// Dispatcher.BeginInvoke takes a Delegate plus an argument list, and the queued call needs
        /// arguments that match these signatures.
        /// </summary>
        private delegate void PopupNotificationDelegate(string arg1, BalloonIcon arg2);
        private delegate void SetWindowControlStatusDelegate(bool arg);
    }
}

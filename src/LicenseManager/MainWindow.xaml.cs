/*
 * Hosts the main window of a license key manager. It keeps Infralution license keys in an
 * observable collection bound to a grouped, sorted grid, and loads and saves that list as XML
 * through LicenseMgr. Server requests (authentication sync, usage, history, deactivation) run
 * through a ProgressDialog. Each guarded request sets _pendingWork before it starts, and
 * dlgProgress_WorkCompleted reads that field to decide how to treat the result, then resets it to
 * None. The _shouldSave flag marks unsaved edits and drives both the title asterisk and the save
 * prompts, while the last file path is kept in application settings and reloaded at startup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using Infralution.Licensing;
using Telerik.Windows.Controls;

using Newtonsoft.Json;
using Lantalix.Util.Logging;
using Lantalix.Util.Logging.BitFactoryFacade;

namespace LicenseManager
{
 
    public partial class MainWindow
    {
        /// <summary>
        /// Items shown in lvAppDataGrid. Loading, adding, validating, deleting and server refreshes
        /// all edit this one instance rather than replacing it, so the grid's default view keeps
        /// its grouping and sorting.
        /// </summary>
        private ObservableCollection<Infralution.Licensing.LicenseKey> _sourceCollection;
        /// <summary>
        /// Unsaved-changes flag. Change it through SetShouldSave so the window title follows.
        /// </summary>
        private bool _shouldSave;
        /// <summary>
        /// True once a file has been loaded or chosen; only then does the title show _currentFile.
        /// </summary>
        private bool _currentFileIsOpen;
        /// <summary>
        /// Directory of the current file. It ends with a separator when it comes from settings but
        /// not when it comes from a file dialog; Path.Combine in ReadXmlFile and WriteXmlFile
        /// accepts both forms.
        /// </summary>
        private String _lastPath;
        private String _currentFile;
        /// <summary>
        /// Which server request is in flight. None means a new request may start.
        /// </summary>
        private PendingWork _pendingWork;
        /// <summary>
        /// Hides the status label five seconds after the no-differences notice is shown.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// Log folder under the common application data folder, used by ConnectToLogger and
        /// DeleteLogFiles.
        /// </summary>
        private string _logDirc;
        /// <summary>
        /// Set only when CheckFolderPermissions approves the log folder; DeleteLogFiles does
        /// nothing otherwise.
        /// </summary>
        private bool _useLogging = false;
        /// <summary>
        /// Key of the last history request, used to suggest the history file name in
        /// WriteHistoryFile.
        /// </summary>
        private string _lastQuery;

        /// <summary>
        /// Tags each kind of server request so the completion handler knows what e.Result holds: a
        /// key list for Authentications, a nested usage dictionary for Usage, or a JSON string for
        /// History.
        /// </summary>
        private enum PendingWork
        {
            None = 0,
            DeactivateLicense,
            DeactivateLicenses,
            Authentications,
            Usage,
            History
        }

        /// <summary>
        /// Builds the window, then restores the last file named in settings. If no file was ever
        /// recorded, a default name in the common application data folder is stored and saved to
        /// settings. The file is read only if it exists, and keys that fail validation are removed
        /// right after loading.
        /// </summary>
        public MainWindow()
        {
            DeactivateAuthenticationCmd = new DeactivateAuthenticationCommand(this);
            DeleteLicenseKeyCmd = new DeleteLicenseKeyCommand(this);
            ConnectToLogger();
            InitializeComponent();
            _sourceCollection = new ObservableCollection<Infralution.Licensing.LicenseKey>();
            HookupCollectionView();

            _pendingWork = PendingWork.None;
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 5);
            _dispatcherTimer.Tick += new EventHandler(statusTimer_Tick);

            string lastFile = Properties.Settings.Default.LastFile;
            if (string.IsNullOrEmpty(lastFile))
            {
                //set to default
                _lastPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\";
                _currentFile = @"GaldaDexs.xml";
                lastFile = _lastPath + _currentFile;
                Properties.Settings.Default.LastFile = _lastPath + _currentFile;
                Properties.Settings.Default.Save();
            }
            else
            {
                // Splits the stored full path after its last backslash. For example,
                // D:\data\keys.xml gives index 8, so _lastPath is D:\data\ and _currentFile is
                // keys.xml. With no backslash the index is 0, and the whole string becomes the
                // file name.
                int idx = lastFile.LastIndexOf(@"\") + 1;
                _lastPath = lastFile.Substring(0, idx);
                _currentFile = lastFile.Substring(idx);
            }
            if (File.Exists(lastFile))
            {
                _currentFileIsOpen = true;
                ReadXmlFile();
                ValidateLicenseKeys();
            }
            // Resets the flag after loading, which also sets the initial title.
            SetShouldSave(false);
        }
        

        public DeactivateAuthenticationCommand DeactivateAuthenticationCmd { get; private set; }

        public DeleteLicenseKeyCommand DeleteLicenseKeyCmd { get; private set; }

       
        /// <summary>
        /// Binds the grid to _sourceCollection, then groups and sorts its default view by the
        /// license key string. Because this is the collection's default view, the grouping and
        /// sorting last as long as the same collection instance is used.
        /// </summary>
        private void HookupCollectionView()
        {
 
            lvAppDataGrid.ItemsSource = _sourceCollection;
            var view = CollectionViewSource.GetDefaultView(lvAppDataGrid.ItemsSource);
            PropertyGroupDescription groupDescription = new PropertyGroupDescription("Key");

            view.GroupDescriptions.Add(groupDescription);
            SortDescription sortDescription = new SortDescription("Key", ListSortDirection.Ascending);
            view.SortDescriptions.Add(sortDescription);
        }

 
        /// <summary>
        /// Runs on every close, including Close from mnuExit. Cancel aborts the close, Yes writes
        /// the file and No closes without writing. In every case that does not cancel, old log
        /// files are then pruned.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_shouldSave)
            {
                var result = MessageBox.Show("Save changes to Licence File?", "Save File?", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                if (result == MessageBoxResult.Yes)
                    WriteXmlFile();
            }

            DeleteLogFiles();
        }

        /// <summary>
        /// Turns on logging only if the log folder passes CheckFolderPermissions. One logger per
        /// Category name is then created in that folder, combined into a CompositeLogger,
        /// registered with LoggerService and set to record from debug severity upward.
        /// </summary>
        private void ConnectToLogger()
        {
            _logDirc = string.Format(@"{0}\ChiLicenseMgr",
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

            _useLogging = Common.CheckFolderPermissions(_logDirc);

            if (_useLogging)
            {
                string[] categories = Enum.GetNames(typeof(Category));
                Dictionary<string, ILogger> loggers;

                BitFactoryLogger.CreateCategorisedLoggers(_logDirc, categories, out loggers);

                LoggerService.SetLogger(new CompositeLogger(loggers));

                LoggerService.Logger.SetSeverityThreshold(Severity.debug);
               

            }
        }
       
        /// <summary>
        /// Deletes log files whose names carry a month other than the current or previous one. The
        /// month is read from the last 11 characters of the name: a seven-character MM.yyyy stamp
        /// followed by .txt. Any exception, such as a name too short for that slice or a locked
        /// file, silently ends the cleanup.
        /// </summary>
        private void DeleteLogFiles()
        {
            if (_useLogging)
            {
                try
                {
                    var dirc = new DirectoryInfo(_logDirc);
                    var files = dirc.GetFiles("*_Log_*.txt");
                    if (files.Length > 0)
                    {
                        // Both stamps use the same MM.yyyy format that is sliced from the file
                        // names, so they compare as plain strings.
                        string thisMonth = DateTime.Now.ToString("MM.yyyy"), lastMonth = DateTime.Now.AddMonths(-1).ToString("MM.yyyy");

                        var delfiles = new List<FileInfo>();

                        foreach (var file in files)
                        {
                            var month = file.Name.Substring(file.Name.Length - 11, 7);
                            if (month != thisMonth && month != lastMonth)
                                delfiles.Add(file);
                        }

                        foreach (var file in delfiles)
                            file.Delete();
                    }
                }
                catch
                {
                    //dont care
                }
            }
        }

      
        /// <summary>
        /// Starts an empty list. Answering No to the save prompt leaves everything as it was;
        /// otherwise mnuFileSave_Click writes only if there are unsaved changes. The last-file
        /// setting is not changed here, so the next start reloads the previous file.
        /// </summary>
        private void mnuFileNew_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            if (_shouldSave && System.Windows.MessageBox.Show("Save changes to Licence File?", "Save File?",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                return;
            mnuFileSave_Click(sender, e);
           
            _sourceCollection.Clear();
            //initial and default folder to record last license file/default "C:\ProgramData\ChiLicenses.xml"
            _lastPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\";
            _currentFile = @"GaldaDexs.xml";
            // The default name is used when the list is next saved. Because _currentFileIsOpen is
            // false, the title does not show it.
            _currentFileIsOpen = false;
            SetShouldSave(false);
           
        }

        /// <summary>
        /// Uses the same save prompt as mnuFileNew_Click, then lets the user pick an XML file,
        /// starting from the current name and folder. A chosen file is recorded in settings before
        /// it is read, and its keys are validated after loading. Cancelling the dialog keeps the
        /// current list.
        /// </summary>
        private void mnuFileOpen_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            if (_shouldSave && System.Windows.MessageBox.Show("Save changes to Licence File?", "Save File?",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                return;
            mnuFileSave_Click(sender, e);
           
            var dlg = new System.Windows.Forms.OpenFileDialog
            {
                Filter = @"XML-Files |*.xml",
                FileName = _currentFile,
                InitialDirectory = _lastPath
            };
            
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var fileInfo = new FileInfo(dlg.FileName);
                _currentFile = fileInfo.Name;
                _lastPath = fileInfo.DirectoryName;
                Properties.Settings.Default.LastFile = fileInfo.FullName;
                Properties.Settings.Default.Save();
                _currentFileIsOpen = true;
                SetShouldSave(false);

                ReadXmlFile();
                ValidateLicenseKeys();  
              
            }
        }

        /// <summary>
        /// Writes only when there are unsaved changes. The other file handlers call this without
        /// checking and rely on this test.
        /// </summary>
        private void mnuFileSave_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            if (!_shouldSave) return;
            WriteXmlFile();
            SetShouldSave(false);
           
        }

        /// <summary>
        /// Saves under a name chosen by the user. A name ending in .hst is treated as an export:
        /// GenerateHistoryNotepad writes a text summary there, and the current file, the settings
        /// and the unsaved flag are left untouched.
        /// </summary>
        private void mnuFileSaveAs_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.SaveFileDialog { Filter = @"XML-Files |*.xml", FileName = _currentFile };

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (dlg.FileName.EndsWith(".hst"))
                {
                    GenerateHistoryNotepad(dlg.FileName);
                    return;
                }
               
                // For any other name, the new file becomes the current one and is recorded in
                // settings before it is written.
                var fileInfo = new FileInfo(dlg.FileName);
                _currentFile = fileInfo.Name;
                _lastPath = fileInfo.DirectoryName;
                Properties.Settings.Default.LastFile = fileInfo.FullName;
                Properties.Settings.Default.Save();
                WriteXmlFile();
                SetShouldSave(false);
            }
        }

        /// <summary>
        /// Clears the list after the usual save prompt. It resets the file name but not _lastPath,
        /// so a later save goes to the default name in the last used folder.
        /// </summary>
        private void mnuFileClose_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            if (_shouldSave && System.Windows.MessageBox.Show("Save changes to Licence File?", "Save File?",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                return;
            mnuFileSave_Click(sender, e);
            _sourceCollection.Clear();
            _currentFile = @"GaldaDexs.xml";
             _currentFileIsOpen = false;
            SetShouldSave(false);
           
        }

        /// <summary>
        /// Adds keys from AddKeysDialog, but only while no server request is pending. Keys already
        /// in the list are dropped without notice, and the rest are checked by LicenseMgr; those
        /// left with SerialNo 0 are reported and dropped. For example, entering A, B and C when B
        /// is already listed and C fails the check adds only A.
        /// </summary>
        private void mnuAddKeys_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            if (_pendingWork == PendingWork.None)
            {
                var dlgKey = new AddKeysDialog
                {
                    Owner = this
                };

                bool? result = dlgKey.ShowDialog();

                if (result == true)
                {
                    string prodName = dlgKey.ProductName;
                    List<string> keyEntries = dlgKey.LicenseKeys;
                    //check for duplicates
                    var exKeyEntries = new List<string>();
                    foreach (var lic in _sourceCollection)
                    {
                        exKeyEntries.Add(lic.Key);
                    }

                    var newKeys = new List<Infralution.Licensing.LicenseKey>();
                    foreach (var keyEntry in keyEntries)
                    {
                        if (!exKeyEntries.Contains(keyEntry))
                        {
                            var lic = new Infralution.Licensing.LicenseKey();
                            lic.Key = keyEntry;
                            lic.ProductName = prodName;
                            newKeys.Add(lic);
                        }
                    }

                    // CheckLicenseKeys is given only the new keys. A key whose SerialNo is still 0
                    // afterwards counts as invalid.
                    LicenseMgr.Instance().CheckLicenseKeys(newKeys);

                    var badLics = new List<Infralution.Licensing.LicenseKey>();
                    foreach (var lic in newKeys)
                    {
                        if (lic.SerialNo == 0)
                            badLics.Add(lic);
                    }

                    if (badLics.Count > 0)
                    {
                        var dispKeys = "";
                        foreach (var lic in badLics)
                            dispKeys = dispKeys + lic.Key + ", ";
                        // Trims the trailing separator: keys X and Y build 'X, Y, ', which becomes
                        // 'X, Y'.
                        dispKeys = dispKeys.Substring(0, dispKeys.Length - 2);

                        LoggerService.Logger.Log(Category.CONFIG, "License keys are invalid" + dispKeys, Severity.debug);

                        System.Windows.MessageBox.Show(
                           "The following license keys are invalid and will not be added." +
                           Environment.NewLine + dispKeys, "Invalid Licences", MessageBoxButton.OK,
                           MessageBoxImage.Error);

                        foreach (var lic in badLics)
                        {
                            newKeys.Remove(lic);
                        }

                    }

                    // The unsaved flag is set only if at least one key was actually added.
                    if (newKeys.Count > 0)
                    {
                        foreach (var lic in newKeys)
                            _sourceCollection.Add(lic);

                        SetShouldSave(true);
                    }
                }
            }
        }

        /// <summary>
        /// Asks only when there are unsaved changes: Yes saves and closes, and No keeps the window
        /// open. After the save the flag is clear, so Window_Closing does not ask again.
        /// </summary>
        private void mnuExit_Click(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            if (!_shouldSave ||
                System.Windows.MessageBox.Show("Save changes to Licence File?", "Save File?",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                mnuFileSave_Click(sender, e);
                Close();
            }
        }

        /// <summary>
        /// Shows the selected key's Overview text in a fixed-size modal Telerik window with a
        /// monospaced font. Nothing happens when no row is selected.
        /// </summary>
        private void showDetailsContextMenu_OnClick(object sender, RoutedEventArgs e)
        {
            var key = lvAppDataGrid.SelectedItem as Infralution.Licensing.LicenseKey;

            if (key != null)
            { 
                var tb = new System.Windows.Controls.TextBlock();
                tb.Margin = new Thickness(20, 20, 20, 10);
                tb.FontFamily = new FontFamily("Courier New");
                tb.Text = key.Overview;

                var win = new RadWindow
                              {
                                  Header = "License Key Details",
                                  Owner = Application.Current.MainWindow,
                                  WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                  ResizeMode = System.Windows.ResizeMode.NoResize
                              };
                StyleManager.SetTheme(win, new MetroTheme());
                win.Content = tb;
              
                win.ShowDialog();
            }
        }

        /// <summary>
        /// Starts a history request for the selected key only when nothing else is pending;
        /// otherwise the click is ignored.
        /// </summary>
        private void retrieveHistoryContextMenu_OnClick(object sender, RoutedEventArgs e)
        {
            var key = lvAppDataGrid.SelectedItem as Infralution.Licensing.LicenseKey;

            if (key != null)
            {
                if (_pendingWork == PendingWork.None)
                {
                    _pendingWork = PendingWork.History;
                    AsyncRetrieveHistory(key);

                }
            }
        }

        /// <summary>
        /// Remembers the key for the suggested file name, then runs LicenseMgr.GetHistory with the
        /// key through a ProgressDialog. The result reaches dlgProgress_WorkCompleted as a JSON
        /// string.
        /// </summary>
        private void AsyncRetrieveHistory(Infralution.Licensing.LicenseKey arg)
        {
            _lastQuery = arg.Key;
            var dlgProgress = new ProgressDialog();
            dlgProgress.WorkCompleted += dlgProgress_WorkCompleted;
            dlgProgress.ShowDialog(this, "Retrieving history ...", LicenseMgr.Instance().GetHistory, arg);
           
        }

        /// <summary>
        /// Copies the selected key string to the clipboard. Nothing happens when no row is
        /// selected.
        /// </summary>
        private void copyToClipboardContextMenu_OnClick(object sender, RoutedEventArgs e)
        {
            
            var key = lvAppDataGrid.SelectedItem as Infralution.Licensing.LicenseKey;

            if (key != null)
            {
                System.Windows.Clipboard.SetDataObject(key.Key);
            }
        }

        /// <summary>
        /// Context menu handler for a list of authentications. It reaches the list through the menu
        /// item's parent ContextMenu and that menu's PlacementTarget, so the casts throw if the
        /// menu sits on any other kind of element. Selected items without a license key are
        /// skipped.
        /// </summary>
        private void deactivateLicenses_OnClick(object sender, RoutedEventArgs e)
        {
            var list = (System.Windows.Controls.ListView)((System.Windows.Controls.ContextMenu)((System.Windows.Controls.MenuItem)sender).Parent).PlacementTarget;

            var auths = new List<Infralution.Licensing.Authentication>();
            foreach (Infralution.Licensing.Authentication a in list.SelectedItems)
            {
                if (a != null)
                {
                    if (a.LicenseKey != null)
                    {
                        auths.Add(a);
                    }
                }
            }

            DeactivateAuthentications(auths);

             
        }

        /// <summary>
        /// Both this button and the usage button start their request only when nothing is pending.
        /// Each sets _pendingWork first, so the completion handler knows the result type.
        /// </summary>
        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            if (_pendingWork == PendingWork.None)
            {
                _pendingWork = PendingWork.Authentications;
                AsyncRetrieveAuthentications();
            }
        }

        private void btnUsage_Click(object sender, RoutedEventArgs e)
        {
            if (_pendingWork == PendingWork.None)
            {
                _pendingWork = PendingWork.Usage;
                RetrieveUsageData();
            }
        }

        /// <summary>
        /// Every change of the unsaved flag goes through here so the title is rebuilt.
        /// </summary>
        private void SetShouldSave(bool shouldSave)
        {
            _shouldSave = shouldSave;
            SetTitle();
        }

        /// <summary>
        /// Builds the title from a fixed base, adding the file name when a file is open and an
        /// asterisk for unsaved changes. For example, an open keys.xml with edits gives the base
        /// title followed by ' - keys.xml *'.
        /// </summary>
        private void SetTitle()
        {
            Title = "Privenix Manager";
            if (_currentFileIsOpen)
                Title = Title + " - " + _currentFile;
            if (_shouldSave)
                Title = Title + " *";
        }

        /// <summary>
        /// Loads keys from _lastPath combined with _currentFile, with DTDs ignored. The reader is
        /// closed even if ReadLicenseData throws, and the list is replaced only after a successful
        /// read, so on failure the exception propagates and the old contents stay. The same
        /// collection instance is refilled rather than replaced, which keeps the grid binding and
        /// view.
        /// </summary>
        private void ReadXmlFile()
        {
            var reader = new XmlTextReader(System.IO.Path.Combine(_lastPath, _currentFile));
            reader.DtdProcessing = DtdProcessing.Ignore;
            List<Infralution.Licensing.LicenseKey> licenses;
            try
            {
                licenses = LicenseMgr.Instance().ReadLicenseData(reader, null);
            }
            finally
            {
                reader.Close();
            }

            _sourceCollection.Clear();
            foreach (var license in licenses)
            {
                _sourceCollection.Add(license);
            }

        }

        /// <summary>
        /// Writes the whole list to the current path as UTF-8 through LicenseMgr, overwriting any
        /// existing file. The writer is closed even if writing fails.
        /// </summary>
        private void WriteXmlFile()
        {
            var writer = new XmlTextWriter(System.IO.Path.Combine(_lastPath, _currentFile), Encoding.UTF8);
            try
            {
                LicenseMgr.Instance().WriteLicenseData(writer, _sourceCollection.ToList());
            }
            finally
            {
                writer.Close();
            }
        }

        /// <summary>
        /// Writes a plain text summary. Each key gets its product name, the key itself, one
        /// indented line per authentication (VALID when its status is Active, NOT_VALID otherwise)
        /// and a closing blank line.
        /// </summary>
        private void GenerateHistoryNotepad(string filename)
        {
            var sb = new StringBuilder();
            foreach (var licencekey in _sourceCollection)
            {
                sb.AppendLine(licencekey.ProductName);
                sb.AppendLine(licencekey.Key);
                foreach (var auth in licencekey.Authentications)
                {
                    sb.AppendFormat("    Status = {0}, Computer = {1}", auth.Status == AuthenticationStatus.Active ? "VALID" : "NOT_VALID", auth.Computer);
                    sb.AppendLine();
                }
                sb.AppendLine();
            }
            File.WriteAllText(filename, sb.ToString());
        }

        /// <summary>
        /// Runs the same SerialNo check as mnuAddKeys_Click over the whole list and removes keys
        /// that fail it. Removal marks the list unsaved, so the trimmed list is written on the next
        /// save.
        /// </summary>
        private void ValidateLicenseKeys()
        {
            LicenseMgr.Instance().CheckLicenseKeys(_sourceCollection.ToList());
            var badLics = new List<Infralution.Licensing.LicenseKey>();
            foreach (var lic in _sourceCollection)
            {
                if (lic.SerialNo == 0)
                    badLics.Add(lic);
            }

            if (badLics.Count > 0)
            {
                var dispKeys = "";
                foreach (var lic in badLics)
                    dispKeys = dispKeys + lic.Key + ", ";
                dispKeys = dispKeys.Substring(0, dispKeys.Length - 2);

                LoggerService.Logger.Log(Category.CONFIG, "License keys are invalid" + dispKeys, Severity.debug);

                System.Windows.MessageBox.Show(
                    "The following license keys are invalid and will not be added." + Environment.NewLine + dispKeys, "Invalid Licences",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                foreach (var lic in badLics)
                {
                    // Removing from the bound collection updates the grid at once.
                    _sourceCollection.Remove(lic);
                }

                SetShouldSave(true);
            }

        }


        /// <summary>
        /// Sends every key to GetAuthenticationsForLicenseKeys. The completion handler compares the
        /// returned keys with the list and replaces the list only if they differ.
        /// </summary>
        private void AsyncRetrieveAuthentications()
        {
            var dlgProgress = new ProgressDialog();
            dlgProgress.WorkCompleted += dlgProgress_WorkCompleted;
            dlgProgress.ShowDialog(this, "Fetching all license keys for server. This may take several seconds...",
                                   LicenseMgr.Instance().GetAuthenticationsForLicenseKeys, _sourceCollection.ToList());
        }

        /// <summary>
        /// Requests usage counts for every key. The completion handler writes them onto each
        /// authentication.
        /// </summary>
        private void RetrieveUsageData()
        {
            var dlgProgress = new ProgressDialog();
            dlgProgress.WorkCompleted += dlgProgress_WorkCompleted;
            dlgProgress.ShowDialog(this, "Fetching usage statistics from the server...",
                                   LicenseMgr.Instance().GetUsageForLicenseKeys, _sourceCollection.ToList());
        }


        /// <summary>
        /// Confirms before anything else, so while a request is pending a Yes answer does nothing.
        /// An authentication without a LicenseKey is also skipped. When the deactivation completes,
        /// the completion handler follows it with an authentication refresh.
        /// </summary>
        public void DeactivateAuthentication(Infralution.Licensing.Authentication auth)
        {
            if (auth != null)
                if (System.Windows.MessageBox.Show(
                           String.Format("Deactivate the license for\r\n {0}", auth.ComputerShortname),
                           "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    if (_pendingWork == PendingWork.None)
                    {
                        if (auth != null)
                        {
                            if (auth.LicenseKey != null)
                            {
                                _pendingWork = PendingWork.DeactivateLicense;
                                DeactivateLicense(auth);
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Deactivates several authentications after one confirmation, then starts an
        /// authentication refresh. An empty list shows no prompt. Each DeactivateLicense call opens
        /// its own ProgressDialog.
        /// </summary>
        public void DeactivateAuthentications(List<Infralution.Licensing.Authentication> auths)
        {
            if (auths.Count > 0 && System.Windows.MessageBox.Show("Deactivate the selected licenses?", "Confirm",
                             MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                if (_pendingWork == PendingWork.None)
                {
                    _pendingWork = PendingWork.DeactivateLicenses;
                    foreach (var auth in auths)
                        if (auth != null)
                        {
                            if (auth.LicenseKey != null)
                            {
                                DeactivateLicense(auth);
                            }
                        }

                    //now refresh
                    _pendingWork = PendingWork.Authentications;
                    AsyncRetrieveAuthentications();
                }
            }
        }

        /// <summary>
        /// Packs the product name, key and computer into a Hashtable, which ProgressDialog passes
        /// to DeauthenticateLicense. The computer's short name is logged after the dialog call
        /// returns.
        /// </summary>
        private void DeactivateLicense(Infralution.Licensing.Authentication a)
        {
            var para = new Hashtable();

            para["ProductName"] = a.LicenseKey.ProductName;
            para["Key"] = a.LicenseKey.Key;
            para["Computer"] = a.Computer;

            var dlgProgress = new ProgressDialog();
            dlgProgress.WorkCompleted += dlgProgress_WorkCompleted;
            dlgProgress.ShowDialog(this, "Deactivating License...", LicenseMgr.Instance().DeauthenticateLicense, para);

            LoggerService.Logger.Log(Category.CONFIG, string.Format("Deactivating License {0}", a.ComputerShortname), Severity.debug);
        }
 

        /// <summary>
        /// Removes a key from the list after confirmation, and only while no request is pending.
        /// The file itself is unchanged until the next save.
        /// </summary>
        public void DeleteLicenseKey(Infralution.Licensing.LicenseKey key)
        {
            if (key != null)
                if (System.Windows.MessageBox.Show(string.Format("Remove the license key {0} from the management consoler?",
                                 key.Key), "Confirm",
                                 MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    if (_pendingWork == PendingWork.None)
                    {
                        _sourceCollection.Remove(key);
                        SetShouldSave(true);  
                    }
                }
        }

        /// <summary>
        /// Handles the end of every ProgressDialog request. An Exception result is shown in an
        /// enlarged status label. Any other result is handled according to _pendingWork, and
        /// afterwards _pendingWork goes back to None in all cases.
        /// </summary>
        private void dlgProgress_WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result is Exception)
            {
                var ex = e.Result as Exception;
                lblStatus.Height = 50;

                lblStatus.Visibility = System.Windows.Visibility.Visible;
                lblStatus.Text = ex.Message;
            }
            else
            {
                lblStatus.Height = 16;
                lblStatus.Visibility = System.Windows.Visibility.Hidden;
                switch (_pendingWork)
                {
                    case PendingWork.Authentications:
                        //authentications
                        var updated = e.Result as List<Infralution.Licensing.LicenseKey>;
                        // The list is replaced only when CheckForMismatches finds a difference.
                        // Otherwise a notice is shown, and the timer hides it after five seconds.
                        if (CheckForMismatches(_sourceCollection, updated))
                        {
                            _sourceCollection.Clear();
                            foreach (var license in updated)
                            {
                                _sourceCollection.Add(license);
                            }

                            SetShouldSave(true); 
                        }
                        else
                        {
                            lblStatus.Text = @"No differences to update historical records";
                            lblStatus.Visibility = System.Windows.Visibility.Visible;
                            _dispatcherTimer.Start();
                        }
                        break;

                    case PendingWork.Usage:
                        //Usage
                        var users =
                            e.Result as
                            Dictionary<string,
                                Dictionary
                                <int, Dictionary<string, int>>>;

                        // The result maps product name to serial number to computer name to user
                        // count. An authentication whose computer is missing from the map gets 0,
                        // and all authentications of a key missing from the map are set to 0
                        // before UpdateUserCount is called on the key.
                        foreach (var license in _sourceCollection)
                        {
                            if (users.ContainsKey(license.ProductName) &&
                                users[license.ProductName].ContainsKey(license.SerialNo))
                            {
                                var usersByPC = users[license.ProductName][license.SerialNo];
                                foreach (var auth in license.Authentications)
                                {
                                    auth.CurrentUsers = usersByPC.ContainsKey(auth.Computer) ? usersByPC[auth.Computer] : 0;
                                }
                            }
                            else
                            {
                                foreach (var auth in license.Authentications)
                                {
                                    auth.CurrentUsers = 0;
                                }
                            }
                            license.UpdateUserCount();
                        }
                    break;

                    case PendingWork.History:
                        //write events List(AuditEvent)
                        try
                        {
                            // A JSON deserialisation error, or a failure while writing the file,
                            // is shown in the status label instead of escaping the handler.
                            WriteHistoryFile(JsonConvert.DeserializeObject<List<AuditEvent>>(e.Result as string));
                        }
                        catch (Exception ex)
                        {
                            lblStatus.Height = 50;
                            lblStatus.Visibility = System.Windows.Visibility.Visible;
                            lblStatus.Text = ex.Message;
                        }

                        break;

                    case PendingWork.DeactivateLicense:
                       
                        // A single deactivation is followed by an authentication refresh, so the
                        // list picks up the new state.
                        _pendingWork = PendingWork.Authentications;
                        AsyncRetrieveAuthentications();
                        break;

                    default:

                        break;
                }
            }

            _pendingWork = PendingWork.None;
        }

        /// <summary>
        /// Asks where to save the history, suggesting a name built from _lastQuery. It writes one
        /// line per event: the counters when Info is empty, otherwise the command text in Info. The
        /// file is then opened with its default program, and failures to open it are ignored.
        /// Cancelling the dialog writes nothing.
        /// </summary>
        private void WriteHistoryFile(List<AuditEvent> el)
        {
            var dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.Filter = @"Text-Files |*.txt";
            dlg.FileName = string.Format("History-{0}.txt", _lastQuery);
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var sb = new StringBuilder();
                sb.AppendLine("==============================");
                sb.AppendLine();
                foreach (var e in el)
                {
                    if (string.IsNullOrEmpty(e.Info))
                    {
                        sb.AppendFormat("Event time: {0}, PC: {1}, Max Users: {2}, Requested Users: {3}, Refused Users: {4}, Current Users: {5}",
                            e.EventTime, e.PC, e.MaxUserCount, e.RequestedUserCount, e.RefusedUserCount, e.CurrentUserCount);
                        sb.AppendLine();
                    }
                    else
                    {
                        sb.AppendFormat("Event time: {0}, PC: {1}, Command: {2}", e.EventTime, e.PC, e.Info);
                        sb.AppendLine();
                    }
                }
                File.WriteAllText(dlg.FileName, sb.ToString());
                try
                {
                    Process.Start(dlg.FileName);
                }
                catch
                { }
            }

        }
 
         
 
        #region serialisation checks

        /// <summary>
        /// Reports whether the server list differs from the current one. Equal counts plus every
        /// current key present in the updated list means both hold the same keys, so only the keys
        /// of current need looking up. A duplicate key string in either list makes Dictionary.Add
        /// throw.
        /// </summary>
        private bool CheckForMismatches(ObservableCollection<Infralution.Licensing.LicenseKey> current, List<Infralution.Licensing.LicenseKey> updated)
        {
            if (current.Count != updated.Count)
                return true;

            var initLicenses = new Dictionary<string, Infralution.Licensing.LicenseKey>();
            var xferLicenses = new Dictionary<string, Infralution.Licensing.LicenseKey>();
            foreach (var lic in current)
                initLicenses.Add(lic.Key, lic);

            foreach (var lic in updated)
                xferLicenses.Add(lic.Key, lic);

            foreach (var lickey in initLicenses.Keys)
            {
                if (!xferLicenses.ContainsKey(lickey) || CheckForMismatches(initLicenses[lickey], xferLicenses[lickey]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Compares one key's authentication count, authentication data, maximum, expiry and serial
        /// number. It then matches its authentications by computer name, using the same
        /// count-then-lookup approach as the list overload. Two authentications with the same
        /// computer make Dictionary.Add throw.
        /// </summary>
        private bool CheckForMismatches(Infralution.Licensing.LicenseKey initial, Infralution.Licensing.LicenseKey updated)
        {
            if (initial.Authentications.Count != updated.Authentications.Count)
                return true;

            if (initial.AuthenticationData != updated.AuthenticationData)
                return true;

            if (initial.MaxAuthentications != updated.MaxAuthentications)
                return true;

            if (initial.ExpiryDate != updated.ExpiryDate)
                return true;

            if (initial.SerialNo != updated.SerialNo)
                return true;

            var initAuths = new Dictionary<string, Infralution.Licensing.Authentication>();
            var xferAuths = new Dictionary<string, Infralution.Licensing.Authentication>();
            foreach (var auth in initial.Authentications)
                initAuths.Add(auth.Computer, auth);

            foreach (var auth in updated.Authentications)
                xferAuths.Add(auth.Computer, auth);

            foreach (var pc in initAuths.Keys)
            {
                if (!xferAuths.ContainsKey(pc) || CheckForMismatches(initAuths[pc], xferAuths[pc]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Two authentications differ only if their application data or status differ; no other
        /// fields are compared.
        /// </summary>
        private bool CheckForMismatches(Infralution.Licensing.Authentication initial, Infralution.Licensing.Authentication updated)
        {
            if (initial.ApplicationData != updated.ApplicationData)
                return true;

            if (initial.Status != updated.Status)
                return true;

            return false;
        }
        #endregion

        /// <summary>
        /// Hides the status notice and stops the timer, so it fires only once per Start.
        /// </summary>
        private void statusTimer_Tick(object sender, EventArgs e)
        {
            lblStatus.Visibility = System.Windows.Visibility.Hidden;
            _dispatcherTimer.Stop();

        }
    }
}

/*
 * Runs the script editor window. It creates the ShellManager view model, reopens the last script
 * and the window bounds from saved settings, and turns menu and button clicks into view-model
 * calls for device search, connection and script transfer. The view model pushes device output
 * through OnStreamData into the display box, and scripts read back from the device through
 * OnReadScript into the editor. actualFile ties the editor to a file on disk and decides whether
 * Save overwrites it or asks for a name. The line-number box is rebuilt from the editor text on
 * each change and scrolls with the editor, and settings are written back when the window closes.
 */
using Prism.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Microsoft.Win32;
using System.IO;
using System.Windows.Media;
using System.Reflection;
using Thorlabs.PMScriptWriter.ViewModels;
using MahApps.Metro.Controls;
using System.Windows.Input;
using System.Linq;
using Thorlabs.PMScriptWriter.Properties;

namespace Thorlabs.PMScriptWriter
{
    public partial class MainWindow : MetroWindow
    {
        ShellManager viewModel;
        /// <summary>
        /// Path the editor content was last loaded from or saved to; when it is empty, or the file
        /// no longer exists, Save shows the save dialog instead of overwriting.
        /// </summary>
        string actualFile = string.Empty;
        /// <summary>
        /// Caret position counted from the document start; RichTextBoxKeyUp saves it before the
        /// quote rewrite and restores it on its re-entry.
        /// </summary>
        int caretOffset = 0;
        /// <summary>
        /// True when the next key-up may rewrite quotes; false only between a rewrite and the
        /// re-entry that restores the caret.
        /// </summary>
        bool updateRichTextBoxChange = true;
        ILoggerFacade logger;

        public MainWindow()
        {
            InitializeComponent();

            var vm = new ShellManager();
            DataContext = vm;
            viewModel = DataContext as ShellManager;
            // Both handlers are attached before any view-model call, so data streamed from the
            // device or read back from it reaches the display box and the editor.
            viewModel.OnStreamData += ViewModelOnStreamData;
            viewModel.OnReadScript += ViewModelOnReadScript;

            viewModel.Folder = Settings.Default.Folder;
            viewModel.FilePath = Settings.Default.FilePath;
            // Reopens the last script only if the saved path still exists and can be read;
            // otherwise actualFile stays empty, so the first Save asks for a file name.
            if (File.Exists(viewModel.FilePath))
            {
                try
                {
                    ClearEditor();

                    var file = viewModel.FilePath;
                    string line;
                    using (StreamReader sr = new StreamReader(file))
                    {
                        while ((line = sr.ReadLine()) != null)
                        {
                            // Each line ends with \r, the separator that GetLines counts when
                            // numbering lines.
                            this.editor.AppendText(line + "\r");
                        }
                    }

                    actualFile = file;
                    ReloadLineNumbers();
                }
                catch (Exception ex)
                {
                    viewModel.Message = "Could not open script: " + ex.Message;
                }
            }

            // The logger is fetched after the script reload, so a failure during the reload goes
            // to viewModel.Message and not to the log.
            logger = viewModel.GetLogger();

            // Restores the window bounds that ApplicationClosing saved.
            this.Top = Settings.Default.WindowTop;
            this.Left = Settings.Default.WindowLeft;
            this.Width = Settings.Default.WindowWidth;
            this.Height = Settings.Default.WindowHeight;
        }

        /// <summary>
        /// Appends each chunk as received, with no separator added between chunks, then scrolls so
        /// the newest output stays visible.
        /// </summary>
        private void ViewModelOnStreamData(object sender, List<string> e)
        {
            foreach (var ss in e)
            {
                displayBox.AppendText(ss);
            }
            displayBox.ScrollToEnd();
        }

        /// <summary>
        /// Replaces the editor text with the lines read back from the device; a null list leaves
        /// the editor as it is. actualFile is not changed, so a later Save still writes to the file
        /// last opened or saved.
        /// </summary>
        private void ViewModelOnReadScript(object sender, List<string> e)
        {
            if (e != null)
            {
                ClearEditor();
                foreach (var ss in e)
                {
                    this.editor.AppendText(ss + "\r");
                }
            }

        }

        /// <summary>
        /// Opens the vendor web page with the default handler; any failure is ignored.
        /// </summary>
        private void OpenThorlabsWebSeite(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.vendor.example/");
            }
            catch
            {
            }
        }

        private void ViewLicenseAgreement(object sender, RoutedEventArgs e)
        {
            try
            {
                // The license file is looked up next to the entry assembly; if it is missing,
                // nothing happens.
                string licenceFile = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\License.rtf";
                if (System.IO.File.Exists(licenceFile))
                {
                    System.Diagnostics.Process.Start(licenceFile);
                }
            }
            catch
            {
            }
        }

        private void AboutSoftware(object sender, RoutedEventArgs e)
        {

            // Modal About box, owned by and centred on this window, kept out of the taskbar and
            // sized to its content.
            MetroWindow mWindow = new MetroWindow
            {
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.ToolWindow,
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Title = "About Thorlabs Power Meter Script Writer",
                Content = new Views.About(),
                BorderBrush = new SolidColorBrush(Colors.Gray),
                BorderThickness = new Thickness(2),
                ShowInTaskbar = false,
                SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
                Style = Application.Current.FindResource("MyCleanWindowStyle") as Style,
                TitleCharacterCasing = CharacterCasing.Normal
            };
            mWindow.ShowDialog();
        }

        private void ApplicationClosing(object sender, CancelEventArgs e)
        {
            // Settings are saved before OnClosing runs, so an exception from the view model's
            // shutdown, which is swallowed, cannot lose them.
            Settings.Default.Folder = viewModel.Folder;
            Settings.Default.FilePath = viewModel.FilePath;
            Settings.Default.WindowTop = this.Top;
            Settings.Default.WindowLeft = this.Left;
            Settings.Default.WindowWidth = this.Width;
            Settings.Default.WindowHeight = this.Height;
            Settings.Default.Save();
            try
            {
                viewModel?.OnClosing();
            }
            catch
            {

            }
        }

        private void SearchForPowerMetersAndConnect(object sender, RoutedEventArgs e)
        {
            try
            {
                // The message is set before the search starts, so it shows while devices are
                // looked for.
                viewModel.Message = "Searching...";
                viewModel?.SearchDevices();
            }
            catch
            {
            }

        }

        private void Connect(object sender, RoutedEventArgs e)
        {
            try
            {
                // Device list items are string pairs, and the second element is what Connect
                // takes; no selection, or an item of another type, does nothing.
                var dev = devList.SelectedItem as Tuple<string, string>;
                if (dev != null)
                {
                    viewModel?.Connect(dev.Item2);
                }
            }
            catch (Exception ex)
            {
                // Connection errors go to the log at Debug level and are not shown in the window.
                logger.Log("Error on connect " + ex.ToString(), Category.Debug, Priority.None);
            }
        }

        private void Disconnect(object sender, RoutedEventArgs e)
        {
            viewModel?.Disconnect();
        }

        private void SaveScript(object sender, RoutedEventArgs e)
        {
            Save();
        }

        private void Save()
        {
            try
            {
                // Overwrites the bound file with the whole editor text while that file still
                // exists. Otherwise it falls through to the dialog, so a file deleted since it was
                // opened is asked for again.
                if (!string.IsNullOrEmpty(actualFile) && File.Exists(actualFile))
                {
                    var range = new TextRange(editor.Document.ContentStart, editor.Document.ContentEnd);
                    var text = range.Text;
                    using (var sw = new StreamWriter(actualFile))
                    {
                        sw.Write(text);
                    }
                    // A transparent background on the save button marks the script as saved.
                    saveBtn.Background = new SolidColorBrush(Colors.Transparent);

                }
                else
                {
                    SaveFileDialog dlg = new SaveFileDialog();

                    dlg.Filter = "Script files (*.tl)|*.tl";
                    dlg.FileName = "Sample";

                    // The sample-scripts folder is created if missing, so the dialog can start in
                    // it.
                    var phathToScripts = "C:\\Users\\Public\\Documents\\Thorlabs\\Script Writer\\Script Samples";
                    if (!Directory.Exists(phathToScripts))
                    {
                        Directory.CreateDirectory(phathToScripts);
                    }
                    dlg.InitialDirectory = phathToScripts;

                    Nullable<bool> result = dlg.ShowDialog();

                    // Cancelling the dialog writes nothing and leaves actualFile and FilePath
                    // unchanged.
                    if (result == true)
                    {
                        var str = dlg.FileName;

                        var range = new TextRange(editor.Document.ContentStart, editor.Document.ContentEnd);
                        var text = range.Text;

                        using (var sw = new StreamWriter(str))
                        {
                            sw.Write(text);
                        }

                        actualFile = str;
                        // Storing the path in the view model lets ApplicationClosing persist it,
                        // so this script reopens at the next start.
                        viewModel.FilePath = actualFile;
                        saveBtn.Background = new SolidColorBrush(Colors.Transparent);
                    }
                }

            }
            catch (Exception ex)
            {
                viewModel.Message = "Script not saved: " + ex.Message;
            }
        }

        private void OpenScript(object sender, RoutedEventArgs e)
        {
            try
            {
                // Create OpenFileDialog 
                OpenFileDialog dlg = new OpenFileDialog();

                // Set filter for file extension and default file extension 
                dlg.DefaultExt = ".tl";
                dlg.Filter = "Text Files (*.tl)|*.tl";

                dlg.InitialDirectory = "C:\\Users\\Public\\Documents\\Thorlabs\\Script Writer\\Script Samples";

                // Display OpenFileDialog by calling ShowDialog method 
                Nullable<bool> result = dlg.ShowDialog();

                if (result == true)
                {
                    // Open document 
                    var file = dlg.FileName;

                    string line;
                    using (StreamReader sr = new StreamReader(file))
                    {
                        // The editor is cleared only once the file is open, so a file that cannot
                        // be opened leaves the current script and actualFile as they were.
                        ClearEditor();
                        while ((line = sr.ReadLine()) != null)
                        {
                            this.editor.AppendText(line + "\r");
                        }
                    }

                    actualFile = file;
                    // Recording the path means the file reopens at the next start, and later saves
                    // overwrite it without a dialog.
                    viewModel.FilePath = actualFile;
                    ReloadLineNumbers();
                    saveBtn.Background = new SolidColorBrush(Colors.Transparent);
                }
            }
            catch (Exception ex)
            {
                viewModel.Message = "Could not open script: " + ex.Message;
            }
        }

        private void OnWriteScript(object sender, RoutedEventArgs e)
        {
            // The whole editor content, line separators included, goes to the view model as one
            // string.
            var range = new TextRange(editor.Document.ContentStart, editor.Document.ContentEnd);
            viewModel.WriteScript(range.Text);
        }

        private void OnReadScript(object sender, RoutedEventArgs e)
        {
            viewModel?.ReadScript();
        }

        private void OnStoreScript(object sender, RoutedEventArgs e)
        {
            viewModel?.StoreScript();
        }

        private void OnDeleteScript(object sender, RoutedEventArgs e)
        {
            viewModel?.DeleteScript();
        }

        private void OnRunScript(object sender, RoutedEventArgs e)
        {
            // The display is cleared first, so it shows only this run's output.
            ClearDisplay();
            viewModel?.RunScript();
        }

        private void OnStopScript(object sender, RoutedEventArgs e)
        {
            // Does nothing unless a script is running; otherwise Searching and the message are set
            // before StopScript is called.
            if (viewModel.IsScriptRunning())
            {
                viewModel.Searching = true;
                viewModel.Message = "Stop script...";
                viewModel?.StopScript();
            }
        }

        private void DisplayBox_CopyingRowClipboardContent(object sender, DataGridRowClipboardEventArgs e)
        {
            try
            {
                // Keeps only the first cell of each copied row; for a row with three cells, only
                // the first reaches the clipboard.
                if (e.ClipboardRowContent.Count >= 1)
                {
                    var col = e.ClipboardRowContent[0];
                    e.ClipboardRowContent.Clear();
                    e.ClipboardRowContent.Add(col);
                }
            }
            catch
            {

            }
        }

        private void OnClear(object sender, RoutedEventArgs e)
        {
            ClearDisplay();
        }

        private void ClearEditor()
        {
            // An empty paragraph is added back, so the document has a block for AppendText to
            // write into.
            editor.Document.Blocks.Clear();
            editor.Document.Blocks.Add(new Paragraph());
        }

        private void ClearDisplay()
        {
            displayBox.Document.Blocks.Clear();
            displayBox.Document.Blocks.Add(new Paragraph());
        }

        /// <summary>
        /// On each key-up, turns every double quote anywhere in the document into a single quote. A
        /// rewrite takes two passes. The first pass saves the caret offset, clears
        /// updateRichTextBoxChange, replaces the text and calls itself once. The second pass only
        /// moves the caret back and sets the flag again.
        /// </summary>
        private void RichTextBoxKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var rtbox = sender as System.Windows.Controls.RichTextBox;
            if (rtbox != null)
            {
                if (!updateRichTextBoxChange)
                {
                    // Re-entered right after a quote replacement: restores the caret saved before
                    // the text was rewritten, then re-arms replacement for the next key.
                    rtbox.CaretPosition = rtbox.CaretPosition.DocumentStart.GetPositionAtOffset(caretOffset);
                    updateRichTextBoxChange = true;

                }
                else
                {
                    var strObj = new TextRange(rtbox.Document.ContentStart, rtbox.Document.ContentEnd).Text;
                    if (strObj.Contains("\""))
                    {
                        //Since we are going to replace the quotes, we need to make note of 
                        //the insertion point for the "caret" IE where the insert (or typing)
                        //point is when we make the change
                        caretOffset = rtbox.CaretPosition.DocumentStart.GetOffsetToPosition(rtbox.CaretPosition) - 2;

                        //This flag will be used to unflag the loop that ends up re-triggering
                        //the keypress event.
                        updateRichTextBoxChange = false;

                        strObj = strObj.Replace("\"", "'");

                        //Here we check to see if the string actually needs to be changed. If we didn't
                        //do this check, then we'd actually keep triggering this event which we don't want.
                        if (strObj != new TextRange(rtbox.Document.ContentStart, rtbox.Document.ContentEnd).Text)
                        {
                            //Here we are changing the string.
                            new TextRange(rtbox.Document.ContentStart, rtbox.Document.ContentEnd).Text = strObj;
                            // Re-enters at once to restore the caret, so the next keystroke does not
                            // land where the rewrite left it.
                            RichTextBoxKeyUp(sender, e);
                        }
                    }
                }
            }
        }

        private void editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            ReloadLineNumbers();
        }

        /// <summary>
        /// Rebuilds the whole gutter on every call, one entry per line, each a dot followed by the
        /// number; three lines give .1, .2 and .3.
        /// </summary>
        private void ReloadLineNumbers()
        {
            var range = new TextRange(editor.Document.ContentStart, editor.Document.ContentEnd);
            var lineCount = GetLines(range.Text);
            numbViewer.Document.Blocks.Clear();
            numbViewer.Document.Blocks.Add(new Paragraph());
            for (int i = 1; i <= lineCount; i++)
            {
                this.numbViewer.AppendText("." + i.ToString() + "\n");
            }
        }

        private int GetLines(string s)
        {
            // Counts the \r separators. "a\rb\r" splits into three pieces and gives 2, and text
            // with no \r, an empty string included, gives 0.
            var lines = s.Split(new string[] { "\r" }, StringSplitOptions.None);
            return lines.Length - 1;
        }

        /// <summary>
        /// Both scroll handlers move the line-number box to the editor's vertical offset, so the
        /// numbers stay next to their lines.
        /// </summary>
        private void editor_Scroll(object sender, ScrollEventArgs e)
        {
            numbViewer.ScrollToVerticalOffset(e.NewValue);
        }

        private void editor_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            numbViewer.ScrollToVerticalOffset(e.VerticalOffset);
        }

        /// <summary>
        /// Does the same as Connect, for a mouse button event on the device list.
        /// </summary>
        private void ConnectSelected(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var dev = devList.SelectedItem as Tuple<string, string>;
                if (dev != null)
                {
                    viewModel?.Connect(dev.Item2);
                }
            }
            catch (Exception ex)
            {
                logger.Log("Error on connect " + ex.ToString(), Category.Debug, Priority.None);
            }
        }

    }
}

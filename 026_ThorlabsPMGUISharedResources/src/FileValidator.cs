using System;
using System.IO;
using System.Windows;
using Thorlabs.PMGUI.BaseDevice;

namespace Thorlabs.PMGUI.SharedResources {
    public static class FileValidator {
        #region Public Methods

        /// <summary>
        /// Validate file path to check if the path is too long, the directory exists and the file can be written.
        /// </summary>
        public static bool IsFilePathValid(string dirPath, string fileName, IMessenger logger) {
            // Without a running WPF application there is no UI to report through, so the path is
            // accepted without checks.
            Application app = Application.Current;
            if (app == null || app.Dispatcher == null) {
                return true;
            }

            // For example, dirPath C:\data and fileName run1 give C:\data\run1.csv.
            string fullPath = dirPath + @"\" + fileName + ".csv";

            // Max Path Length is 260. This includes the directory structure, the file name, and the extension
            int dirLen = dirPath.Length;
            int extraCharForBackSlash = 1; // for the back slash, when constructing the full path
            int STRIP_NAME_EXTRA_CHAR = 11; // The strip image name is appended with extra 11 characters
            // With a 100-character dirPath and a 70-character fileName, fullPath is 175 long,
            // dirLen is 100 and the sum is 100 + 1 + 70 + 11 = 182, so the path is accepted.
            if (dirLen + extraCharForBackSlash + fileName.Length + STRIP_NAME_EXTRA_CHAR > 260) // 260 is the max path length.
            {
                logger.DisplayOnMessageBox(LocalizationProvider.GetLocalizedValue("PathTooLong"), true, Prism.Logging.Category.Warn);
                return false;
            }

            // Check if the directory exists, if not, report it to the user
            if (!Directory.Exists(dirPath)) {
                logger.DisplayOnMessageBox(string.Format(LocalizationProvider.GetLocalizedValue("DirDoesntExist"), dirPath), true, Prism.Logging.Category.Warn);
                return false;
            }

            // Check if the file exists, if it exists, ask the user if he would
            // like to overwrite the file.
            if (File.Exists(fullPath)) {
                // Answering No rejects the path; Yes goes on to the lock check below.
                if (MessageBox.Show(Application.Current.MainWindow,
                      string.Format(LocalizationProvider.GetLocalizedValue("FileAlreadyExists"), fullPath),
                      LocalizationProvider.GetLocalizedValue("Notification"), MessageBoxButton.YesNo,
                      MessageBoxImage.Warning) == MessageBoxResult.No) {
                    return false;
                }

                //Check if the file is actually writeable
                if (ControlUtilities.IsFileLocked(new FileInfo(fullPath))) {
                    logger.DisplayOnMessageBox(LocalizationProvider.GetLocalizedValue("CantWriteFile"), true, Prism.Logging.Category.Warn);
                    return false;
                }
            } else {
                // Check if we have write permissions by creating and deleting the file
                try {
                    // Close releases the handle before Delete, and the probe file is removed at
                    // once, so a passed check leaves no file behind.
                    File.Create(fullPath).Close();
                    File.Delete(fullPath);
                } catch (UnauthorizedAccessException) {
                    logger.DisplayOnMessageBox(string.Format(LocalizationProvider.GetLocalizedValue("UnauthorizedAccessException"), dirPath), true, Prism.Logging.Category.Warn);
                    return false;
                } catch (Exception) {
                    logger.DisplayOnMessageBox(string.Format(LocalizationProvider.GetLocalizedValue("FileException"), dirPath), true, Prism.Logging.Category.Warn);
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}

using Prism.Logging;

namespace Thorlabs.PMGUI.BaseDevice
{
    /// <summary>
    /// Loggerservice distribution
    /// </summary>
    public interface IMessenger
    {
        /// <summary>
        /// Save message with category ActivityLog to logfile.
        /// </summary>
        /// <param name="msg">Log message.</param>
        void SaveOnLogfile(string msg);

        /// <summary>
        /// Display message on the main window status bar.
        /// </summary>
        /// <param name="msg">Message to display.</param>
        /// <param name="category">Category.</param>
        void DisplayOnStatusBar(string msg, Category category, params string[] values);

        /// <summary>
        /// Display a message in a message box (Visual feedback)
        /// </summary>
        /// <param name="msg">message to display</param>
        /// <param name="traduced">whether the message should be englished (true) or traduced (false)</param>
        /// <param name="category">message displayed depend on the category</param>
        void DisplayOnMessageBox(string msg, bool traduced, Category category);
    }
}

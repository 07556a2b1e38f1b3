// Stands in for WPFLocalizeExtension (WPFLocalizeExtension.Engine.LocalizeDictionary), which no registry serves:
// only the members the project calls.
using System.ComponentModel;
using System.Globalization;
using System.Threading;

namespace WPFLocalizeExtension.Engine
{
    /// <summary>
    /// Holds the culture of the program's texts and tells its listeners when it changes.
    /// </summary>
    public class LocalizeDictionary : INotifyPropertyChanged
    {
        private static readonly LocalizeDictionary instance = new LocalizeDictionary();

        private CultureInfo culture = CultureInfo.CurrentUICulture;

        private LocalizeDictionary()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public static LocalizeDictionary Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// When true, setting Culture also sets the culture and UI culture of the current thread.
        /// </summary>
        public bool SetCurrentThreadCulture { get; set; }

        public CultureInfo Culture
        {
            get { return this.culture; }
            set
            {
                if (value == null || value.Equals(this.culture))
                    return;
                this.culture = value;
                if (this.SetCurrentThreadCulture)
                {
                    Thread.CurrentThread.CurrentCulture = value;
                    Thread.CurrentThread.CurrentUICulture = value;
                }
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Culture)));
            }
        }
    }
}

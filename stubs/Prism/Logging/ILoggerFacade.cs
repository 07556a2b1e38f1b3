// Stands in for Prism (Prism.Logging), which no registry serves: only the members the project calls.
using System;
using System.Globalization;
using System.IO;

namespace Prism.Logging
{
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn
    }

    public enum Priority
    {
        None = 0,
        High = 1,
        Medium,
        Low
    }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }

    /// <summary>
    /// The bootstrapper's default logger: writes each entry as a line to a text writer (the console by default).
    /// </summary>
    public class TextLogger : ILoggerFacade
    {
        private readonly TextWriter writer;

        public TextLogger() : this(Console.Out)
        {
        }

        public TextLogger(TextWriter writer)
        {
            this.writer = writer ?? throw new ArgumentNullException(nameof(writer));
        }

        public void Log(string message, Category category, Priority priority)
        {
            this.writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1}. Priority: {2}. Timestamp:{3:u}.", category.ToString().ToUpper(CultureInfo.InvariantCulture), message, priority, DateTime.Now));
        }
    }
}

// Stands in for Prism (Prism.Logging), which no registry serves: only the members the project calls.
using System;
using System.Globalization;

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
        High = 1
    }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }

    /// <summary>
    /// The bootstrapper's logger: writes each entry as a line to the console.
    /// </summary>
    public class TextLogger : ILoggerFacade
    {
        public void Log(string message, Category category, Priority priority)
        {
            Console.Out.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1}. Priority: {2}. Timestamp:{3:u}.", category.ToString().ToUpper(CultureInfo.InvariantCulture), message, priority, DateTime.Now));
        }
    }
}

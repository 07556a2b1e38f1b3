using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prism.Events;
using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.Contracts.Events;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.ViewModels;
using Xunit;

namespace PMGUI.Tests
{
    public class StartTestSettings : BaseSettings
    {
        public int Value { get; set; }
    }

    public class OtherStartTestSettings : BaseSettings
    {
    }

    // 011: the settings file the program saves on exit and hands back to the modules at start, and the start log.
    public class StartTests
    {
        private static StartTestSettings Setting(string identifier, int value)
        {
            // The type name plus the assembly name, joined by ",", is how the saved entry finds
            // its type again when loaded.
            return new StartTestSettings { UniqueIdentifier = identifier, Value = value, FullClassNameWithDll = typeof(StartTestSettings) + "," + typeof(StartTestSettings).Assembly.GetName().Name };
        }

        [Fact]
        public void SavedSettingsComeBackOnTheNextStartAndEmptyIdentifiersAppend()
        {
            string path = Path.GetTempFileName();
            try
            {
                // An empty array, so loading succeeds with nothing to hand out.
                File.WriteAllText(path, "<ArrayOfAnyType/>");
                var events = new EventAggregator();
                var manager = new SettingsManager(events, new Messenger());
                manager.LoadSettings(path);
                // "None" entries are stored like any other. The two empty identifiers do not
                // replace each other: both are appended, and the order 7, 8, 9 is kept.
                events.GetEvent<SaveSettings>().Publish(Setting("None", 7));
                events.GetEvent<SaveSettings>().Publish(Setting("", 8));
                events.GetEvent<SaveSettings>().Publish(Setting("", 9));
                manager.SaveSettings();

                var nextStart = new EventAggregator();
                object loaded = null;
                // Loading publishes every saved entry at once as a single List<object>.
                nextStart.GetEvent<UpdateSettings>().Subscribe(payload => loaded = payload);
                new SettingsManager(nextStart, new Messenger()).LoadSettings(path);

                var settings = Assert.IsType<List<object>>(loaded).Cast<StartTestSettings>().ToList();
                Assert.Equal(new[] { 7, 8, 9 }, settings.Select(s => s.Value));
                Assert.Equal(new[] { "None", "", "" }, settings.Select(s => s.UniqueIdentifier));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AnUnreadableSettingsFileIsReleasedSoTheNextSaveReplacesIt()
        {
            string path = Path.GetTempFileName();
            try
            {
                // The root element is left unclosed, so the file cannot be read. Loading must not
                // throw or keep the file open, and the next save replaces it, leaving only the
                // entry 4.
                File.WriteAllText(path, "<ArrayOfAnyType>");
                var events = new EventAggregator();
                var manager = new SettingsManager(events, new Messenger());
                manager.LoadSettings(path);
                events.GetEvent<SaveSettings>().Publish(Setting("Dev1", 4));
                manager.SaveSettings();

                var nextStart = new EventAggregator();
                object loaded = null;
                nextStart.GetEvent<UpdateSettings>().Subscribe(payload => loaded = payload);
                new SettingsManager(nextStart, new Messenger()).LoadSettings(path);
                Assert.Equal(new[] { 4 }, Assert.IsType<List<object>>(loaded).Cast<StartTestSettings>().Select(s => s.Value));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ARequestGetsTheEntryOfItsIdentifierOrTheNoneEntryOfItsType()
        {
            var events = new EventAggregator();
            new SettingsManager(events, new Messenger());
            var answers = new List<object>();
            events.GetEvent<UpdateSettings>().Subscribe(payload => answers.Add(payload));
            events.GetEvent<SaveSettings>().Publish(Setting("Dev1", 2));
            // A second save under the same identifier and type replaces the first, so Dev1 holds
            // 3.
            events.GetEvent<SaveSettings>().Publish(Setting("Dev1", 3));
            events.GetEvent<SaveSettings>().Publish(Setting("None", 1));

            events.GetEvent<UpdateSettingRequest>().Publish(new StartTestSettings { UniqueIdentifier = "Dev1" });
            // An unknown identifier gets the "None" entry of its own type (1). A type with no
            // saved entries gets no answer at all, which leaves two answers.
            events.GetEvent<UpdateSettingRequest>().Publish(new StartTestSettings { UniqueIdentifier = "X" });
            events.GetEvent<UpdateSettingRequest>().Publish(new OtherStartTestSettings { UniqueIdentifier = "Dev1" });
            Assert.Equal(new[] { 3, 1 }, answers.Cast<StartTestSettings>().Select(s => s.Value));
        }

        [Fact]
        public void LogLinesBeforeTheCallbackAreReplayedInOrderThenGoLive()
        {
            var messenger = new Messenger();
            var lines = new List<string>();
            messenger.SaveOnLogfile("a");
            messenger.SaveOnLogfile("b");
            // With no callback set, a replay keeps the buffered lines instead of dropping them.
            messenger.ReplaySavedLogs();
            messenger.CallbackFile = lines.Add;
            messenger.ReplaySavedLogs();
            // Once the callback is set and the buffer replayed, later lines go straight to it.
            messenger.SaveOnLogfile("c");
            Assert.Equal(new[] { "a", "b", "c" }, lines);
        }
    }
}

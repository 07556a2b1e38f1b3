using Prism.Mvvm;

namespace Thorlabs.PMGUI.BaseDevice
{
    /// <summary>
    /// Base for settings objects; derives from BindableBase so subclasses can raise property change
    /// notifications.
    /// </summary>
    public class BaseSettings : BindableBase
    {
        public string UniqueIdentifier { get; set; }

        // used for better logging message
        public string FullClassNameWithDll { get; set; } = "";
    }
}

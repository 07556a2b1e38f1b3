using System.Windows;

namespace Thorlabs.PMScriptWriter
{
    public partial class App : Application
    {
    }
}

/*
 * Names two monitoring formats, SingleFile and MultipleFiles, with fixed numeric values 0 and 1.
 */
namespace Thorlabs.PMGUI.Monitoring.ViewModels;

public enum MonitoringFormat
{
    SingleFile = 0,
    MultipleFiles = 1,
}

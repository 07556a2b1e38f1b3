using System.Collections.ObjectModel;

namespace Thorlabs.PMGUI.SharedResources
{
    /// <summary>
    /// Data context of the SetupCSV dialog: the column and decimal separators offered and chosen
    /// for CSV export.
    /// </summary>
    public interface ISetupCSV
    {
        ObservableCollection<StringKeyValue> PossibleDelimiters { get; }

        ObservableCollection<StringKeyValue> DecimalSeparators { get; }

        StringKeyValue ColumnSeparator { get; set; }

        StringKeyValue DecimalSeparator { get; set; }

        bool HideCSVsettings { get; set; }

        void SendNewCSVFormat();
    }
}

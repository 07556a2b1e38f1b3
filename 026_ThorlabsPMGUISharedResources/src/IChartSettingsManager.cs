namespace Thorlabs.PMGUI.SharedResources
{
    /// <summary>
    /// View model behind a ChartSettingsView: holds the chart settings and reacts to the
    /// parameter selections and the visibility switch of the second chart.
    /// </summary>
    public interface IChartSettingsManager
    {
        ChartSettings ActualSettings { get; set; }

        void UpdateParameterSelectionChartOne();

        void UpdateParameterSelectionChartTwo();

        void SetVisibilityOfSecondChart(bool isVisible);
    }
}

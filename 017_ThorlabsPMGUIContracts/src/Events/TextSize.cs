namespace Thorlabs.PMGUI.Contracts.Events
{
    /// <summary>
    /// Size of a displayed text.
    /// </summary>
    public enum TextSize
    {
        /// <summary>
        /// Values rise with the text size, so ordering comparisons between sizes hold.
        /// </summary>
        Small = 0,
        Normal = 1,
        Big = 2,
        Biggest = 3,
    }
}

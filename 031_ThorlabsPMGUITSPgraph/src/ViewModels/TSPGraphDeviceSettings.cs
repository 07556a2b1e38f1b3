/*
 * Stores one device's chart window, keyed by SourceID: the sample and second limits and which mode
 * is active.
 */
using System;

namespace Thorlabs.PMGUI.TSPgraph.ViewModels
{
    [Serializable]
    public class TSPGraphDeviceSettings
    {
        public string SourceID = string.Empty;
        public int MaxSamples = 0;
        public int MaxSeconds = 0;
        public bool ActivateSamples = false;
        public bool ActivateTime = false;
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Thorlabs.PMGUI.SharedResources
{
    /// <summary>
    /// The measurement cards of the power-meter, photon-counter and wavelength-meter measurement
    /// views: the offered measurements that are ticked, and their cards, saved as KeyNames per device.
    /// </summary>
    public static class MeasurementCards
    {
        /// <summary>
        /// Ticks the saved measurements that are offered and shows their cards in the saved order.
        /// </summary>
        public static void Restore(IEnumerable<Info> measurementsToSelect, ObservableCollection<Info> measurementsToShow, IEnumerable<string> savedKeyNames)
        {
            measurementsToShow.Clear();
            foreach (Info measurement in measurementsToSelect)
            {
                measurement.IsSelected = false;
            }

            foreach (string keyName in savedKeyNames ?? Enumerable.Empty<string>())
            {
                Info measurement = measurementsToSelect.FirstOrDefault(m => m.KeyName.Equals(keyName));
                if (measurement != null)
                {
                    measurement.IsSelected = true;
                    measurementsToShow.Add(measurement);
                }
            }
        }

        /// <summary>
        /// The check box has already set IsSelected: the card is added or removed.
        /// </summary>
        public static void Toggle(Info measurement, ObservableCollection<Info> measurementsToShow)
        {
            if (measurement.IsSelected && !measurementsToShow.Contains(measurement))
                measurementsToShow.Add(measurement);
            else if (!measurement.IsSelected)
                measurementsToShow.Remove(measurement);
        }
    }
}

/*
 * Bindable histogram model. Buckets holds the data points, Limits holds pairs of doubles, and
 * MaximumChart and MinimumChart give the chart range, starting at 100 and 0.
 */
using System;

using Prism.Mvvm;
using WPFLocalizeExtension.Engine;

namespace Thorlabs.PMGUI.SharedResources {
    public class Histogram : BindableBase {
        #region Public Constructors

        public Histogram() {
            Buckets = new ObservableCollectionFast<NumericDataPoint>();
            Limits = new ObservableCollectionFast<Tuple<double, double>>();
            MaximumChart = 100.0;
            MinimumChart = 0.0;
        }

        #endregion

        #region Public Properties

        public ObservableCollectionFast<NumericDataPoint> Buckets { get; set; }
        public ObservableCollectionFast<Tuple<double, double>> Limits { get; set; }
        private double maximumChart;
        public double MaximumChart {
            get { return maximumChart; }
            set {
                if (maximumChart != value) {
                    maximumChart = value;
                    // The clamp runs after the change check. Setting -5 therefore stores 10 and
                    // still raises a notification.
                    if (maximumChart < 0)
                        maximumChart = 10;
                    RaisePropertyChanged(nameof(MaximumChart));
                }
            }
        }
        private double minimumChart;
        public double MinimumChart {
            get { return minimumChart; }
            set {
                if (minimumChart != value) {
                    minimumChart = value;
                    // Negative minimums clamp to 0. Setting -3 while the minimum is 0 counts as a
                    // change, so 0 is stored again and a notification is raised anyway.
                    if (minimumChart < 0)
                        minimumChart = 0;
                    RaisePropertyChanged(nameof(MinimumChart));
                }
            }
        }

        #endregion
    }
}

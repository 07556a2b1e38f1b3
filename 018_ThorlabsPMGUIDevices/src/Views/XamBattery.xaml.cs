/*
 * Battery icon control that shows a charge level taken from the PercentCharged dependency
 * property. Instead of reacting to property changes, a DispatcherTimer polls the value every 500
 * ms on the UI thread. On each tick it toggles the visibility of named XAML elements: the normal
 * outline with one of four fill images, or a danger outline below 20 percent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Thorlabs.PMGUI.Devices.Views
{
    public partial class XamBattery : UserControl
    {
        /// <summary>
        /// Defaults to 100.0, so a freshly created control shows the full-charge image from the
        /// first tick until a binding supplies a value.
        /// </summary>
        public static readonly DependencyProperty PercentChargedProperty = DependencyProperty.Register(
            "PercentCharged", typeof(double), typeof(XamBattery), new PropertyMetadata(100.0d));

        /// <summary>
        /// Created per instance and started in the constructor, so each control polls
        /// independently.
        /// </summary>
        DispatcherTimer dispatcherTimer = new DispatcherTimer();

        public XamBattery()
        {
            InitializeComponent();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            dispatcherTimer.Start();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Thresholds are checked from highest down with >=, so each value lands in one band.
            // For example, 65 fails the 80 test and passes 60, showing only Load3, while exactly
            // 80 shows Load4.
            if (PercentCharged >= 80.0)
            {
                NormalBattery.Visibility = Visibility.Visible;
                DangerBattery.Visibility = Visibility.Hidden;
                Load1.Visibility = Visibility.Hidden;
                Load2.Visibility = Visibility.Hidden;
                Load3.Visibility = Visibility.Hidden;
                Load4.Visibility = Visibility.Visible;
            }
            else if (PercentCharged >= 60.0)
            {
                NormalBattery.Visibility = Visibility.Visible;
                DangerBattery.Visibility = Visibility.Hidden;
                Load1.Visibility = Visibility.Hidden;
                Load2.Visibility = Visibility.Hidden;
                Load3.Visibility = Visibility.Visible;
                Load4.Visibility = Visibility.Hidden;
            }
            else if (PercentCharged >= 40.0)
            {
                NormalBattery.Visibility = Visibility.Visible;
                DangerBattery.Visibility = Visibility.Hidden;
                Load1.Visibility = Visibility.Hidden;
                Load2.Visibility = Visibility.Visible;
                Load3.Visibility = Visibility.Hidden;
                Load4.Visibility = Visibility.Hidden;
            }
            else if (PercentCharged >= 20.0)
            {
                NormalBattery.Visibility = Visibility.Visible;
                DangerBattery.Visibility = Visibility.Hidden;
                Load1.Visibility = Visibility.Visible;
                Load2.Visibility = Visibility.Hidden;
                Load3.Visibility = Visibility.Hidden;
                Load4.Visibility = Visibility.Hidden;
            }
            else
            {
                NormalBattery.Visibility = Visibility.Hidden;
                DangerBattery.Visibility = Visibility.Visible;
            }
        }

        public double PercentCharged
        {
            get { return (double) GetValue(PercentChargedProperty); }
            set { SetValue(PercentChargedProperty, value); }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Thorlabs.PMGUI.BaseDevice;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Statistics.Views
{
    /// <summary>
    /// Point cloud of the beam positions of a four-quadrant sensor, drawn on a CustomImage from the
    /// Reset2DPointCloud and Update2DPointCloud events of the manager in its DataContext.
    /// </summary>
    public class Histogram2D : UserControl
    {
        /// <summary>
        /// Pixel width and height of the CustomImage.
        /// </summary>
        private const int ImageSize = 1024;

        private readonly CustomImage image = new CustomImage();

        /// <summary>
        /// Pixel positions of the points shown, oldest first.
        /// </summary>
        private readonly List<Tuple<int, int>> points = new List<Tuple<int, int>>();

        private StatisticsScopeManager manager;

        /// <summary>
        /// Half-range of both axes in position units: the image spans -maxPos to maxPos.
        /// </summary>
        private double maxPos = 1.0;

        public Histogram2D()
        {
            Content = image;
            Visibility = Visibility.Collapsed;
            DataContextChanged += Histogram2DDataContextChanged;
        }

        private void Histogram2DDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (manager != null)
            {
                manager.Reset2DPointCloud -= ManagerReset2DPointCloud;
                manager.Update2DPointCloud -= ManagerUpdate2DPointCloud;
                manager.DeviceChanged -= ManagerDeviceChanged;
            }

            manager = e.NewValue as StatisticsScopeManager;
            if (manager != null)
            {
                manager.Reset2DPointCloud += ManagerReset2DPointCloud;
                manager.Update2DPointCloud += ManagerUpdate2DPointCloud;
                manager.DeviceChanged += ManagerDeviceChanged;
            }
        }

        /// <summary>
        /// Only a four-quadrant sensor has positions to show.
        /// </summary>
        private void ManagerDeviceChanged(object sender, EventArgs e)
        {
            Common.FireActionOnUI(() =>
            {
                Visibility = ((manager.Source as Powermeter.PMDevice)?.Sensor is Powermeter.FourQuadrant) ? Visibility.Visible : Visibility.Collapsed;
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Item1 is the new half-range of the axes; the image is cleared for a full replay.
        /// </summary>
        private void ManagerReset2DPointCloud(object sender, Tuple<double, double> e)
        {
            maxPos = e.Item1;
            points.Clear();
            image.Clear("#000000", false);
        }

        /// <summary>
        /// (x, y, false) adds a position and joins it to the one before; (n, 0, true) drops the n
        /// oldest positions and redraws the rest, the newest segments brightest.
        /// </summary>
        private void ManagerUpdate2DPointCloud(object sender, Tuple<double, double, bool> e)
        {
            if (e.Item3)
            {
                points.RemoveRange(0, Math.Min((int)e.Item1, points.Count));
                image.Clear("#000000", false);
                for (int i = 1; i < points.Count; i++)
                {
                    int age = points.Count - i;
                    if (age == 1)
                        image.DrawLine(points[i - 1].Item1, points[i - 1].Item2, points[i].Item1, points[i].Item2);
                    else if (age == 2)
                        image.DrawBeforeLastLine(points[i - 1].Item1, points[i - 1].Item2, points[i].Item1, points[i].Item2);
                    else if (age == 3)
                        image.DrawBeforeBforeLastLine(points[i - 1].Item1, points[i - 1].Item2, points[i].Item1, points[i].Item2);
                    else
                        image.DrawLastLine(points[i - 1].Item1, points[i - 1].Item2, points[i].Item1, points[i].Item2);
                }
            }
            else
            {
                // x grows to the right and y upwards: (-maxPos, maxPos) is the top left pixel.
                points.Add(new Tuple<int, int>(
                    (int)((e.Item1 + maxPos) / (2 * maxPos) * ImageSize),
                    (int)((maxPos - e.Item2) / (2 * maxPos) * ImageSize)));
                if (points.Count > 1)
                    image.DrawLine(points[points.Count - 2].Item1, points[points.Count - 2].Item2, points[points.Count - 1].Item1, points[points.Count - 1].Item2);
            }

            if (points.Count > 0)
                image.DrawActualPoint(points[points.Count - 1].Item1, points[points.Count - 1].Item2);
        }
    }
}

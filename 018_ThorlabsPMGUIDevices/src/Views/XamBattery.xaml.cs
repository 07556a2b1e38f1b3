using System;
using System.Windows;
using System.Windows.Controls;
using System.CodeDom.Compiler;
using System.Windows.Threading;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Markup;

namespace Thorlabs.PMGUI.Devices.Views
{
    public class XamBattery : UserControl, IComponentConnector
    {
        public static readonly DependencyProperty PercentChargedProperty = DependencyProperty.Register(
            "PercentCharged", typeof(double), typeof(XamBattery), new PropertyMetadata(100.0d));

        DispatcherTimer dispatcherTimer = new DispatcherTimer();

        internal Grid NormalBattery;
        internal Image Load1;
        internal Image Load2;
        internal Image Load3;
        internal Image Load4;
        internal Image DangerBattery;

        private bool _contentLoaded;

        public XamBattery()
        {
            InitializeComponent();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            dispatcherTimer.Start();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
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

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            Uri resourceLocator = new Uri("/Thorlabs.PMGUI.Devices;component/views/xambattery.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    NormalBattery = (Grid) target;
                    break;
                case 2:
                    Load1 = (Image) target;
                    break;
                case 3:
                    Load2 = (Image) target;
                    break;
                case 4:
                    Load3 = (Image) target;
                    break;
                case 5:
                    Load4 = (Image) target;
                    break;
                case 6:
                    DangerBattery = (Image) target;
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }
}

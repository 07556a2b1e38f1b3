/*
 * Status bar control that shows the current time, refreshed every 100 ms, and a user message that
 * fades out. When the message binding updates, Canvas_TargetUpdated shows the message at opacity
 * 0.7 and starts a 7-second animation that changes nothing and serves as a timer. Its completion
 * starts a 15-second fade to 0, and the fade's completion fixes the opacity at 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Thorlabs.PMGUI.SharedResources;

namespace Thorlabs.PMGUI.Views
{
    /// <summary>
    /// Interaction logic for CustomStatusBar.xaml
    /// </summary>    
    public partial class CustomStatusBar : UserControl
    {
        public static readonly DependencyProperty UserMessagerProperty =
            DependencyProperty.Register("UserMessage", typeof(string), typeof(CustomStatusBar), new FrameworkPropertyMetadata(""));

        /// <summary>
        /// Reads the text shown in Message, not the value stored under UserMessagerProperty.
        /// </summary>
        public string UserMessage
        {
            get
            {
                return Message.Text;
            }
        }

        DispatcherTimer todayTime;
        DoubleAnimation stayAnimation = new DoubleAnimation();
        DoubleAnimation disappearUserMessage = new DoubleAnimation();

        public CustomStatusBar()
        {
            InitializeComponent();

            todayTime = new DispatcherTimer();
            todayTime.Interval = System.TimeSpan.FromMilliseconds(100);
            todayTime.Tick += todayTime_Tick;
            todayTime.Start();
        }

        private void todayTime_Tick(object sender, System.EventArgs e)
        {
            StatusTime.Text = DateTimeParser.ToString(System.DateTime.Now);
        }

        private void Canvas_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            // Handlers are detached first because each non-empty message attaches them again.
            // Without this, one completion would run a handler several times.
            this.stayAnimation.Completed -= this.stayAnimation_Completed;
            this.disappearUserMessage.Completed -= this.disappearUserMessage_Completed;

                // Passing null removes any running animation, so a new message restarts the
                // sequence instead of continuing an earlier fade.
                this.MessageContainer.BeginAnimation(Canvas.LeftProperty, null);
                this.MessageContainer.BeginAnimation(Canvas.OpacityProperty, null);

            if (!string.IsNullOrEmpty(this.Message.Text) )
            {
                this.MessageContainer.Opacity = 0.7;

                // Animating Canvas.Left from 0 to 0 moves nothing; it only delays the fade by
                // seven seconds.
                this.stayAnimation.From = 0;
                this.stayAnimation.To = 0;
                this.stayAnimation.Duration = TimeSpan.FromSeconds(7);
                this.stayAnimation.Completed += this.stayAnimation_Completed;
                this.stayAnimation.RepeatBehavior = new RepeatBehavior(1);
                this.stayAnimation.FillBehavior = FillBehavior.Stop;

                this.MessageContainer.BeginAnimation(Canvas.LeftProperty, this.stayAnimation, HandoffBehavior.SnapshotAndReplace);
            }
            else
            {
                this.MessageContainer.Opacity = 0;
            }            
        }

        private void stayAnimation_Completed(object sender, System.EventArgs e)
        {
            this.disappearUserMessage.Completed += this.disappearUserMessage_Completed;

            this.disappearUserMessage.From = 0.7;
            this.disappearUserMessage.To = 0;
            this.disappearUserMessage.Duration = TimeSpan.FromSeconds(15);
            // With FillBehavior.Stop the opacity returns to its base value of 0.7 once the fade
            // ends, which is why the completion handler sets it to 0.
            this.disappearUserMessage.FillBehavior = FillBehavior.Stop;
            
            this.MessageContainer.BeginAnimation(OpacityProperty, this.disappearUserMessage, HandoffBehavior.SnapshotAndReplace);
        }

        private void disappearUserMessage_Completed(object sender, System.EventArgs e)
        {
            this.MessageContainer.Opacity = 0;
        }
    }
}

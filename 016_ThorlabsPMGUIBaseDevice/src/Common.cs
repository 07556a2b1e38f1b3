/*
 * Runs actions on the WPF UI thread through the dispatcher of Application.Current, either waiting
 * for them or only queueing them. When GUIDisabled is set, both methods run the action at once on
 * the calling thread instead, and a null action is skipped there.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Prism.Mvvm;

namespace Thorlabs.PMGUI.BaseDevice
{
    public static class Common
    {
        public static bool GUIDisabled { get; set; }

        public static void FireActionOnUI(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (GUIDisabled)
            {
                action?.Invoke();
                return;
            }

            Application current = Application.Current;
            // Without a running Application or dispatcher the action is dropped without any error.
            if (current != null && current.Dispatcher != null)
            {
                current.Dispatcher.Invoke(action, priority);
            }
        }

        public static void FireAsyncActionOnUI(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (GUIDisabled)
            {
                action?.Invoke();
                return;
            }
            Application current = Application.Current;
            if (current != null && current.Dispatcher != null)
            {
                // BeginInvoke only queues the action and returns without waiting for it to run.
                current.Dispatcher.BeginInvoke(action, priority, null);
            }
        }
    }
}

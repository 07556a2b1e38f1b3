/*
 * Starts the application by parsing command-line switches and showing a borderless, transparent
 * splash window on its own STA thread with its own dispatcher loop. It then runs the bootstrapper,
 * passes the debug and VISA switches to the ShellManager held in MainWindow's DataContext, and
 * closes the splash by marshalling onto the splash thread. If the bootstrapper block fails, the
 * splash closes, the exception text is shown and the application shuts down. An exception raised
 * outside that block only closes the splash.
 */
using Unity;
using Microsoft.Win32;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Thorlabs.PMGUI.SharedResources;
using Thorlabs.PMGUI.Views;
using Thorlabs.PMGUI.ViewModels;
using System.Windows.Media;

namespace Thorlabs.PMGUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Assigned from the splash thread, so the null-conditional close calls below do
            // nothing while it is still null.
            Window splashScreen = null;
            try
            {
                bool bDebug = false;
                bool bViSupport = true;
                //Set Language to English. Affects the display of decimal and thousands separator in the GUI: en-US = Dot for Decimal Point and Comma for Thousands Separator
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                // Matching is case-insensitive and order-free, so "-DBG" turns debug on and
                // "-no-nivisa" turns VISA support off. Other arguments are ignored.
                for (int i = 0; i < e.Args.Length; i++)
                {
                    if (e.Args[i].ToLower().Equals("-dbg") || e.Args[i].ToLower().Equals("-debug"))
                        bDebug = true;
                    if (e.Args[i].ToLower().Equals("-no-nivisa"))
                        bViSupport = false;
                }
                base.OnStartup(e);

                // A WPF window belongs to the thread that creates it, so the splash lives on a
                // separate thread and can render while the main thread is busy in
                // bootstrapper.Run.
                Thread appSplashScr = new Thread(new ThreadStart(() =>
                {
                    splashScreen = new Window
                    {
                        ShowInTaskbar = false,
                        //remove Titlebar
                        Width = 650,
                        Height = 500,
                        Content = new Views.SplashScreen(),
                        ResizeMode = ResizeMode.NoResize,
                        BorderThickness = new Thickness(0d),
                        WindowStyle = WindowStyle.None,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,

                        //Transparency is needed for inner cutouts
                        AllowsTransparency = true,
                        ShowActivated = true,
                        //Full Transparent Window
                        Background = new SolidColorBrush(Colors.Transparent)
                    };
                    splashScreen.Show();

                    // Pumps messages for the splash until its dispatcher is shut down.
                    Dispatcher.Run();
                }));
                // WPF windows require a single-threaded apartment.
                appSplashScr.SetApartmentState(ApartmentState.STA);
                // A background thread cannot keep the process alive on its own.
                appSplashScr.IsBackground = true;
                appSplashScr.Start();

                Bootstrapper bootstrapper = new Bootstrapper();
                try
                {
                    bootstrapper.Run();
                    ((ShellManager)MainWindow.DataContext).OpenDebugWindow(bDebug);
                    ((ShellManager)MainWindow.DataContext).SetNIViSupport(bViSupport);
                    MainWindow.Activate();
                    // Runs on the splash thread, so CurrentDispatcher is the splash dispatcher.
                    // Shutting it down ends the Dispatcher.Run loop there.
                    splashScreen?.Dispatcher.Invoke(new Action(() =>
                    {
                        Dispatcher.CurrentDispatcher.InvokeShutdown();
                        splashScreen.Close();
                    }));

                    // Called only after the splash is closed.
                    bootstrapper.Container.Resolve<DeviceManager>().GetCommandLineInfo();
                }
                catch (Exception ex)
                {
                    splashScreen?.Dispatcher.Invoke(new Action(() =>
                    {
                        Dispatcher.CurrentDispatcher.InvokeShutdown();
                        splashScreen.Close();
                    }));
                    MessageBox.Show(ex.ToString(), "Startup error", MessageBoxButton.OK, MessageBoxImage.Error);
                    // Return skips the rest of startup after shutdown is requested.
                    Shutdown();
                    return;
                }
            }
            catch
            {
                splashScreen?.Dispatcher.Invoke(new Action(() =>
                {
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeShutdown();
                    splashScreen.Close();
                }));
            }
        }
    }
}

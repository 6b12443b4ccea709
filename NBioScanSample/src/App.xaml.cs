/*
 * Starts the WPF application on an STA thread, setting NBioScanMain.xaml as the first window to
 * open before Run starts the message loop.
 */
using System;
using System.Windows;

namespace NBioScanSample
{
    public class App : System.Windows.Application
    {
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {

            this.StartupUri = new System.Uri("NBioScanMain.xaml", System.UriKind.Relative);

        }

        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public static void Main()
        {
            NBioScanSample.App app = new NBioScanSample.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

/*
 * Polls the scanner on a worker thread for a finger on the sensor and shows the result as the fill
 * of the AutoStatus shape, from Start until Finish or an SDK error. Three flags coordinate the
 * threads: m_bStopCheckFinger asks the loop to exit, m_bRunCheckFinger marks polling as active,
 * and m_bEndForm asks for the window to close once polling has ended. When the loop exits, the
 * thread arms END_TIMER. Its callback runs on a pool thread and hands the button reset and any
 * pending close back to the UI dispatcher.
 */
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Forms;
using NITGEN.SDK.NBioScan;

namespace NBioScanSample
{
    /// <summary>
    /// NBioScanCheckFinger.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class NBioScanCheckFinger : Window
    {
        private NBioScan m_NBioScan;
        private Thread m_CheckFingerThread;
        private System.Threading.TimerCallback m_MyTimerCallback;
        private System.Threading.Timer END_TIMER;
        
        private bool m_bStopCheckFinger;
        private bool m_bRunCheckFinger;
        private bool m_bEndForm;

        public NBioScanCheckFinger(NBioScan objNBioScan)
        {
            InitializeComponent();
            m_NBioScan = objNBioScan;
            m_bStopCheckFinger = false;
            m_bRunCheckFinger = false;

            m_MyTimerCallback = new System.Threading.TimerCallback(END_CHECK_FINGER);
            // Created disarmed: an infinite due time and period mean the callback runs only after
            // Change arms it.
            END_TIMER = new System.Threading.Timer(m_MyTimerCallback, this, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

            btnStart.IsEnabled = true;
            btnFinish.IsEnabled = false;
        }

        public void CheckFingerThreadFun()
        {
            bool bFingerExist;
            while (!m_bStopCheckFinger)
            {
                m_NBioScan.CheckFinger(out bFingerExist);
                if (m_NBioScan.m_dwResult == 0)
                {
                    // The worker thread cannot touch the shape directly, so the colour change is
                    // queued on the shape's dispatcher.
                    AutoStatus.Dispatcher.BeginInvoke(new MethodInvoker(delegate
                    {
                        if (bFingerExist)
                        {
                            AutoStatus.Fill = Brushes.IndianRed;
                        }
                        else
                        {
                            AutoStatus.Fill = Brushes.LightGray;
                        }
                    }));
                }
                else
                {
                    AutoStatus.Dispatcher.BeginInvoke(new MethodInvoker(delegate
                    {
                        if (m_NBioScan.m_dwResult == NBioScan.Error.NOT_SUPPORT_AUTOON)
                        {
                            System.Windows.MessageBox.Show("NBioScanERROR_NOT_SUPPORT_AUTOON");
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("NBioScan SDK Error[" + m_NBioScan.m_dwResult.ToString() + "]");
                        }
                    }));
                    // Leaving the loop on an error still reaches the end signal below, so the
                    // buttons are reset.
                    break;
                }
            }//while (!m_bStopCheckFinger)

            // A due time of 0 runs the callback at once. The 100 ms period would repeat it, which
            // the callback's first step prevents by disarming the timer.
            END_TIMER.Change(0, 100);
        }

        private void END_CHECK_FINGER(object sender)
        {
            END_TIMER.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            m_bRunCheckFinger = false;

            this.Dispatcher.BeginInvoke(new MethodInvoker(delegate
            {
                btnStart.IsEnabled  = true;
                btnFinish.IsEnabled = false;
                // Set by Close or the title-bar close while polling, so the window closes only after
                // the thread has left its loop.
                if (m_bEndForm)
                {
                    Close();
                }
            }));
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            m_bStopCheckFinger = false;
            // Polling is marked as running before the thread starts, so any close from this point
            // waits for the poller.
            m_bRunCheckFinger = true;
            m_bEndForm = false;

            m_CheckFingerThread = new Thread(new ThreadStart(CheckFingerThreadFun));
            m_CheckFingerThread.Start();
            btnStart.IsEnabled = false;
            btnFinish.IsEnabled = true;
        }

        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            // Only requests the stop; the buttons change once the loop ends and the timer callback
            // runs.
            m_bStopCheckFinger = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The title-bar close also waits for the poller to stop; its end signal closes the
            // window again.
            if (m_bRunCheckFinger)
            {
                e.Cancel = true;
                m_bEndForm = true;
                m_bStopCheckFinger = true;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // With no poller running the window closes at once; otherwise the close is deferred
            // like the title-bar close.
            if (!m_bRunCheckFinger)
            {
                Close();
                return;
            }

            m_bEndForm = true;
            m_bStopCheckFinger = true;            
        }
    }
}

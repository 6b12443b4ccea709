/*
 * Loads the scanner library, creates the shared NBioScan object when the window loads, lists the
 * attached devices in a combo box and opens whichever entry the user picks, closing the previous
 * device first. Each SDK call reports through m_dwResult, and the code treats only zero as
 * success. m_OpenedDeviceID tracks the open device so that the next selection and the window
 * closing can close it. The capture and finger-check dialogs receive the same NBioScan instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;

using NITGEN.SDK.NBioScan;

namespace NBioScanSample
{
    /// <summary>
    /// NBioScanMain.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        public NBioScan m_NBioScan;
        NBioScan.Type.DEVICE_INFO_EX[] m_DeviceInfoEx;
        private Message m_msg;
        /// <summary>
        /// Starts as NONE in Window_Loaded and holds the combined ID of the device last passed to
        /// OpenDevice.
        /// </summary>
        private short   m_OpenedDeviceID;

        public MainWindow()
        {
            // LoadLibrary returns 0 when the DLL cannot be loaded, and the window is then closed
            // before InitializeComponent runs.
            int hModule = LoadLibrary("NBioScan.dll");
            if (hModule == 0) {
                MessageBox.Show("Don't find NBioScan.dll", "Error");
                this.Close();
                return;
            }
            InitializeComponent();
        }

        // For dynamic load NBioScan.dll. Must set target platform to x86.
        [DllImport("kernel32.dll")]
        private static extern int LoadLibrary(string librayName);

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            m_NBioScan = new NBioScan();
            m_OpenedDeviceID = NBioScan.Type.DEVICE_ID.NONE;
            m_msg = new Message();
            // A nonzero result from the constructor stops setup here and leaves the device list
            // empty.
            if(m_NBioScan.m_dwResult != 0)
            {
                MessageBox.Show(m_msg.ErrorMessage(m_NBioScan.m_dwResult));
                return;
            }            

			NBioScan.Type.VERSION Version;
            m_NBioScan.GetVersion(out Version);
            this.Title = string.Format("eNBioScan Demo (Version : v{0}.{1})", Version.Major, Version.Minor);
            cboDeviceList.Items.Clear();

            UInt32 deviceCount;
            Int16[] dummy;
            // Fills deviceCount and m_DeviceInfoEx; the Int16 array is not used.
            m_NBioScan.EnumerateDevice(out deviceCount, out dummy, out m_DeviceInfoEx);
            if (m_NBioScan.m_dwResult != 0)
            {
                MessageBox.Show(m_msg.ErrorMessage(m_NBioScan.m_dwResult));
                return;
            }

            // The auto-detect entry takes index 0, so device i sits at combo index i + 1; an
            // Instance of 3 is shown as 03.
            cboDeviceList.Items.Add("Device Auto Detect");
            for (uint i = 0; i < deviceCount; i++)
            {                
                cboDeviceList.Items.Add(m_DeviceInfoEx[i].Name + " (ID: " + m_DeviceInfoEx[i].Instance.ToString("D2") + ")" );
            }
            cboDeviceList.SelectedIndex = -1;
        }
        
        private void btnCapture_Click(object sender, RoutedEventArgs e)
        {
            NBioScanCapture dlg = new NBioScanCapture(m_NBioScan);
            dlg.ShowDialog();

        }

        private void cboDeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Storyboard aniCvasStart = (Storyboard)this.FindResource("st_CvasStartShow");
            // Closes the previously opened device before another is opened; on the first selection
            // this ID is NONE.
            m_NBioScan.CloseDevice(m_OpenedDeviceID);
            // AUTO is the ID passed to OpenDevice for the auto-detect entry and for a cleared
            // selection.
            m_OpenedDeviceID = NBioScan.Type.DEVICE_ID.AUTO;
            if (cboDeviceList.SelectedIndex > 0)
            {
                // The index is shifted back by one to skip the auto-detect entry. The ID puts
                // NameID in the low byte and Instance in the high byte, so NameID 5 with Instance
                // 2 gives 5 + 2·256 = 517.
                m_OpenedDeviceID = (Int16)(m_DeviceInfoEx[cboDeviceList.SelectedIndex - 1].NameID + (m_DeviceInfoEx[cboDeviceList.SelectedIndex - 1].Instance << 8));
            }
            m_NBioScan.OpenDevice(m_OpenedDeviceID);
            // The canvas animation runs whether or not the open succeeded.
            aniCvasStart.Begin();

            if (m_NBioScan.m_dwResult == 0)
            {
                txtDeviceStatus.Text = "Device Open Success." + Environment.NewLine
                                     + "[" + cboDeviceList.SelectedItem.ToString() + "]";
                btnCapture.IsEnabled = true;
                btnCapture.Visibility = Visibility.Visible;
                btnAutoDetection.Visibility = Visibility.Visible;
                return;
            }

            txtDeviceStatus.Text = "Device Open Fail." + Environment.NewLine
                                 + "Error Code [" + m_NBioScan.m_dwResult.ToString() + "]";
            // After a failed open the buttons stay hidden until a later open succeeds.
            btnCapture.Visibility = Visibility.Hidden;
            btnAutoDetection.Visibility = Visibility.Hidden;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_NBioScan.CloseDevice(m_OpenedDeviceID);
        }

        private void btnAutoDetection_Click(object sender, RoutedEventArgs e)
        {
            NBioScanCheckFinger dlg = new NBioScanCheckFinger(m_NBioScan);
            dlg.ShowDialog();
        }

    }
}

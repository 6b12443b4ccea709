/*
 * Drives a fingerprint scanner through an NBioScan object in roll or flat mode, with auto or
 * manual capture. The capture button reads and rewrites the scanner's init info, builds
 * m_CaptureOption from CFType and the radio, checkbox and slider state, then either calls Capture
 * on the UI thread (auto) or starts CaptureThreadFun on a worker thread (manual). While capturing,
 * MyCaptureCallBack, set as the option's callback, updates the quality bar through the dispatcher
 * and turns the flags set by btnCompose_Click into return codes. A finished capture is copied into
 * an 8-bit grayscale bitmap and shown in a WinForms PictureBox hosted on the WPF canvas, and the
 * controls are re-enabled. The m_bRun flags mark a running worker, and while one is set the window
 * cannot be closed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Forms;
using NITGEN.SDK.NBioScan;
using System.Threading;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms.Integration;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Threading;

namespace NBioScanSample
{
    /// <summary>
    /// NBioScanCapture.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class NBioScanCapture : Window
    {
        /// <summary>
        /// Scanner object supplied by the caller; after Capture, GetInitInfo and SetInitInfo the
        /// code reads m_dwResult and treats 0 as success.
        /// </summary>
        NBioScan m_NBioScan;
        /// <summary>
        /// Created once in Window_Loaded with the draw window and callback, then refilled by
        /// ProcessCaptureOption before every capture; the worker thread reads it too.
        /// </summary>
        NBioScan.Type.CAPTURE_OPTION m_CaptureOption;
        /// <summary>
        /// Filled by Capture; its Image pointer, Width and Height are the source for the displayed
        /// bitmap.
        /// </summary>
        NBioScan.Type.CAPTURED_IMAGE m_CapturedImage;
        /// <summary>
        /// PictureBox that shows the result; its window handle is passed to the scanner as
        /// FingerDrawWnd.
        /// </summary>
        System.Windows.Forms.PictureBox pbImage;
        WindowsFormsHost imageHost;
        /// <summary>
        /// Win32 Beep: frequency in hertz, duration in milliseconds; it blocks the calling thread
        /// for that duration.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        public static extern void Beep(int freq, int dur);
        /// <summary>
        /// Worker for manual capture; a new thread is created for each manual capture.
        /// </summary>
        Thread m_CaptureThread;
        /// <summary>
        /// True only while a manual roll worker runs; cleared at the end of CaptureThreadFun, and
        /// read by the callback, btnCompose_Click, the flat branch of the capture button and
        /// Window_Closing.
        /// </summary>
        bool m_bRunRollThread = false;
        /// <summary>
        /// True only while a manual flat worker runs; cleared alongside m_bRunRollThread.
        /// </summary>
        bool m_bRunFlatThread = false;
        /// <summary>
        /// Stop requests that the callback turns into return codes: m_bComposeStart gives
        /// COMPOSE_START, m_bFlatStop gives 1.
        /// </summary>
        bool m_bComposeStart = false;
        /// <summary>
        /// Cleared before every capture so a stop request from an earlier capture cannot end the
        /// next one.
        /// </summary>
        bool m_bFlatStop = false;
        /// <summary>
        /// Makes the double beep on the first positive quality play once per capture; reset when
        /// each capture finishes.
        /// </summary>
        bool m_previewBeep = false;
        /// <summary>
        /// Either "Roll" or "Flat", set by Window_Loaded and the mode buttons; any other value
        /// makes ProcessCaptureOption refuse to capture.
        /// </summary>
        string CFType = string.Empty;
        /// <summary>
        /// Result animation found in Window_Loaded; removed before each capture and begun after it
        /// finishes.
        /// </summary>
        Storyboard st;

        /// <summary>
        /// Turns a nonzero m_dwResult into the text shown to the user.
        /// </summary>
        Message m_msg;
        /// <summary>
        /// Last displayed bitmap, kept so it can be shown again when the window moves and disposed
        /// before being replaced.
        /// </summary>
        System.Drawing.Bitmap m_bp = null;

        /// <summary>
        /// Only stores the scanner; capture options and the image host are built later in
        /// Window_Loaded.
        /// </summary>
        public NBioScanCapture(NBioScan objNBioScan)
        {
            InitializeComponent();
            m_NBioScan = objNBioScan;
        }


        /// <summary>
        /// Fills the timeout and quality fields for the mode. A ticked Default box leaves the field
        /// at the library default; an unticked one takes the slider value (0-100).
        /// </summary>
        private void CaptureModeSel(bool Auto)
        {
            // Auto mode keeps the library default timeout, so the scanner ends the capture by
            // itself.
            if (Auto)
            {
                m_CaptureOption.TimeOut = NBioScan.Type.TIMEOUT.DEFAULT;
                m_CaptureOption.ImageQuality = NBioScan.Type.QUALITY.DEFAULT;

                // Roll also takes a preview stop quality; for example, with Default unticked and
                // the slider at 55, ImageQuality becomes 55.
                if (m_CaptureOption.CFType == NBioScan.Type.CF_TYPE.ROLL_SINGLE)
                {
                    m_CaptureOption.RollPreviewStopQuality = NBioScan.Type.QUALITY.DEFAULT;

                    if (chbCQuality.IsChecked == false)
                    {
                        m_CaptureOption.ImageQuality = (uint)sdCQuality.Value;
                    }

                    if (chbPQuality.IsChecked == false)
                    {
                        m_CaptureOption.RollPreviewStopQuality = (uint)sdPQuality.Value;
                    }
                }
                else
                {
                    // Flat capture has no roll preview, so the preview stop quality is 0.
                    m_CaptureOption.RollPreviewStopQuality = 0;

                    if (chbCQuality.IsChecked == false)
                    {
                        m_CaptureOption.ImageQuality = (uint)sdCQuality.Value;
                    }
                }
            }
            else
            {
                // Manual mode never times out; the user ends the capture with btnCompose, whose
                // flags reach the scanner through the callback's return value.
                m_CaptureOption.TimeOut = NBioScan.Type.TIMEOUT.NO_TIMEOUT;
                m_CaptureOption.RollPreviewStopQuality = 0;
                if (m_CaptureOption.CFType == NBioScan.Type.CF_TYPE.ROLL_SINGLE)
                {
                    m_CaptureOption.ImageQuality = NBioScan.Type.QUALITY.DEFAULT;

                    if (chbCQuality.IsChecked == false)
                    {
                        m_CaptureOption.ImageQuality = (uint)sdCQuality.Value;
                    }
                }
                else
                {
                    // Manual flat capture always uses quality 100, ignoring the slider.
                    m_CaptureOption.ImageQuality = 100;
                }
            }
        }
        /// <summary>
        /// Must set CFType before CaptureModeSel, because that method branches on
        /// m_CaptureOption.CFType. Returns false, after a message box and with the mode fields
        /// unchanged, for any CFType other than "Roll" or "Flat".
        /// </summary>
        private bool ProcessCaptureOption()
        {
            bool bRet = true;
            if (CFType == "Roll")
                m_CaptureOption.CFType = NBioScan.Type.CF_TYPE.ROLL_SINGLE;
            else if (CFType == "Flat")
                m_CaptureOption.CFType = NBioScan.Type.CF_TYPE.FLAT_SINGLE;
            else
            {
                System.Windows.Forms.MessageBox.Show("Invalid Capture Type");
                bRet = false;
            }

            // Auto or Manual
            if (bRet == true)
            {
                if (rdoAuto.IsChecked == true)
                {
                    CaptureModeSel(true);
                }
                else
                {
                    CaptureModeSel(false);
                }
            }
            return bRet;
        }

        /// <summary>
        /// Called during capture on whichever thread called Capture: the UI thread in auto mode,
        /// the worker in manual mode. UI work is posted through the dispatcher, and the return
        /// value tells the scanner whether to continue (0), start composing or stop.
        /// </summary>
        private uint MyCaptureCallBack(ref NBioScan.Type.CAPTURE_CALLBACK_PARAM pParam, IntPtr pUserParam)
        {
            string szComposing = null;
            if (pParam.DeviceError == NBioScan.Type.CAPTURE_CALLBACK_MSG.COMPOSE_ING)
                szComposing = "Compose start";
            // Copied into a local so the posted lambda shows this call's quality, not a later one.
            double CQuality = pParam.Quality;

            // Beeps only on the first report with a positive quality in each capture.
            if (CQuality > 0 && !m_previewBeep)
            {
                Beep(0x0360, 100);
                Beep(0x0360, 100);
                m_previewBeep = true;
            }

            pgCurrentQuality.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(
            () =>
            {
                pgCurrentQuality.Value = CQuality;
                if (szComposing != null && m_CaptureOption.CFType == NBioScan.Type.CF_TYPE.ROLL_SINGLE)
                {
                    txtCompose.Text = "Composing....";
                    Beep(0x03c0, 100);
                }
            }
            ));
            // Pumps pending WinForms messages whenever no roll worker runs; in auto mode Capture
            // blocks the UI thread, so this lets clicks on stop buttons and redraws through.
            if (m_bRunRollThread == false)
            {
                System.Windows.Forms.Application.DoEvents();
            }

            // A compose request is checked first, so it wins if both flags are set; with neither
            // set the capture continues.
            if (m_bComposeStart == true)
                return NBioScan.Type.CAPTURE_CALLBACK_MSG.COMPOSE_START;

            if (m_bFlatStop == true)
                return 1;

            return 0;
        }




        /// <summary>
        /// Toggles only the settings controls; the capture and mode buttons are handled by the
        /// callers.
        /// </summary>
        void ControlsEnabled(bool enabled)
        {
            rdoAuto.IsEnabled = enabled;
            rdoManual.IsEnabled = enabled;
            sdCQuality.IsEnabled = enabled;
            sdPQuality.IsEnabled = enabled;
            chbShowSet.IsEnabled = enabled;
            chbCQuality.IsEnabled = enabled;
            chbPQuality.IsEnabled = enabled;
            sdCQuality.IsEnabled = enabled;
            sdPQuality.IsEnabled = enabled;
        }
        /// <summary>
        /// Worker body for manual capture. Capture blocks this thread until the scanner finishes or
        /// the callback returns a stop or compose code. Result handling is posted to the
        /// dispatcher, and the run flags are cleared here on the worker once the posts are queued.
        /// </summary>
        public void CaptureThreadFun()
        {
            m_NBioScan.Capture(out m_CapturedImage, m_CaptureOption);

            
            pgCurrentQuality.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(
                () =>
                {

                    // Success shows the image; any nonzero result, including a user stop, shows
                    // the error text with two low beeps.
                    if (m_NBioScan.m_dwResult == 0)
                    {
                        txtCompose.Text = "Capture Success!!";

                        Beep(0x0200, 100);
                        Beep(0x0280, 150);
                        Beep(0x0300, 200);


                        // Disposes the previous bitmap before replacing it so each capture does
                        // not keep the last one alive.
                        if (m_bp != null) m_bp.Dispose();
                        // The image is one byte per pixel, copied a row of Width bytes at a time,
                        // since each bitmap row is padded to Stride bytes, a multiple of four.
                        m_bp = new System.Drawing.Bitmap(
                                    (int)m_CapturedImage.Width,
                                    (int)m_CapturedImage.Height,
                                    System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                        BitmapData bd = m_bp.LockBits(
                                    new System.Drawing.Rectangle(0, 0, m_bp.Width, m_bp.Height),
                                    ImageLockMode.WriteOnly,
                                    System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                        // For example, with a width of 401 the stride is 404: row y is read from
                        // source offset y*401 and written at Scan0 + y*404, leaving 3 padding
                        // bytes per row unwritten.
                        for (int y = 0; y < m_bp.Height; y++)
                            Marshal.Copy(m_CapturedImage.Image, y * m_bp.Width, bd.Scan0 + y * bd.Stride, m_bp.Width);
                        m_bp.UnlockBits(bd);

                        // The palette is read, changed and assigned back, because changing the
                        // entries alone does not affect the bitmap. Entry i becomes grey (i,i,i),
                        // so byte 0 is black and 255 is white.
                        ColorPalette pal = m_bp.Palette;
                        for (int i = 0; i < 256; i++)
                            pal.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
                        m_bp.Palette = pal;

                        pbImage.Image = m_bp;


                        
                    }
                    else
                    {
                        txtCompose.Text = m_msg.ErrorMessage(m_NBioScan.m_dwResult);
                        Beep(0x03c0, 200);
                        Beep(0x03c0, 200);
                    }

                    st.Begin();
                    ControlsEnabled(true);
                    // Re-enables the opposite mode button that the capture button disabled when
                    // this capture started.
                    if (CFType == "Roll") btnFlatMode.IsEnabled = true;
                    else btnRollMode.IsEnabled = true;
                    m_previewBeep = false;
                }
                ));
            // The capture button is re-enabled in a separate post, after the result handling
            // above.
            btnRollCapture.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(
                () =>
                {
                    btnRollCapture.IsEnabled = true;
                }
                ));
            m_bRunRollThread = false;
            m_bRunFlatThread = false;
        }


        /// <summary>
        /// Builds the image host and the capture options; no capture can start before this runs,
        /// because m_CaptureOption and the storyboard are first set here.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            imageHost = new WindowsFormsHost();
            pbImage = new System.Windows.Forms.PictureBox();
            pbImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            pbImage.Width = 653;
            pbImage.Height = 579;
            m_bp = null;

            m_CaptureOption = new NBioScan.Type.CAPTURE_OPTION();
            // Reading Handle creates the PictureBox's native window if needed, so the scanner gets
            // a valid window to draw the preview into.
            m_CaptureOption.FingerDrawWnd = pbImage.Handle;
            m_CaptureOption.CallBackFunction = MyCaptureCallBack;
            m_msg = new Message();
            imageHost.Child = pbImage;
            imageCanvas.Children.Add(imageHost);

            // The window opens in roll mode.
            CFType = "Roll";
            sdCaptureQulity.Value = m_CaptureOption.ImageQuality;
            st = (Storyboard)this.FindResource("st_CaptureResult");

            m_bRunRollThread = false;
            m_bRunFlatThread = false;
        }
        /// <summary>
        /// Switches to flat mode: roll compose choices are disabled, and btnCompose becomes "User
        /// Stop", shown only in manual mode. The preview quality box is disabled in both modes
        /// since flat has no preview.
        /// </summary>
        private void btnFlatMode_Click(object sender, RoutedEventArgs e)
        {
            rdoLight.IsEnabled = false;
            rdoRegular.IsEnabled = false;
            btnRollCapture.Content = "Capture";
            btnCompose.Content = "User Stop";
            lblMode.Content = "Flat";
            btnRollMode.Opacity = 0.5f;
            btnFlatMode.Opacity = 1.0f;
            CFType = "Flat";

            if (rdoAuto.IsChecked == true)
            {
                
                chbCQuality.IsEnabled = true;
                chbPQuality.IsEnabled = false;
                btnCompose.Visibility = Visibility.Hidden;
            }
            else
            {
                chbCQuality.IsEnabled = false;
                chbPQuality.IsEnabled = false;
                btnCompose.Visibility = Visibility.Visible;
            }
            
        }

        /// <summary>
        /// Switches to roll mode: btnCompose becomes "Rolling", shown only in manual mode, and the
        /// preview quality box is usable only in auto mode.
        /// </summary>
        private void btnRollMode_Click(object sender, RoutedEventArgs e)
        {
            rdoLight.IsEnabled = true;
            rdoRegular.IsEnabled = true;
            btnRollCapture.Content = "Roll Preview";
            btnCompose.Content = "Rolling";
            lblMode.Content = "Roll";
            btnFlatMode.Opacity = 0.5f;
            btnRollMode.Opacity = 1.0f;
            CFType = "Roll";


            if (rdoAuto.IsChecked == true)
            {
                chbCQuality.IsEnabled = true;
                chbPQuality.IsEnabled = true;
                btnCompose.Visibility = Visibility.Hidden;
            }
            else
            {
                chbCQuality.IsEnabled = true;
                chbPQuality.IsEnabled = false;
                btnCompose.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Main capture entry. Reads the scanner's init info, writes back the chosen roll compose
        /// method, then captures synchronously in auto mode or starts a worker in manual mode. In
        /// flat mode with a roll worker running it only requests composing.
        /// </summary>
        private void btnRollCapture_Click(object sender, RoutedEventArgs e)
        {
            // Clears any compose request left over so the new capture is not ended at once.
            m_bComposeStart = false;
           
            NBioScan.Type.INIT_INFO_0 StOption;
            m_NBioScan.GetInitInfo(out StOption);

            ControlsEnabled(false);

            // On a failed read the controls are re-enabled and nothing is changed on the scanner.
            if (m_NBioScan.m_dwResult != 0)
            {
                System.Windows.MessageBox.Show(m_msg.ErrorMessage(m_NBioScan.m_dwResult));
                ControlsEnabled(true);
                return;
            }

            // If neither radio is checked, RollComposeType keeps the value read from the scanner.
            if (rdoRegular.IsChecked == true)
            {
                StOption.RollComposeType = (uint)NBioScan.Type.ROLL_PROC_METHOD.ROLL_PROC_METHOD_REGULAR;
            }
            else if (rdoLight.IsChecked == true)
            {
                StOption.RollComposeType = (uint)NBioScan.Type.ROLL_PROC_METHOD.ROLL_PROC_METHOD_LIGHT;
            }

            m_NBioScan.SetInitInfo(StOption);
            
            btnRollCapture.IsEnabled = false;

            


            // Removing the result animation lets it run again from the start when this capture
            // ends.
            st.Remove();
            if (CFType == "Roll")
            {
                btnFlatMode.IsEnabled = false;

                if (ProcessCaptureOption() == true)
                {
                    // Lets the disabled buttons redraw before the blocking Capture call below.
                    System.Windows.Forms.Application.DoEvents();
                    if (rdoAuto.IsChecked == true)  // Auto Capture
                    {
                        // Auto capture runs on the UI thread and blocks until the scanner returns;
                        // the callback's DoEvents keeps the window responsive meanwhile.
                        m_bFlatStop = false;
                        m_NBioScan.Capture(out m_CapturedImage, m_CaptureOption);

                        if (m_NBioScan.m_dwResult == 0)
                        {
                            txtCompose.Text = "Capture Success!!";

                            Beep(0x0200, 100);
                            Beep(0x0280, 150);
                            Beep(0x0300, 200);


                            if (m_bp != null) m_bp.Dispose();
                            m_bp = new System.Drawing.Bitmap(
                                        (int)m_CapturedImage.Width,
                                        (int)m_CapturedImage.Height,
                                        System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                            BitmapData bd = m_bp.LockBits(
                                        new System.Drawing.Rectangle(0, 0, m_bp.Width, m_bp.Height),
                                        ImageLockMode.WriteOnly,
                                        System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                            for (int y = 0; y < m_bp.Height; y++)
                                Marshal.Copy(m_CapturedImage.Image, y * m_bp.Width, bd.Scan0 + y * bd.Stride, m_bp.Width);
                            m_bp.UnlockBits(bd);

                            ColorPalette pal = m_bp.Palette;
                            for (int i = 0; i < 256; i++)
                                pal.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
                            m_bp.Palette = pal;

                            pbImage.Image = m_bp;


                            
                        }
                        else // for cancel, failure
                        {
                            txtCompose.Text = m_msg.ErrorMessage(m_NBioScan.m_dwResult);
                            Beep(0x03c0, 200);
                            Beep(0x03c0, 200);
                        }

                        st.Begin();
                        btnRollCapture.IsEnabled = true;
                        btnFlatMode.IsEnabled = true;
                        ControlsEnabled(true);
                        m_previewBeep = false;
                    }
                    else if (rdoManual.IsChecked == true)   // manual capture
                    {
                        // need thread
                        m_CaptureThread = new Thread(new ThreadStart(CaptureThreadFun));
                        // Flags are set before the thread starts so btnCompose_Click and
                        // Window_Closing see the worker as running.
                        m_bRunRollThread = true;
                        m_bRunFlatThread = false;
                        m_bFlatStop = false;
                        btnCompose.IsEnabled = true;
                        
                        m_CaptureThread.Start();

                    }
                }
            }
            else if (CFType == "Flat")
            {
                
                btnRollMode.IsEnabled = false;
                
                // While a roll worker runs, this button sends a compose request through the
                // callback instead of starting a new capture.
                if (m_bRunRollThread == true)
                {
                    m_bComposeStart = true;
                }
                else if (ProcessCaptureOption() == true)
                {
                    System.Windows.Forms.Application.DoEvents();
                    if (rdoAuto.IsChecked == true)   // Auto Capture
                    {
                        m_bFlatStop = false;
                        m_NBioScan.Capture(out m_CapturedImage, m_CaptureOption);

                        if (m_NBioScan.m_dwResult == 0)
                        {
                            txtCompose.Text = "Capture Success!!";

                            Beep(0x0200, 100);
                            Beep(0x0280, 150);
                            Beep(0x0300, 200);

                            if (m_bp != null) m_bp.Dispose();
                            m_bp = new System.Drawing.Bitmap(
                                        (int)m_CapturedImage.Width,
                                        (int)m_CapturedImage.Height,
                                        System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                            BitmapData bd = m_bp.LockBits(
                                        new System.Drawing.Rectangle(0, 0, m_bp.Width, m_bp.Height),
                                        ImageLockMode.WriteOnly,
                                        System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                            for (int y = 0; y < m_bp.Height; y++)
                                Marshal.Copy(m_CapturedImage.Image, y * m_bp.Width, bd.Scan0 + y * bd.Stride, m_bp.Width);
                            m_bp.UnlockBits(bd);

                            ColorPalette pal = m_bp.Palette;
                            for (int i = 0; i < 256; i++)
                                pal.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
                            m_bp.Palette = pal;

                            pbImage.Image = m_bp;


                        }
                        else // for cancel, failure
                        {
                            txtCompose.Text = m_msg.ErrorMessage(m_NBioScan.m_dwResult);
                            Beep(0x03c0, 200);
                            Beep(0x03c0, 200);
                        }

                        
                        st.Begin();

                        btnRollCapture.IsEnabled = true;
                        btnRollMode.IsEnabled = true;
                        ControlsEnabled(true);
                        m_previewBeep = false;
                    }
                    else if (rdoManual.IsChecked == true)  // manual capture
                    {
                        // need thread
                        m_CaptureThread = new Thread(new ThreadStart(CaptureThreadFun));
                        m_bRunFlatThread = true;
                        m_bFlatStop = false;
                        m_bRunRollThread = false;
                        btnCompose.IsEnabled = true;
                        m_CaptureThread.Start();
                    }
                }

            }
        }

        /// <summary>
        /// Reassigns the last bitmap to the PictureBox whenever the window moves, so the hosted
        /// image is shown again.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            if (m_bp != null)
            {
                pbImage.Image = m_bp;
            }
        }

        /// <summary>
        /// Sets only the flag for the worker that is running; the callback reads it on its next
        /// call. With no worker running, nothing happens.
        /// </summary>
        private void btnCompose_Click(object sender, RoutedEventArgs e)
        {
            if (m_bRunFlatThread == true)
            {
                m_bFlatStop = true;
            }

            if (m_bRunRollThread == true)
            {
                m_bComposeStart = true;
            }
        }

        /// <summary>
        /// Shows or hides the settings panel by opacity, so it keeps its place in the layout.
        /// </summary>
        private void chbShowSet_Checked(object sender, RoutedEventArgs e)
        {
            if (chbShowSet.IsChecked == true)
                canvas2.Opacity = 1.0f;
        }

        private void chbShowSet_Unchecked(object sender, RoutedEventArgs e)
        {
            if (chbShowSet.IsChecked == false)
                canvas2.Opacity = 0.0f;
        }

        /// <summary>
        /// Runs only while the window is active, so checks made while the window loads are ignored.
        /// Shows btnCompose in manual mode and enables the quality boxes for the current mode,
        /// matching the mode buttons.
        /// </summary>
        private void rdoManual_Checked(object sender, RoutedEventArgs e)
        {
            if (this.IsActive is true)
            {
                if (rdoManual.IsChecked == true)
                {
                    btnCompose.Visibility = Visibility.Visible;
                    chbPQuality.IsEnabled = false;
                    chbCQuality.IsEnabled = true;

                    if (CFType == "Flat")
                    {
                        chbPQuality.IsEnabled = false;
                        chbCQuality.IsEnabled = false;
                    }
                }
                else if (rdoAuto.IsChecked == true)
                {
                    btnCompose.Visibility = Visibility.Hidden;

                    if (CFType == "Flat")
                    {
                        chbPQuality.IsEnabled = false;
                        chbCQuality.IsEnabled = true;
                    }
                    else
                    {
                        chbPQuality.IsEnabled = true;
                        chbCQuality.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// With Default ticked the slider is hidden, and CaptureModeSel ignores it in favour of the
        /// library default; the shown quality is set to 40.
        /// </summary>
        private void chbCQuality_Checked(object sender, RoutedEventArgs e)
        {
            sdCQuality.Visibility = Visibility.Hidden;
            if (this.IsActive is true)
            {
                sdCaptureQulity.Value = 40;
                sdCQuality.Value = 40;
            }
        }

        private void chbCQuality_Unchecked(object sender, RoutedEventArgs e)
        {
            sdCQuality.Visibility = Visibility.Visible;
        }

        private void chbPQuality_Unchecked(object sender, RoutedEventArgs e)
        {
            sdPQuality.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// With Default ticked the preview slider is hidden and its shown value is set to 30.
        /// </summary>
        private void chbPQuality_Checked(object sender, RoutedEventArgs e)
        {
            sdPQuality.Visibility = Visibility.Hidden;
            if (this.IsActive is true)
            {
                lblPQValue.Content = 30;
                sdPQuality.Value = 30;
            }
        }

        /// <summary>
        /// Mirrors the capture quality slider into sdCaptureQulity and its label while Default is
        /// unticked; when ticked both show 40. Ignored while the window is inactive.
        /// </summary>
        private void sdCQuality_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.IsActive is true)
            {
                if (chbCQuality.IsChecked == false)
                {
                    sdCaptureQulity.Value = sdCQuality.Value;
                    lblCQValue.Content = (int)sdCQuality.Value;
                }
                else
                {
                    sdCaptureQulity.Value = 40;
                    lblCQValue.Content = 40;
                }
            }
        }

        /// <summary>
        /// Closing is refused while a manual worker runs, since it would still post results to this
        /// window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if ((m_bRunRollThread == true) || (m_bRunFlatThread == true))
            {
                System.Windows.Forms.MessageBox.Show("Capture Thread running. Must capture completed.");
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Updates the preview quality label from the slider, or shows 30 while Default is ticked.
        /// </summary>
        private void sdPQuality_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.IsActive is true)
            {
                if (chbPQuality.IsChecked == false)
                {
                    lblPQValue.Content = (int)sdPQuality.Value;
                }
                else
                {
                    lblPQValue.Content = 30;
                }
            }
        }
    }
}

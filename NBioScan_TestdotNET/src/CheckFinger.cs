/*
 * Runs a dialog that polls a fingerprint sensor on a background thread and shows whether a finger
 * is present. Start launches the polling thread, while Stop and Exit only set flags that the loop
 * reads on each pass. When the loop ends, whether by flag or by an SDK error, it arms a timer. The
 * timer's callback re-enables Start on the UI thread and closes the form if Exit asked for that.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace NBioScan_TestdotNET
{
	/// <summary>
	/// CheckFinger Dialog => NBioScan.CheckFinger Method Interface Example Dialog
	/// This module is running at CheckFinger Button
	/// </summary>
	public class CheckFinger : System.Windows.Forms.Form
	{
		#region Controls..
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button BT_START;
		private System.Windows.Forms.Label LB_MESSAGE;
		private System.Windows.Forms.Button BT_STOP;
		private System.Windows.Forms.Button BT_EXIT;
		#endregion Controls..

		private NITGEN.SDK.NBioScan.NBioScan	m_NBioScan			= null;		// For NBioScan Instance
		private System.Threading.Thread			m_CheckFingerThread	= null;		// For CheckFinger Thread
		private bool							m_bStopCheckFinger	= false;	// if cancel button's clicked
		private bool							m_bRunCheckFinger	= false;	// if start button's clicked
		private bool							m_bEndForm			= false;	// if exit then true
		
		private System.Threading.TimerCallback	m_MyTimerCallback	= null;
		private System.Threading.Timer			END_TIMER			= null;
		protected override void Dispose( bool disposing )	{
			if( disposing ) {
				if( components != null ) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Function for GUI Configuration.
		/// </summary>
		private void InitializeComponent()	{
			this.BT_START = new System.Windows.Forms.Button();
			this.LB_MESSAGE = new System.Windows.Forms.Label();
			this.BT_STOP = new System.Windows.Forms.Button();
			this.BT_EXIT = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// BT_START
			// 
			this.BT_START.Location = new System.Drawing.Point(13, 13);
			this.BT_START.Name = "BT_START";
			this.BT_START.Size = new System.Drawing.Size(259, 43);
			this.BT_START.TabIndex = 0;
			this.BT_START.Text = "Finger Check Start";
			this.BT_START.UseVisualStyleBackColor = true;
			this.BT_START.Click += new System.EventHandler(this.BT_START_Click);
			// 
			// LB_MESSAGE
			// 
			this.LB_MESSAGE.AutoSize = true;
			this.LB_MESSAGE.Location = new System.Drawing.Point(13, 74);
			this.LB_MESSAGE.Name = "LB_MESSAGE";
			this.LB_MESSAGE.Size = new System.Drawing.Size(114, 13);
			this.LB_MESSAGE.TabIndex = 1;
			this.LB_MESSAGE.Text = "Finger Not Detection !!";
			// 
			// BT_STOP
			// 
			this.BT_STOP.Enabled = false;
			this.BT_STOP.Location = new System.Drawing.Point(13, 110);
			this.BT_STOP.Name = "BT_STOP";
			this.BT_STOP.Size = new System.Drawing.Size(259, 43);
			this.BT_STOP.TabIndex = 2;
			this.BT_STOP.Text = "Finger Check Stop";
			this.BT_STOP.UseVisualStyleBackColor = true;
			this.BT_STOP.Click += new System.EventHandler(this.BT_STOP_Click);
			// 
			// BT_EXIT
			// 
			this.BT_EXIT.Location = new System.Drawing.Point(197, 169);
			this.BT_EXIT.Name = "BT_EXIT";
			this.BT_EXIT.Size = new System.Drawing.Size(75, 23);
			this.BT_EXIT.TabIndex = 3;
			this.BT_EXIT.Text = "EXIT";
			this.BT_EXIT.UseVisualStyleBackColor = true;
			this.BT_EXIT.Click += new System.EventHandler(this.BT_EXIT_Click);
			// 
			// CheckFinger
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 201);
			this.ControlBox = false;
			this.Controls.Add(this.BT_EXIT);
			this.Controls.Add(this.BT_STOP);
			this.Controls.Add(this.LB_MESSAGE);
			this.Controls.Add(this.BT_START);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CheckFinger";
			this.Text = "NBioScan Check Finger Test";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		// Constructor
		public CheckFinger( NITGEN.SDK.NBioScan.NBioScan objNBioScan )	{
			
			InitializeComponent();

			m_NBioScan = objNBioScan;

			m_bStopCheckFinger = false;
			m_bRunCheckFinger  = false;

			m_MyTimerCallback = new TimerCallback( END_CHECK_FINGER );
			// Both times are Infinite, so the timer stays disarmed until the worker thread calls
			// Change after its loop exits.
			END_TIMER = new System.Threading.Timer( m_MyTimerCallback, this, System.Threading.Timeout.Infinite, Timeout.Infinite );

			BT_START.Enabled	= true;
			BT_STOP.Enabled		= false;
		}
		
		/// <summary>
		/// CheckFinger Thread Function
		/// This function check is finger placed on Sensor and viewing status by LB_MESSAGE Control.
		/// </summary>
		public void CheckFingerThreadFun()	{
			// if cancel button is clicked stop
			bool bFingerExist;
			while( !m_bStopCheckFinger )	{
				// Check finger => success, m_dwResult is 0.
				// According with a finger
				m_NBioScan.CheckFinger( out bFingerExist );
				// A nonzero result is treated as an SDK error: its code is shown in the label and
				// the loop stops.
				if( m_NBioScan.m_dwResult == 0 ) {

					// The label belongs to the UI thread, so the worker thread updates its text
					// through Invoke.
					if( LB_MESSAGE.InvokeRequired ) {
						LB_MESSAGE.Invoke( new MethodInvoker( delegate() {
							if(bFingerExist)
								LB_MESSAGE.Text = ">> Fingerprint is detected !! <<";
							else
								LB_MESSAGE.Text = "Fingerprint is not detected.";
						}));
					}
				}
				// Check finger => error
				else {
					// Call SDK's error
					if( LB_MESSAGE.InvokeRequired ) {
						LB_MESSAGE.Invoke( new MethodInvoker( delegate () {
							LB_MESSAGE.Text = "NBioScan SDK Error[" + m_NBioScan.m_dwResult.ToString() + "]";
						}));
					}
					
					break;
				}
			}

			// A due time of 0 and a period of 100 ms fire the callback at once, then repeat until
			// the callback disarms the timer.
			END_TIMER.Change( 0, 100 );
		}

		// Start Button
		private void BT_START_Click(object sender, System.EventArgs e)	{
			// To CheckFinger Start
			m_bStopCheckFinger = false;
			m_bRunCheckFinger  = true;
			m_bEndForm		   = false;

			m_CheckFingerThread = new System.Threading.Thread(new System.Threading.ThreadStart(CheckFingerThreadFun)); 
			m_CheckFingerThread.Start();

			BT_START.Enabled	= false;
			BT_STOP.Enabled		= true;
		}

		// Cancel Button
		private void BT_STOP_Click(object sender, System.EventArgs e)
		{
			// The worker sees this flag only after its current CheckFinger call returns.
			m_bStopCheckFinger = true;
		}
		
		/// <summary>
		/// CheckFinger 관련 모든 쓰레드가 종료되었을 때, GUI Controlling
		/// </summary>
		private void END_CHECK_FINGER( object sender )	{
			// Disarms the timer first, so later 100 ms ticks do not repeat this cleanup.
			END_TIMER.Change( Timeout.Infinite, Timeout.Infinite );

			m_bRunCheckFinger = false;

			// The callback runs on a thread-pool thread, so the button changes and Close are
			// marshaled to the UI thread.
			if( this.InvokeRequired ) {
				this.Invoke( new MethodInvoker( delegate() {
					BT_START.Enabled = true;
					BT_STOP.Enabled = false;

					if( m_bEndForm )
						this.Close();
				}));	
			}
		}
		private void BT_EXIT_Click(object sender, System.EventArgs e)	{
			// With no polling running, the form closes at once; otherwise it asks the loop to
			// stop, and END_CHECK_FINGER closes the form afterwards.
			if( m_bRunCheckFinger == false ) {
				this.Close();
				return;
			}

			m_bEndForm = true;
			m_bStopCheckFinger = true;
		}
	}
}

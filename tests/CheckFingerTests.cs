using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using NBioScan_TestdotNET;
using NITGEN.SDK.NBioScan;
using Xunit;

/// <summary>
/// The test program's CheckFinger dialog, run with Application.Run on its own STA thread as the
/// program runs it, and driven through its buttons.
/// </summary>
public class CheckFingerTests : IDisposable
{
	private CheckFinger m_Dialog;

	public void Dispose()
	{
		Finger.Remove();
	}

	private void Run(NBioScan objNBioScan, Action steps)
	{
		ManualResetEvent shown = new ManualResetEvent(false);
		Thread ui = new Thread(() =>
		{
			m_Dialog = new CheckFinger(objNBioScan);
			m_Dialog.Shown += (sender, e) => shown.Set();
			Application.Run(m_Dialog);
		});
		ui.SetApartmentState(ApartmentState.STA);
		ui.Start();
		Assert.True(shown.WaitOne(20000), "the dialog did not show");

		steps();

		// EXIT closes the dialog, after the check thread has ended when one runs.
		Click("BT_EXIT");
		Assert.True(ui.Join(10000), "EXIT did not close the dialog");
	}

	private void Click(string name)
	{
		m_Dialog.Invoke((MethodInvoker)(() => ((Button)m_Dialog.Controls[name]).PerformClick()));
	}

	private object Read(Func<object> read)
	{
		return m_Dialog.Invoke(read);
	}

	/// <summary>
	/// Polls the dialog's state for up to 10 s until the condition holds.
	/// </summary>
	private void WaitUntil(Func<bool> condition)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!(bool)Read(() => condition()) && watch.ElapsedMilliseconds < 10000)
			Thread.Sleep(50);
	}

	private void WaitFor(string message)
	{
		WaitUntil(() => message == m_Dialog.Controls["LB_MESSAGE"].Text);
		Assert.Equal(message, Read(() => m_Dialog.Controls["LB_MESSAGE"].Text));
	}

	private void WaitForStartEnabled()
	{
		WaitUntil(() => m_Dialog.Controls["BT_START"].Enabled);
		Assert.True((bool)Read(() => m_Dialog.Controls["BT_START"].Enabled));
		Assert.False((bool)Read(() => m_Dialog.Controls["BT_STOP"].Enabled));
	}

	[Fact]
	public void FingerCheck_ShowsTheFinger_AndStops()
	{
		NBioScan objNBioScan = new NBioScan();
		objNBioScan.OpenDevice(NBioScan.Type.DEVICE_ID.AUTO);
		Finger.Place(Finger.Image(20));

		Run(objNBioScan, () =>
		{
			Click("BT_START");
			WaitFor(">> Fingerprint is detected !! <<");
			Finger.Remove();
			WaitFor("Fingerprint is not detected.");

			Click("BT_STOP");
			WaitForStartEnabled();

			Finger.Place(Finger.Image(20));
			Click("BT_START");
			WaitFor(">> Fingerprint is detected !! <<");
		});
	}

	[Fact]
	public void FingerCheck_WithNoDeviceOpen_ShowsTheSdkError()
	{
		Run(new NBioScan(), () =>
		{
			Click("BT_START");
			WaitFor("NBioScan SDK Error[261]");
			WaitForStartEnabled();
		});
	}
}

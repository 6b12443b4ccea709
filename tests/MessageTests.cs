/*
 * Checks that Message.ErrorMessage gives listed text for known codes and a code fallback
 * otherwise.
 */
using NBioScanSample;
using Xunit;

public class MessageTests
{
	[Fact]
	public void ErrorMessage_GivesTheListedTextOrTheCode()
	{
		Message msg = new Message();

		Assert.Equal("Capture Timeout.", msg.ErrorMessage(268));
		// Code 261 has no listed text, so the message is built from the number itself.
		Assert.Equal("Error[261]", msg.ErrorMessage(261));
	}
}

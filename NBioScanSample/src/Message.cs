/*
 * Turns the numeric result codes that the NBioScan SDK leaves in m_dwResult into short English
 * messages for display. The capture window creates one Message in Window_Loaded and calls
 * ErrorMessage after a failed GetInitInfo or Capture. It shows the text in a message box or in the
 * txtCompose result line, and known codes are matched by comparing against the SDK's error
 * constants one after another.
 */
using System;
using NITGEN.SDK.NBioScan;

namespace NBioScanSample
{
    /// <summary>
    /// Holds no fields, so one instance can be shared and called any number of times, and its
    /// output depends only on the code passed in.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Maps SDK result codes to text. Codes not listed fall back to "Error[n]", so 261 gives
        /// "Error[261]" and 0 gives "Error[0]"; callers only pass nonzero results.
        /// </summary>
        public string ErrorMessage(UInt32 dwResult)
        {
            // Every branch below assigns szRet, so this empty start value never reaches the
            // caller.
            string szRet = "";

            // Each code appears once, so the order of the tests does not change the result.
            if (dwResult == NBioScan.Error.CAPTURE_TIMEOUT)
            {
                // These strings are shown unchanged to the user in txtCompose or a message box, so
                // editing one changes the visible wording on every failure path that reaches it.
                szRet = "Capture Timeout.";
            }
            else if (dwResult == NBioScan.Error.CAPTURE_REMOVE_FINGER)
            {
                szRet = "A finger is on a sensor.";
            }
            else if (dwResult == NBioScan.Error.CAPTURE_DIRTY_SENSOR)
            {
                szRet = "Cleaning a sensor.";
            }
            else if (dwResult == NBioScan.Error.CAPTURE_FAIL)
            {
                szRet = "Capture failed.";
            }
            else if (dwResult == NBioScan.Error.LOST_DEVICE)
            {
                szRet = "Lost device.";
            }
            else if (dwResult == NBioScan.Error.INVALID_PARAM)
            {
                szRet = "Invalid parameter.";
            }
            else if (dwResult == NBioScan.Error.OUT_OF_MEMORY)
            {
                szRet = "Out of memory.";
            }
            else if (dwResult == NBioScan.Error.INVALID_LICENSE)
            {
                szRet = "Invalid license.";
            }
            else if (dwResult == NBioScan.Error.EXPIRED_LICENSE)
            {
                szRet = "Expired license.";
            }
            else if (dwResult == NBioScan.Error.INVALID_CAPTURE_QUALITY)
            {
                szRet = "Invalid capture quality.";
            }
            else if (dwResult == NBioScan.Error.INVALID_STRUCT_TYPE)
            {
                szRet = "Invalid struct type.";
            }
            else if (dwResult == NBioScan.Error.INVALID_DEFAULT_TIMEOUT)
            {
                szRet = "Invalid timeout value.";
            }
            else if (dwResult == NBioScan.Error.FUNCTION_FAIL)
            {
                szRet = "Function failed.";
            }
            else if (dwResult == NBioScan.Error.INVALID_TEMPLATE_TYPE)
            {
                szRet = "Invalid template type.";
            }
            else if (dwResult == NBioScan.Error.INVALID_CPATURE_OPTION)
            {
                szRet = "Invalid capture option.";
            }
            else if (dwResult == NBioScan.Error.DEVICE_ALREADY_OPENED)
            {
                szRet = "Device already opened.";
            }
            else if (dwResult == NBioScan.Error.DEVICE_OPEN_FAIL)
            {
                szRet = "Device open failed.";
            }
            else if (dwResult == NBioScan.Error.INVALID_DEVICE_ID)
            {
                szRet = "Invalid device ID.";
            }
            else if (dwResult == NBioScan.Error.WRONG_DEVICE_ID)
            {
                szRet = "Wrong device ID.";
            }
            else if (dwResult == NBioScan.Error.DEVICE_INIT_FAIL)
            {
                szRet = "Device init failed.";
            }
            else if (dwResult == NBioScan.Error.GET_DEVICE_INFO)
            {
                szRet = "Fail to get device info.";
            }
            else if (dwResult == NBioScan.Error.DEVICE_BRIGHTNESS)
            {
                szRet = "Invalid Brightness value.";
            }
            else if (dwResult == NBioScan.Error.DEVICE_CONTRAST)
            {
                szRet = "Invalid Contrast value.";
            }
            else if (dwResult == NBioScan.Error.NOT_SUPPORT_DEVICEIOCONTROL)
            {
                szRet = "Not support device control.";
            }
            else if (dwResult == NBioScan.Error.NOT_SUPPORT_AUTOON)
            {
                szRet = "Not support auto on";
            }
            else if (dwResult == NBioScan.Error.SET_CALLBACK)
            {
                szRet = "Fail to set callback.";
            }
            else
            {
                // Unsigned formatting gives plain decimal digits with no sign, so the largest
                // possible code, 4294967295, yields "Error[4294967295]" rather than a negative
                // number.
                szRet = "Error[" + dwResult.ToString() + "]";
            }

            // The result is never null or empty: each path ends with one of the fixed strings or
            // the Error[n] form, so callers can assign it straight to a Text property or a message
            // box.
            return szRet;
        }
    }
}

using System;
using NITGEN.SDK.NBioScan;

namespace NBioScanSample
{
    public class Message
    {
        /// <summary>
        /// Maps SDK result codes to text. Codes not listed fall back to "Error[n]", so 261 gives
        /// "Error[261]" and 0 gives "Error[0]"; callers only pass nonzero results.
        /// </summary>
        public string ErrorMessage(UInt32 dwResult)
        {
            string szRet = "";

            // Each code appears once, so the order of the tests does not change the result.
            if (dwResult == 268)
            {
                szRet = "Capture Timeout.";
            }
            else if (dwResult == 271)
            {
                szRet = "A finger is on a sensor.";
            }
            else if (dwResult == 272)
            {
                szRet = "Cleaning a sensor.";
            }
            else if (dwResult == 270)
            {
                szRet = "Capture failed.";
            }
            else if (dwResult == 269)
            {
                szRet = "Lost device.";
            }
            else if (dwResult == 2)
            {
                szRet = "Invalid parameter.";
            }
            else if (dwResult == 3)
            {
                szRet = "Out of memory.";
            }
            else if (dwResult == 4)
            {
                szRet = "Invalid license.";
            }
            else if (dwResult == 5)
            {
                szRet = "Expired license.";
            }
            else if (dwResult == 8)
            {
                szRet = "Invalid capture quality.";
            }
            else if (dwResult == 6)
            {
                szRet = "Invalid struct type.";
            }
            else if (dwResult == 7)
            {
                szRet = "Invalid timeout value.";
            }
            else if (dwResult == 9)
            {
                szRet = "Function failed.";
            }
            else if (dwResult == 26)
            {
                szRet = "Invalid template type.";
            }
            else if (dwResult == 27)
            {
                szRet = "Invalid capture option.";
            }
            else if (dwResult == 257)
            {
                szRet = "Device already opened.";
            }
            else if (dwResult == 256)
            {
                szRet = "Device open failed.";
            }
            else if (dwResult == 258)
            {
                szRet = "Invalid device ID.";
            }
            else if (dwResult == 259)
            {
                szRet = "Wrong device ID.";
            }
            else if (dwResult == 260)
            {
                szRet = "Device init failed.";
            }
            else if (dwResult == 262)
            {
                szRet = "Fail to get device info.";
            }
            else if (dwResult == 263)
            {
                szRet = "Invalid Brightness value.";
            }
            else if (dwResult == 264)
            {
                szRet = "Invalid Contrast value.";
            }
            else if (dwResult == 265)
            {
                szRet = "Not support device control.";
            }
            else if (dwResult == 266)
            {
                szRet = "Not support auto on";
            }
            else if (dwResult == 267)
            {
                szRet = "Fail to set callback.";
            }
            else
            {
                szRet = "Error[" + dwResult.ToString() + "]";
            }

            return szRet;
        }
    }
}

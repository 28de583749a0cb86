using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace RPCommonRibbon_ProjectAddin
{
    public partial class RPRibbonActions
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        //=================================================================================================
        // Function Name: GetRegistryKeyBoth
        //=================================================================================================
        static string GetRegistryKeyBoth(string strSection)
        {
            // The same keys as the desktop program and RiskyProjectAV use; m_bProf picks the product.
            return string.Format(@"Software\Cydetra\RiskyProject {0} 7\{1}", m_bProf ? "Pro" : "Lite", strSection);
        }

        //=================================================================================================
        // Function Name: GetInputStringBoth
        //=================================================================================================
        public static string GetInputStringBoth(string strSection, string strKey, string strDefault)
        {
            string strResult = strDefault;
            // Each key is closed after use, so the next read sees what the other programs wrote.
            RegistryKey resultKey = Registry.CurrentUser.OpenSubKey(GetRegistryKeyBoth(strSection));
            if (resultKey != null)
            {
                if (resultKey.GetValue(strKey) != null)
                    strResult = resultKey.GetValue(strKey).ToString();
                resultKey.Close();
            }
            return strResult;
        }

        //=================================================================================================
        // Function Name: SetInputStringBoth
        //=================================================================================================
        public static void SetInputStringBoth(string strKey, string strInputValue)
        {
            RegistryKey resultKey = Registry.CurrentUser.CreateSubKey(GetRegistryKeyBoth("Settings"));
            if (resultKey != null)
            {
                resultKey.SetValue(strKey, strInputValue);
                resultKey.Close();
            }
        }

        // The desktop program stores its full path as Path when it runs; "" until it has run once.
        public static string GetRiskyProjectPathBoth()
        {
            return GetInputStringBoth("Settings", "Path", "");
        }

        public static bool IsRiskyProjectRunning()
        {
            return Process.GetProcessesByName("RiskyProject").Length > 0;
        }

        // Export records are comma-separated, so each comma in a value is coded as "%002C".
        public static string GenerateNameString(string str)
        {
            return str.Replace(",", "%002C");
        }

        // Example: 8/31/2014 8:0:0, without padding.
        public static string GenerateTimeString(DateTime dt)
        {
            return dt.ToString("M/d/yyyy H:m:s", CultureInfo.InvariantCulture);
        }

        // Picks up the desktop program's answer to ShowInputDistrib and applies it to the selection.
        static void timer_Tick(object sender, EventArgs e)
        {
            string strDuration = GetInputStringBoth("Settings", "OutputDuration", "");
            string strCost = GetInputStringBoth("Settings", "OutputCost", "");
            if (strDuration != "")
            {
                timer1.Stop();
                SetInputDistrib(MSProjectApp, strDuration, false);
            }
            else if (strCost != "")
            {
                timer1.Stop();
                SetInputDistrib(MSProjectApp, strCost, true);
            }
        }
    }

    // Field 6 of a distribution string: its type.
    public enum STDistribFlag
    {
        stscale_linear = 2, // triangle
        stscale_custom = 6
    }

    // Lets a window handle own a form.
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }
}

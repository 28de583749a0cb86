/*
 * Rewrites one of a Project task's ten custom duration fields in place: it reads the field, turns
 * it into a double, runs it through ConvertDuration and writes the resulting string back. Before
 * the switch, it checks the task's displayed Duration text for an elapsed marker taken from
 * settings and passes that flag to ConvertDuration. The return value reports success. Any
 * exception in the chosen field's read, convert or write step shows a read-only message box and
 * returns false.
 */
using Microsoft.Office.Interop.MSProject;
using System;
using System.Windows.Forms;

namespace RPCommonRibbon_ProjectAddin
{
    public partial class RPRibbonActions
    {
        /// <summary>
        /// nDurField picks Duration1 to Duration10. nLowHighML only picks the wording of the error
        /// title. Returns false only when the selected field's read, convert or write step throws.
        /// </summary>
        public static bool CheckDurationField(Task task, int nDurField, int nLowHighML)
        {
            string sErrorTitle = "Error in field mapping";
            // A value of 1 means LOW and 2 means HIGH. Every other value, including 0 or 3, gets
            // the Most Likely title.
            if (nLowHighML == 1)
                sErrorTitle = "Error in LOW duration field";
            else if (nLowHighML == 2)
                sErrorTitle = "Error in HIGH duration field";
            else
                sErrorTitle = "Error in Most Likely duration field";
            // Stays false unless the elapsed marker is found, so a failed settings lookup or field
            // read counts as a non-elapsed duration.
            bool bElapsed = false;
            try
            {
                // Reads key MapMSProjectElapsed from the Settings section, with " e" passed as the
                // third argument.
                string sElapsed = GetInputStringBoth("Settings", "MapMSProjectElapsed", " e");
                // The marker is looked for in the task's main Duration text, not in the custom
                // field being rewritten. For example, text containing " e" sets the flag when the
                // setting resolves to " e".
                if (task.GetField(PjField.pjTaskDuration).IndexOf(sElapsed) >= 0)
                    bElapsed = true;
            }
            catch { }
            // {0} receives the quoted field name, such as 'duration1'. The same text is shown
            // whatever exception occurred.
            string sCatchMessage = "Field {0} is read only.\nPlease map duration to another field\nor update custom fields";
            // Each case repeats one pattern for its field. A value outside 1 to 10 matches no
            // case, changes nothing and falls through to return true.
            switch (nDurField)
            {
                case 1:
                    try
                    {
                        string sDurationNumeric = ConvertDuration(Convert.ToDouble(task.Duration1), bElapsed);
                        // The field is overwritten with the converted string. For example, with
                        // nDurField 1 and bElapsed true, Duration1's number goes through
                        // ConvertDuration(value, true) and its result is stored back.
                        task.Duration1 = sDurationNumeric;
                    }
                    catch
                    {
                        // The message box blocks until dismissed, then the method stops without
                        // touching any other field.
                        MessageBox.Show(String.Format(sCatchMessage, "'duration1'"), sErrorTitle);
                        return false;

                    }
                    break;
                case 2:
                    try
                    {
                        string sDurationNumeric = ConvertDuration(Convert.ToDouble(task.Duration2), bElapsed);
                        task.Duration2 = sDurationNumeric;
                    }
                    catch
                    {
                        MessageBox.Show(String.Format(sCatchMessage, "'duration2'"), sErrorTitle);
                        return false;
                    }
                    break;
                case 3:
                    try
                    {
                        string sDurationNumeric = ConvertDuration(Convert.ToDouble(task.Duration3), bElapsed);
                        task.Duration3 = sDurationNumeric;
                    }
                    catch
                    {
                        MessageBox.Show(String.Format(sCatchMessage, "'duration3'"), sErrorTitle);
                        return false;
                    }
                    break;
                case 4:
                    try
                    {
                        string sDurationNumeric = ConvertDuration(Convert.ToDouble(task.Duration4), bElapsed);
                        task.Duration4 = sDurationNumeric;
                    }
                    catch
                    {
                        MessageBox.Show(String.Format(sCatchMessage, "'duration4'"), sErrorTitle);
                        return false;
                    }
                    break;
                case 5:
                    try
                    {
                        string sDurationNumeric = ConvertDuration(Convert.ToDouble(task.Duration5), bElapsed);
                        task.Duration5 = sDurationNumeric;
                    }
                    catch
                    {
                        MessageBox.Show(String.Format(sCatchMessage, "'duration5'"), sErrorTitle);
                        return false;
                    }
                    break;
                case 6:
                    try
                    {
                        string sDurationNumeric = ConvertDuration(Convert.ToDouble(task.Duration6), bElapsed);
                        task.Duration6 = sDurationNumeric;
                    }
                    catch
                    {
                        MessageBox.Show(String.Format(sCatchMessage, "'duration6'"), sErrorTitle);
                        return false;
                    }
                    break;
                case 7:
                    try
                    {
                        string sDurationNumeric = ConvertDuration(Convert.ToDouble(task.Duration7), bElapsed);
                        task.Duration7 = sDurationNumeric;
                    }
                    catch
                    {
                        MessageBox.Show(String.Format(sCatchMessage, "'duration7'"), sErrorTitle);
                        return false;
                    }
                    break;
                case 8:
                    try
                    {
                        string sDurationNumeric = ConvertDuration(Convert.ToDouble(task.Duration8), bElapsed);
                        task.Duration8 = sDurationNumeric;
                    }
                    catch
                    {
                        MessageBox.Show(String.Format(sCatchMessage, "'duration8'"), sErrorTitle);
                        return false;
                    }
                    break;
                case 9:
                    try
                    {
                        string sDurationNumeric = ConvertDuration(Convert.ToDouble(task.Duration9), bElapsed);
                        task.Duration9 = sDurationNumeric;
                    }
                    catch
                    {
                        MessageBox.Show(String.Format(sCatchMessage, "'duration9'"), sErrorTitle);
                        return false;
                    }
                    break;
                // Duration10 is the highest field handled. Any larger number is ignored by the
                // switch.
                case 10:
                    try
                    {
                        string sDurationNumeric = ConvertDuration(Convert.ToDouble(task.Duration10), bElapsed);
                        task.Duration10 = sDurationNumeric;
                    }
                    catch
                    {
                        MessageBox.Show(String.Format(sCatchMessage, "'duration10'"), sErrorTitle);
                        return false;
                    }
                    break;
            }
            // Reached after a successful rewrite or when nDurField matched no case.
            return true;
        }
    }
}

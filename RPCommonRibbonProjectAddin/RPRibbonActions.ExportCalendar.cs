/*
 * Writes one Project calendar into a comma-separated text buffer as tagged lines. A "12" header
 * comes first, then a "13" line for each week day and a "14" line for each calendar exception.
 * Failures are caught for each line, so a bad week day or exception is dropped instead of stopping
 * the export. With diagnostics on, each failure adds a location and a message to the two
 * caller-owned lists. Exceptions are walked after the header try block, so they are still written
 * when the header or week days fail.
 */
using System;
using Project = Microsoft.Office.Interop.MSProject;
using System.Linq;
using System.Collections.Specialized;

namespace RPCommonRibbon_ProjectAddin
{
    public partial class RPRibbonActions
    {
        /// <summary>
        /// Every failure path adds exactly one entry to strListWhere and one to strListError, so
        /// both lists grow in step and entries at the same index belong together. strWhere is used
        /// only when the header or week-day stage fails.
        /// </summary>
        public static void ExportXLLCalendar(Project.Calendar calendar, System.Text.StringBuilder sb, string tempFilePathLog, bool bDiagnostics, string strWhere, ref System.Collections.Specialized.StringCollection strListWhere, ref System.Collections.Specialized.StringCollection strListError)
        {

            try
            {
                string tmpCalendarName = GenerateNameString(calendar.Name);
                string tmpCalendarGUID = calendar.Guid;
                int tmpCalendarIndex = calendar.Index;
                // The type field is the calendar index written as a decimal string. For example,
                // index 3 gives "3".
                string tmpTypeCalendar = System.Convert.ToString(tmpCalendarIndex);
                // Stays empty when there is no base calendar, so the header then ends in a
                // trailing comma, as in "12,Name,guid,3,".
                string tmpCalendarBaseGUID = "";

                if (calendar.BaseCalendar != null)
                {
                    tmpCalendarBaseGUID = calendar.BaseCalendar.Guid;
                }
                string tmpStr = "12," + tmpCalendarName + "," + tmpCalendarGUID + "," + tmpTypeCalendar + "," + tmpCalendarBaseGUID;
                sb.AppendLine(tmpStr);

                foreach (Project.WeekDay item in calendar.WeekDays)
                {
                    if (item != null)
                    {
                        try
                        {
                            string tmpIndex = System.Convert.ToString(item.Index);
                            // Each line has the tag, the day index and ten shift values: start and
                            // finish for shifts 1 to 5. The text is built fully before AppendLine,
                            // so a failure part way leaves nothing partial in sb.
                            string tmp = ("13," + tmpIndex + "," + item.Shift1.Start.ToString() + ",");
                            tmp = (tmp + (item.Shift1.Finish.ToString() + ","));
                            tmp = (tmp + (item.Shift2.Start.ToString() + ","));
                            tmp = (tmp + (item.Shift2.Finish.ToString() + ","));
                            tmp = (tmp + (item.Shift3.Start.ToString() + ","));
                            tmp = (tmp + (item.Shift3.Finish.ToString() + ","));
                            tmp = (tmp + (item.Shift4.Start.ToString() + ","));
                            tmp = (tmp + (item.Shift4.Finish.ToString() + ","));
                            tmp = (tmp + (item.Shift5.Start.ToString() + ","));
                            tmp = (tmp + (item.Shift5.Finish.ToString()));
                            sb.AppendLine(tmp);
                        }
                        catch
                        {
                            // A failed week day is logged against the calendar name rather than
                            // strWhere, and the loop goes on with the next day.
                            if (bDiagnostics)
                            {
                                strListWhere.Add("Calendar " + tmpCalendarName);
                                strListError.Add("Critical error in calendars. Please review calendar shifts");
                            }
                        }
                    }
                }

            }
            catch
            {
                if (bDiagnostics)
                {
                    // An empty strWhere falls back to a fixed label, so the location entry is
                    // never blank.
                    if (strWhere == "")
                    {
                        strListWhere.Add("Unknown Calendar");
                    }
                    else
                    {
                        strListWhere.Add(strWhere);
                    }

                    strListError.Add("Critical error in calendars. Please review your calendar data");
                }
            }

            // This loop sits outside the header try, so it runs even when the header or week days
            // failed.
            foreach (Project.Exception item in calendar.Exceptions)
            {
                if (item != null)
                {
                    try
                    {
                        // Start and Finish are cast to DateTime. A value that is not a date throws
                        // here and drops the whole exception line.
                        String exceptionStart = GenerateTimeString((DateTime)item.Start);
                        String exceptionFinish = GenerateTimeString((DateTime)item.Finish);
                        String strType = item.Type.ToString();
                        String strDaysOfWeek = System.Convert.ToString(item.DaysOfWeek);
                        String strOccurrences = System.Convert.ToString(item.Occurrences);
                        String strPeriod = System.Convert.ToString(item.Period);
                        String strMonth = item.Month.ToString();
                        String strMonthDay = System.Convert.ToString(item.MonthDay);
                        String strMonthPosition = item.MonthPosition.ToString();
                        String strMonthItem = item.MonthItem.ToString();
                        // The field order differs from the order the values were read above.
                        // DaysOfWeek is written after MonthPosition and before MonthItem, and the
                        // dates follow. Any reader of this format must use this order.
                        string strEntity = ("14," + strType + "," + strOccurrences + "," + strPeriod + "," + strMonth + "," + strMonthDay + "," + strMonthPosition + "," + strDaysOfWeek + "," + strMonthItem + "," + exceptionStart + "," + exceptionFinish + ",");
                        strEntity = (strEntity + (item.Shift1.Start.ToString() + ","));
                        strEntity = (strEntity + (item.Shift1.Finish.ToString() + ","));
                        strEntity = (strEntity + (item.Shift2.Start.ToString() + ","));
                        strEntity = (strEntity + (item.Shift2.Finish.ToString() + ","));
                        strEntity = (strEntity + (item.Shift3.Start.ToString() + ","));
                        strEntity = (strEntity + (item.Shift3.Finish.ToString() + ","));
                        strEntity = (strEntity + (item.Shift4.Start.ToString() + ","));
                        strEntity = (strEntity + (item.Shift4.Finish.ToString() + ","));
                        strEntity = (strEntity + (item.Shift5.Start.ToString() + ","));
                        strEntity = (strEntity + (item.Shift5.Finish.ToString()));
                        sb.AppendLine(strEntity);
                    }
                    catch
                    {
                        if (bDiagnostics)
                        {
                            // The name is computed again here because tmpCalendarName is scoped to
                            // the earlier try block.
                            string strName = GenerateNameString(calendar.Name);
                            strListWhere.Add("Calendar " + strName);
                            strListError.Add("Critical error in calendars. Please review calendar exceptions");
                        }
                    }
                }
            }
        }
    }
}

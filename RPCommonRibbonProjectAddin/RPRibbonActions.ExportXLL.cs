/*
 * Reads the active MS Project schedule through COM interop and builds one text export in memory,
 * one comma-separated record per line, each line led by a numeric record code. ExportXLL sets
 * calculation to manual while it reads. It writes a header, a project record and a
 * default-attribute record, then passes the shared StringBuilder to the calendar and resource
 * helpers. It then walks each non-null task, appending that task's record 1 followed by optional
 * progress, cost, custom-field, distribution, note, dependency and assignment records. Integer
 * settings read through GetInputStringBoth turn groups of records on when they are 0, and in
 * diagnostics mode problems are collected in the paired strListWhere and strListError lists while
 * no file is written. Otherwise the text goes to tempFilePath unless it matches the copy cached in
 * m_sb by the last non-diagnostic run, and the method returns whether it treated the data as
 * changed.
 */
using System;
using System.Text; // For StringBuilder
using System.IO; // For file reading/writing
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using MSProject = Microsoft.Office.Interop.MSProject;
using Microsoft.Office.Interop.MSProject;

// MSDN for Trigger
// http://office.microsoft.com/en-us/project-help/project-event-programming-an-overview-HA010864809.aspx
// MSDN for RibbonX
// http://msdn.microsoft.com/en-us/library/ee692170.aspx 
namespace RPCommonRibbon_ProjectAddin
{
    // This class handles uplod, open in addin, run addin, upload, and help
    // Note that these subs are called by the RPRibbon.cs which acts as the Ribbon handler
    // RPRibbonActions contains a "double" version of every sub that can be called from the
    // RiskyProject-MSProject at runtime, or from a "faked" Ribbon from the RWCLI, which is a
    // VBA macro in MSProject. RPRibbonActions contains the code for running the executable
    public partial class RPRibbonActions
    {
        // Export the MSProject data to the XLL
        public static bool ExportXLL(string tempFilePath, string tempFilePathTmp, string tempFilePathLog, Microsoft.Office.Interop.MSProject.Application projApp, bool bDiagnostics, ref System.Collections.Specialized.StringCollection strListWhere, ref System.Collections.Specialized.StringCollection strListError)
        {
            // The user's calculation mode is saved in inCalculation and restored after the task
            // walk, just before the file is written. While calculation is manual, MS Project does
            // not recompute the schedule between the many property reads below, so every read sees
            // the same schedule. Exceptions raised inside the large try are all caught, so the
            // restore is reached for any failure thrown there.
            Microsoft.Office.Interop.MSProject.PjCalculation inCalculation = projApp.Calculation;
            projApp.Calculation = PjCalculation.pjManual;

            MSProject.Project prjIn = projApp.ActiveProject;
            // The progress maximum is one step per task plus four fixed steps: the project record,
            // the default-attribute record, the calendars and the resources each add one
            // Increment. For a schedule of 1,200 tasks the maximum is 1,204.
            int nDividerProgress = (int)prjIn.Tasks.Count + 4;

            m_rpProgress.SetMaximum(nDividerProgress);
            m_rpProgress.Text = "Export data to RiskyProject";
            // The progress window is shown only when there are more than 500 steps. Every
            // Increment and the final Hide below repeat this same test, so small schedules export
            // without any progress window at all.
            if (nDividerProgress > 500)
            {
                // The window handle is found by its window class name, wrapped, and passed to Show
                // as the owner, so the progress window opens as a child of that top-level window.
                IntPtr hWnd = FindWindow("JWinproj-WhimperMainClass", null);
                m_rpProgress.Show(new WindowWrapper(hWnd));
                m_rpProgress.Invalidate();
            }

            // Elapsed Duration.
            string pjElapsed = GetInputStringBoth("Settings", "MapMSProjectElapsed", " e");

            // sb gathers the complete export in memory. Nothing reaches disk until the walk ends,
            // and the final text is compared with the cached m_sb before writing. strListWIDs
            // holds WBS-plus-project keys and is used only by the duplicate-WBS diagnostic.
            // changed becomes the return value.
            StringBuilder sb = new StringBuilder();
            StringCollection strListWIDs = new StringCollection();
            bool changed = false;

            // The outer try covers the whole export. A failure that no inner handler catches ends
            // the walk here, but the lines already in sb are kept. The code after the catch still
            // restores calculation and, outside diagnostics, can write that partial text.
            try
            {
                // The header line comes first, before the project record and every other record.
                sb.AppendLine("XL01");

                // Each project-level value starts from a default string and keeps that default
                // when reading or formatting the property throws, so one unreadable property does
                // not stop the export.
                string strSystemDay = "pjDay";
                try
                {
                    // Casting to the PjUnit enum and calling ToString gives the member name, such
                    // as pjDay. A value that is not a defined member would come out as its number
                    // instead.
                    strSystemDay = ((Microsoft.Office.Interop.MSProject.PjUnit)prjIn.DefaultDurationUnits).ToString();
                }
                catch
                {
                    strSystemDay = "pjDay";
                }

                string strSystemHour = "pjHour";
                try
                {
                    // The default work unit is read the same way and becomes the fourth field of
                    // record 3, after the project start.
                    strSystemHour = ((Microsoft.Office.Interop.MSProject.PjUnit)prjIn.DefaultWorkUnits).ToString();
                }
                catch
                {
                    strSystemHour = "pjHour";
                }

                string strHoursPerDay = "8";
                try
                {
                    // HoursPerDay, DaysPerMonth and HoursPerWeek are converted to text and passed
                    // through GenerateNameString. The literals 8, 20 and 40 are written only when
                    // that conversion throws.
                    strHoursPerDay = GenerateNameString((prjIn.HoursPerDay).ToString());
                }
                catch
                {
                    strHoursPerDay = "8";
                }

                string strDaysPerMonth = "20";
                try
                {
                    strDaysPerMonth = GenerateNameString((prjIn.DaysPerMonth).ToString());
                }
                catch
                {
                    strDaysPerMonth = "20";
                }

                string strHoursPerWeek = "40";
                try
                {
                    strHoursPerWeek = GenerateNameString((prjIn.HoursPerWeek).ToString());
                }
                catch
                {
                    strHoursPerWeek = "40";
                }

                string strAuthor = "";
                // A null Author, Title or Company leaves its field empty. The field keeps its
                // position, so record 3 then shows two commas in a row there.
                if (prjIn.Author != null)
                {
                    strAuthor = GenerateNameString(prjIn.Author.ToString());
                }

                string strTitle = "";
                if (prjIn.Title != null)
                {
                    strTitle = GenerateNameString(prjIn.Title.ToString());
                }

                string strCompany = "";
                if (prjIn.Company != null)
                {
                    strCompany = GenerateNameString(prjIn.Company.ToString());
                }

                string strCurrencyDigits = "2";
                try
                {
                    // The currency digit count is cast to short before ToString, so it is written
                    // as a plain integer such as 2.
                    strCurrencyDigits = ((short)prjIn.CurrencyDigits).ToString();
                }
                catch
                {
                    strCurrencyDigits = "2";
                }

                string strCurrencySymbol = "$";
                try
                {
                    strCurrencySymbol = GenerateNameString((prjIn.CurrencySymbol).ToString());
                }
                catch
                {
                    strCurrencySymbol = "$";
                }

                string strCurrencyPosition = "pjBefore";
                try
                {
                    // The PjPlacement member name is written, in the same form as the pjBefore
                    // fallback text.
                    strCurrencyPosition = ((Microsoft.Office.Interop.MSProject.PjPlacement)prjIn.CurrencySymbolPosition).ToString();
                }
                catch
                {
                    strCurrencyPosition = "pjBefore";
                }

                // The active project's calendar GUID in strCalendar is used in two places: it is
                // written into record 3, and it is compared in the task loop to decide whether a
                // task without its own calendar inherits its parent project's calendar. The
                // literal GUID is used only when the calendar cannot be read.
                string strCalendar = "3F96F079-E9DB-45DF-9E34-E50EDD118521";
                try
                {
                    strCalendar = prjIn.Calendar.Guid.ToString();
                }
                catch
                {
                    strCalendar = "3F96F079-E9DB-45DF-9E34-E50EDD118521";
                }

                // Get Map Settings
                int nMapDistribCost = Convert.ToInt32(GetInputStringBoth("Settings", "MapDistribCost", "11"));
                // Each Map setting is parsed with Convert.ToInt32 inside the outer try. A
                // non-numeric setting therefore throws to the outer catch before record 3 is
                // appended, and sb then holds only the header line. MapDistribDur and
                // MapDistribCost are passed to GetTextField. In all the other Map settings, 0
                // turns on a group of records: costs, resources, deadlines, custom fields and
                // notes.
                int nMapDistribDur = Convert.ToInt32(GetInputStringBoth("Settings", "MapDistribDur", "10"));
                int nMapCost = Convert.ToInt32(GetInputStringBoth("Settings", "MapCost", "0"));
                int nMapResources = Convert.ToInt32(GetInputStringBoth("Settings", "MapResources", "0"));
                int nMapDeadline = Convert.ToInt32(GetInputStringBoth("Settings", "MapDeadline", "0"));
                int nMapCustom = Convert.ToInt32(GetInputStringBoth("Settings", "MapCustom", "0"));
                int nMapDone = Convert.ToInt32(GetInputStringBoth("Settings", "MapDone", "0"));

                string strProjectStart = "8/31/2014 8:0:0";
                try
                {
                    // Start and status dates are formatted by GenerateTimeString. The fallback
                    // strings are used when the property cannot be cast to DateTime.
                    strProjectStart = GenerateTimeString((DateTime)prjIn.ProjectStart);
                }
                catch
                {
                    strProjectStart = "8/31/2014 8:0:0";
                }

                string strStatusDate = "1/1/1980 0:0:0";
                try
                {
                    // If StatusDate holds non-date text, such as the NA this method treats as an
                    // unset date elsewhere, the cast to DateTime throws and the fallback text is
                    // written.
                    strStatusDate = GenerateTimeString((DateTime)prjIn.StatusDate);
                }
                catch
                {
                    strStatusDate = "1/1/1980 0:0:0";
                }

                string strSubProjectCount = "0";
                try
                {
                    // Subprojects.Count gives the number of inserted projects, and 0 is written if
                    // the collection cannot be read.
                    strSubProjectCount = (prjIn.Subprojects.Count).ToString();
                }
                catch
                {
                    strSubProjectCount = "0";
                }

                // Record 3 has the code followed by fifteen fields in fixed order: duration unit,
                // project start, work unit, hours per day, days per month, hours per week, author,
                // title, company, currency digits, currency symbol, currency position, calendar
                // GUID, subproject count and status date. The fields are joined with bare commas,
                // so a field's meaning comes only from its position.
                string strEntity = "3" + "," + strSystemDay + "," + strProjectStart + "," + strSystemHour +  "," +
                                   strHoursPerDay + "," + strDaysPerMonth + "," + strHoursPerWeek + "," +
                                   strAuthor + "," + strTitle + "," + strCompany + "," + strCurrencyDigits + "," +
                                   strCurrencySymbol + "," + strCurrencyPosition + "," + strCalendar + "," + strSubProjectCount + ","
                                   + strStatusDate;

                // Record 3 is appended only after every project field and every Map setting has
                // been resolved. A settings parse failure above therefore leaves record 3 out
                // entirely rather than half-written.
                sb.AppendLine(strEntity);

                // This is the first of the four fixed progress steps counted into the maximum.
                if (nDividerProgress > 500)
                {
                    m_rpProgress.Increment();
                }

                // Set default task attribute values.
                string strDefEffDVRStr;
                string strDefTaskStr;
                string strDefFixedCostAccrueStr;
                string strResourceStandardRate;
                string strDefTaskCurrOnStr;
                string strCalcCostsStr;
                // All six defaults share one try. If any read throws, the values already read are
                // dropped and the fixed fallback record below is written instead, so record 15 has
                // seven items in both branches.
                try
                {
                    // A bool's ToString gives True or False, with the same capitalization as the
                    // fallback record.
                    strDefEffDVRStr = ((bool)prjIn.DefaultEffortDriven).ToString();
                    strDefTaskStr = ((PjTaskFixedType)prjIn.DefaultTaskType).ToString();
                    strDefFixedCostAccrueStr = ((PjAccrueAt)prjIn.DefaultFixedCostAccrual).ToString();
                    strResourceStandardRate = GenerateNameString((prjIn.DefaultResourceStandardRate).ToString());
                    strDefTaskCurrOnStr = ((bool)prjIn.StartOnCurrentDate).ToString();
                    strCalcCostsStr = ((bool)prjIn.AutoCalcCosts).ToString();
                    strEntity = "15" + "," + strDefEffDVRStr + "," + strDefTaskStr + "," + strDefFixedCostAccrueStr + ","
                        + strResourceStandardRate + "," + strDefTaskCurrOnStr + "," + strCalcCostsStr;
                    sb.AppendLine(strEntity);
                }
                catch
                {
                    // The fallback record lists effort-driven, task type, fixed-cost accrual,
                    // standard rate, start-on-current-date and auto-calculate costs in the same
                    // order as the record read from the project.
                    strEntity = "15" + "," + "False" + "," + "pjFixedUnits" + "," + "pjStart" + "," + "$0.00/h" + "," + "False" + "," + "True";
                    sb.AppendLine(strEntity);
                }

                if (nDividerProgress > 500)
                {
                    m_rpProgress.Increment();
                }

                // Export the calendar.
                StringCollection strListCalendars = new StringCollection();

                // Get all calendars.
                try
                {
                    // The calendar helper appends its lines to the same sb, so calendar records
                    // sit between record 15 and the resource and task records. strListCalendars is
                    // created fresh just before this call. If the helper throws, a diagnostic is
                    // logged and the export continues without this progress step, so the bar can
                    // end one step short.
                    ExportXLLAllCalendars(prjIn, sb, strListCalendars, tempFilePathLog, bDiagnostics, ref strListWhere, ref strListError);
                    if (nDividerProgress > 500)
                    {
                        m_rpProgress.Increment();
                    }
                }
                catch
                {
                    // The diagnostic lists are filled only when bDiagnostics is true. Every
                    // strListWhere entry in this method is followed by its strListError entry,
                    // which keeps the two lists index-aligned.
                    if (bDiagnostics == true)
                    {
                        strListWhere.Add("Unknown");
                        strListError.Add("Critical error in calendars");
                    }
                }

                // Export the resources.
                StringCollection strListResources = new StringCollection();
                // Resources are exported only when MapResources is 0. The same setting also
                // controls task Work in record 1 and the assignment records 11, so assignment
                // records are written only in runs that also attempt the resource export.
                if (nMapResources == 0)
                {
                    // Get all resources.
                    try
                    {
                        ExportXLLAllResources(prjIn, sb, strListResources, tempFilePathLog, bDiagnostics, ref strListWhere, ref strListError);
                        if (nDividerProgress > 500)
                        {
                            m_rpProgress.Increment();
                        }
                    }
                    catch
                    {
                        if (bDiagnostics == true)
                        {
                            strListWhere.Add("Unknown");
                            strListError.Add("Critical error in resources");
                        }
                    }

                }

                // Find all the real tasks by Walking the task tree
                int nTask = 0;
                // Task progress is added in batches. A total of 501 to 999 steps uses batches of
                // 8, 1000 to 1999 uses 16, 2000 to 3999 uses 64, and anything else uses 128,
                // including totals of 500 or fewer that show no bar. The starting value of 10 is
                // replaced by one of these branches. For 1,204 steps the batch is 16.
                int nTaskDivider = 10;
                if (nDividerProgress > 500 && nDividerProgress < 1000)
                {
                    nTaskDivider = 8;
                }
                else if (nDividerProgress >= 1000 && nDividerProgress < 2000)
                {
                    nTaskDivider = 16;
                }
                else if (nDividerProgress >= 2000 && nDividerProgress < 4000)
                {
                    nTaskDivider = 64;
                }
                else
                {
                    nTaskDivider = 128;
                }

                // Null entries in Tasks are skipped before nTask is incremented, so nTask counts
                // only real tasks. It appears in diagnostic locations next to the unique ID.
                foreach (MSProject.Task tskIn in prjIn.Tasks)
                {
                    if (tskIn != null)
                    {
                        nTask++;
                        // nRemainder is 0 on every nTaskDivider-th task, and the bar then advances
                        // by the whole batch. With 1,200 tasks and a batch of 16, the bar advances
                        // 75 times and covers all 1,200 steps. Tasks after the last full batch add
                        // no progress.
                        int nRemainder = nTask % nTaskDivider;
                        if (nDividerProgress > 500)
                        {
                            if (nRemainder == 0)
                            {
                                m_rpProgress.Increment(nTaskDivider);
                            }
                        }

                        // Each task has its own try, so a failure skips only the rest of that
                        // task's records and the loop moves on. Records already appended for the
                        // task, such as record 1, stay in sb, and the diagnostic text points at
                        // both this task and the next one.
                        try
                        {
                            // Normal task fields.
                            string strName = GenerateNameString(tskIn.Name);
                            // The task's Parent is cast to Project. It supplies the calendar used
                            // when the task has none of its own, and the FullName written as the
                            // task's project field. A failed cast goes to the per-task catch and
                            // skips the whole task.
                            MSProject.Project prjParent = (MSProject.Project)tskIn.Parent;

                            // Both the ID and the UniqueID are written into record 1. Most
                            // diagnostics cite the UniqueID, with either the ID or the running
                            // task count beside it.
                            string strTaskID = (tskIn.ID).ToString();
                            string strUniqueID = (tskIn.UniqueID).ToString();

                            // Duration and RemainingDuration are written as the text of the raw
                            // property values, passed through GenerateNameString. The elapsed flag
                            // below is taken separately, from the displayed duration text.
                            string strDuration = GenerateNameString((tskIn.Duration).ToString());
                            string strRemainingDuration = GenerateNameString((tskIn.RemainingDuration).ToString());

                            string strDurationIsElapsed = "FALSE";
                            try
                            {
                                // A duration counts as elapsed when the displayed duration text
                                // contains the elapsed suffix. Any failure leaves it FALSE.
                                if (tskIn.GetField(PjField.pjTaskDuration).IndexOf(pjElapsed) >= 0)
                                {
                                    strDurationIsElapsed = "TRUE";
                                }
                            }
                            catch
                            {
                            }

                            // A task counts as split when it has more than one split part. A read
                            // failure leaves the flag FALSE.
                            string strSplitParts = "FALSE";
                            try
                            {
                                if (tskIn.SplitParts.Count > 1)
                                {
                                    strSplitParts = "TRUE";
                                }
                            }
                            catch
                            {
                            }

                            // isSummary is kept because the no-dependency diagnostic later leaves
                            // summary tasks out.
                            string strSum = "0";
                            bool isSummary = tskIn.Summary;
                            if (isSummary)
                            {
                                strSum = "1";
                            }

                            string strOutLvl = ((short)tskIn.OutlineLevel).ToString();
                            // The effort-driven, summary, milestone and manual flags are written
                            // as 0 or 1. The elapsed and split flags use TRUE or FALSE, and
                            // IgnoreResourceCalendar uses bool's True or False. The reader must
                            // accept each form at its own position.
                            string strEffDvrn = "0";
                            if (tskIn.EffortDriven)
                            {
                                strEffDvrn = "1";
                            }

                            // The task type is written as its PjTaskFixedType member name, the
                            // same form as the default task type in record 15.
                            string strTaskType = ((PjTaskFixedType)tskIn.Type).ToString();

                            // Start is kept as a DateTime for the finish-to-start check in the
                            // dependency loop. A Start that cannot be cast throws to the per-task
                            // catch, and then no record 1 is written for the task.
                            DateTime dateStart = (DateTime)tskIn.Start;
                            string strStart = GenerateTimeString(dateStart);
                            string strEnd = GenerateTimeString((DateTime)tskIn.Finish);

                            // When a task has no constraint date, its record carries NA for the
                            // date and 0 for the type. The type is read only when a date exists.
                            string strConstraintType = "0";
                            string strConstraint = "NA";
                            string strConstraintOrig = "NA";
                            try
                            {
                                strConstraintOrig = (tskIn.ConstraintDate).ToString();
                            }
                            catch
                            {
                                strConstraintOrig = "NA";
                            }

                            // An unset date field reads as the text NA, so the ToString result is
                            // compared with NA before any cast to DateTime is tried. A date that
                            // is present but fails GenerateTimeString still falls back to NA,
                            // while the type already read is kept.
                            if (strConstraintOrig != "NA")
                            {
                                try
                                {
                                    strConstraintType = (tskIn.ConstraintType).ToString();
                                }
                                catch
                                {
                                    strConstraintType = "0";
                                }

                                try
                                {
                                    strConstraint = GenerateTimeString((DateTime)tskIn.ConstraintDate);
                                }
                                catch
                                {
                                    strConstraint = "NA";
                                }
                            }

                            string strMilestoneStr = "0";
                            if (tskIn.Milestone)
                            {
                                strMilestoneStr = "1";
                            }

                            string strManualSchedStr = "0";
                            if (tskIn.Manual)
                            {
                                strManualSchedStr = "1";
                            }

                            // The leveling delay is optional. The empty catch leaves it at 0.
                            string strResLevelDelay = "0";
                            try
                            {
                                strResLevelDelay = GenerateNameString((tskIn.LevelingDelay).ToString());
                            }
                            catch
                            {
                            }

                            // This is the task's own calendar GUID. When it cannot be read, the
                            // literal fallback is written.
                            string strCalendarGuid = "00000000-0000-0000-0000-000000000000";
                            try
                            {
                                strCalendarGuid = tskIn.CalendarGuid.ToString();
                            }
                            catch
                            {
                                strCalendarGuid = "00000000-0000-0000-0000-000000000000";
                            }

                            // IgnoreResourceCalendar is read without a guard, so a failure here
                            // skips the task through the per-task catch.
                            string strIgnoreResCal = (tskIn.IgnoreResourceCalendar).ToString();

                            // Tasks without their own calendar use the calendar of their project.
                            if (tskIn.Calendar == "None" && prjParent != null)
                            {
                                try
                                {
                                    // For a task whose calendar is None, the parent project's
                                    // calendar GUID replaces the task value only when it differs
                                    // from strCalendar, the active project's GUID. So a task from
                                    // an inserted project with a different calendar is written
                                    // with that project's calendar, while a task of the active
                                    // project keeps the value read above. A failure here is
                                    // logged, but the task continues.
                                    string strParentCalendarGuid = prjParent.Calendar.Guid;
                                    if (strCalendar != strParentCalendarGuid)
                                    {
                                        strCalendarGuid = strParentCalendarGuid;
                                    }
                                }
                                catch
                                {
                                    if (bDiagnostics == true)
                                    {
                                        strListWhere.Add("Task " + nTask.ToString() + " UID " + strUniqueID);
                                        strListError.Add("Critical error in calendars. Please review data for this and the next task");
                                    }
                                }
                            }

                            // This variable is declared here but filled only after record 1 is
                            // appended, for use in record 4.
                            string strPercentCompStr = "0";

                            // When MapDeadline is not 0 the deadline field is NA. When it is 0,
                            // the deadline goes through the same NA text test and
                            // GenerateTimeString fallback as the constraint date.
                            string strDeadLine = "NA";
                            if (nMapDeadline == 0)
                            {
                                string strDeadlineOrig = "NA";
                                try
                                {
                                    strDeadlineOrig = (tskIn.Deadline).ToString();
                                }
                                catch
                                {
                                    strDeadlineOrig = "NA";
                                }

                                if (strDeadlineOrig != "NA")
                                {
                                    try
                                    {
                                        strDeadLine = GenerateTimeString((DateTime)tskIn.Deadline);
                                    }
                                    catch
                                    {
                                        strDeadLine = "NA";
                                    }
                                }
                            }

                            // Task units come from Work only when resources are exported.
                            // Otherwise the field stays 0.
                            string strTaskUnits = "0";
                            if (nMapResources == 0)
                            {
                                try
                                {
                                    strTaskUnits = GenerateNameString((tskIn.Work).ToString());
                                }
                                catch
                                {
                                    strTaskUnits = "0";
                                }
                            }

                            // Get Project
                            string strProject = "Project1";
                            // The project field is the parent's FullName. When prjParent is null,
                            // reading FullName throws and Project1 is written instead.
                            try
                            {
                                strProject = GenerateNameString(prjParent.FullName);
                            }
                            catch
                            {
                                try
                                {
                                    strProject = GenerateNameString(prjParent.FullName);
                                }
                                catch
                                {
                                    strProject = "Project1";
                                }
                            }

                            // The WBS is written in record 1. In diagnostics mode a non-empty WBS
                            // is joined to the project name as a key: the first task with a key is
                            // recorded silently, and each later task with the same key is
                            // reported. For example, two tasks with WBS 1.2 in project Plan both
                            // make the key 1.2Plan, and the second one is reported.
                            string strWBS = GenerateNameString((tskIn.WBS).ToString());
                            if (bDiagnostics == true)
                            {
                                if (strWBS != "")
                                {
                                    if (strListWIDs.Contains(strWBS + strProject))
                                    {
                                        strListWhere.Add("Task " + strTaskID + " UID " + strUniqueID);
                                        strListError.Add("Duplicate WBS codes within a project are not recommended");
                                    }
                                    strListWIDs.Add(strWBS + strProject);                                    
                                }                                
                            }
                           
                            // Record 1 has the code and twenty-four fields: name, ID, unique ID,
                            // duration, summary, outline level, start, finish, constraint date,
                            // constraint type, milestone, WBS, effort-driven, task type, manual,
                            // calendar GUID, ignore-resource-calendar, deadline, units, project,
                            // elapsed, split, leveling delay and remaining duration. The
                            // constraint date comes before its type, although they were read in
                            // the opposite order.
                            strEntity = "1" + "," + strName + "," + strTaskID + "," + strUniqueID + "," + strDuration + "," + strSum + "," + strOutLvl + "," +
                             strStart + "," + strEnd + "," + strConstraint + "," + strConstraintType + "," + strMilestoneStr + "," + strWBS +
                             "," + strEffDvrn + "," + strTaskType + "," + strManualSchedStr + "," + strCalendarGuid + "," + strIgnoreResCal +
                             "," + strDeadLine + "," + strTaskUnits + "," + strProject + "," + strDurationIsElapsed + "," + strSplitParts +
                             "," + strResLevelDelay + "," + strRemainingDuration;

                            // The task records that follow carry no task ID. They are tied to
                            // their task only because they come after its record 1 and before the
                            // next task's record 1.
                            sb.AppendLine(strEntity);

                            // Get status and progress.
                            try
                            {
                                // PercentComplete is written as plain text, and a read failure
                                // leaves 0.
                                strPercentCompStr = (tskIn.PercentComplete).ToString();
                            }
                            catch
                            {
                                strPercentCompStr = "0";
                            }

                            // The progress dates default to NA. Each is filled only when its
                            // property text is not NA and the value formats as a DateTime.
                            string strActualStart = "NA";
                            string strActualFinish = "NA";
                            string strStop = "NA";
                            string strResume = "NA";

                            string strActualStartOrig = "NA";
                            try
                            {
                                strActualStartOrig = (tskIn.ActualStart).ToString();
                            }
                            catch
                            {
                                strActualStartOrig = "NA";
                            }

                            if (strActualStartOrig != "NA")
                            {
                                try
                                {
                                    strActualStart = GenerateTimeString((DateTime)tskIn.ActualStart);
                                }
                                catch
                                {
                                    strActualStart = "NA";
                                }
                            }

                            string strActualFinishOrig = "NA";
                            try
                            {
                                strActualFinishOrig = (tskIn.ActualFinish).ToString();
                            }
                            catch
                            {
                                strActualFinishOrig = "NA";
                            }

                            if (strActualFinishOrig != "NA")
                            {
                                try
                                {
                                    strActualFinish = GenerateTimeString((DateTime)tskIn.ActualFinish);
                                }
                                catch
                                {
                                    strActualFinish = "NA";
                                }
                            }

                            string strStopOrig = "NA";
                            try
                            {
                                strStopOrig = (tskIn.Stop).ToString();
                            }
                            catch
                            {
                                strStopOrig = "NA";
                            }

                            if (strStopOrig != "NA")
                            {
                                try
                                {
                                    strStop = GenerateTimeString((DateTime)tskIn.Stop);
                                }
                                catch
                                {
                                    strStop = "NA";
                                }
                            }

                            string strResumeOrig = "NA";
                            try
                            {
                                strResumeOrig = (tskIn.Resume).ToString();
                            }
                            catch
                            {
                                strResumeOrig = "NA";
                            }

                            if (strResumeOrig != "NA")
                            {
                                try
                                {
                                    strResume = GenerateTimeString((DateTime)tskIn.Resume);
                                }
                                catch
                                {
                                    strResume = "NA";
                                }
                            }

                            // Record 4 is written only when the task shows some progress. A task
                            // at 0 percent with all four dates NA gets no record 4. A task at 0
                            // percent with only an actual start still gets one.
                            if (strPercentCompStr != "0" || strActualStart != "NA" || strActualFinish != "NA" || strStop != "NA" ||
                                strResume != "NA")
                            {
                                // Record 4 fields in order: percent complete, actual start, actual
                                // finish, stop and resume.
                                strEntity = "4" + "," + strPercentCompStr + "," + strActualStart + "," + strActualFinish +
                                   "," + strStop + "," + strResume;
                                sb.AppendLine(strEntity);
                            }

                            // Map costs if selected.
                            if (nMapCost == 0)
                            {
                                // The five custom cost fields default to 0, and each one falls
                                // back to 0 on its own if it cannot be read.
                                string strCost1 = "0";
                                string strCost2 = "0";
                                string strCost3 = "0";
                                string strCost4 = "0";
                                string strCost5 = "0";

                                try
                                {
                                    strCost1 = GenerateNameString((tskIn.Cost1).ToString());
                                }
                                catch
                                {
                                    strCost1 = "0";
                                }
                                try
                                {
                                    strCost2 = GenerateNameString((tskIn.Cost2).ToString());
                                }
                                catch
                                {
                                    strCost2 = "0";
                                }
                                try
                                {
                                    strCost3 = GenerateNameString((tskIn.Cost3).ToString());
                                }
                                catch
                                {
                                    strCost3 = "0";
                                }
                                try
                                {
                                    strCost4 = GenerateNameString((tskIn.Cost4).ToString());
                                }
                                catch
                                {
                                    strCost4 = "0";
                                }
                                try
                                {
                                    strCost5 = GenerateNameString((tskIn.Cost5).ToString());
                                }
                                catch
                                {
                                    strCost5 = "0";
                                }

                                // FixedCost, ActualCost and FixedCostAccrual are read without a
                                // guard, so a failure here skips record 16 and every later record
                                // for this task.
                                string strFixedCost = GenerateNameString((tskIn.FixedCost).ToString());

                                string strTaskCost = GenerateNameString((tskIn.ActualCost).ToString());
                                string strCostAccrualStr = ((PjAccrueAt)tskIn.FixedCostAccrual).ToString();

                                // Record 16 is written only when some cost value is not 0. The
                                // accrual method is not part of this test, so a task whose only
                                // non-default cost setting is its accrual gets no record 16.
                                if (strCost1 != "0" || strCost2 != "0" || strCost3 != "0" || strCost4 != "0" || strCost5 != "0" ||
                                    strFixedCost != "0" || strTaskCost != "0")
                                {
                                    // Record 16 fields in order: Cost1 to Cost5, FixedCost, the
                                    // ActualCost value held in strTaskCost, and the accrual member
                                    // name.
                                    strEntity = "16" + "," + strCost1 + "," + strCost2 + "," + strCost3 + "," + strCost4 + "," + strCost5
                                             + "," + strFixedCost + "," + strTaskCost + "," + strCostAccrualStr;
                                    sb.AppendLine(strEntity);
                                }
                            }

                            // Map custom number fields if selected.
                            if (nMapCustom == 0)
                            {
                                // The twenty custom number fields Number1 to Number20 default to
                                // 0, and each one falls back to 0 on its own if it cannot be read.
                                string strDouble1 = "0";
                                string strDouble2 = "0";
                                string strDouble3 = "0";
                                string strDouble4 = "0";
                                string strDouble5 = "0";
                                string strDouble6 = "0";
                                string strDouble7 = "0";
                                string strDouble8 = "0";
                                string strDouble9 = "0";
                                string strDouble10 = "0";
                                string strDouble11 = "0";
                                string strDouble12 = "0";
                                string strDouble13 = "0";
                                string strDouble14 = "0";
                                string strDouble15 = "0";
                                string strDouble16 = "0";
                                string strDouble17 = "0";
                                string strDouble18 = "0";
                                string strDouble19 = "0";
                                string strDouble20 = "0";

                                try
                                {
                                    strDouble1 = GenerateNameString((tskIn.Number1).ToString());
                                }
                                catch
                                {
                                    strDouble1 = "0";
                                }
                                try
                                {
                                    strDouble2 = GenerateNameString((tskIn.Number2).ToString());
                                }
                                catch
                                {
                                    strDouble2 = "0";
                                }
                                try
                                {
                                    strDouble3 = GenerateNameString((tskIn.Number3).ToString());
                                }
                                catch
                                {
                                    strDouble3 = "0";
                                }
                                try
                                {
                                    strDouble4 = GenerateNameString((tskIn.Number4).ToString());
                                }
                                catch
                                {
                                    strDouble4 = "0";
                                }
                                try
                                {
                                    strDouble5 = GenerateNameString((tskIn.Number5).ToString());
                                }
                                catch
                                {
                                    strDouble5 = "0";
                                }
                                try
                                {
                                    strDouble6 = GenerateNameString((tskIn.Number6).ToString());
                                }
                                catch
                                {
                                    strDouble6 = "0";
                                }
                                try
                                {
                                    strDouble7 = GenerateNameString((tskIn.Number7).ToString());
                                }
                                catch
                                {
                                    strDouble7 = "0";
                                }
                                try
                                {
                                    strDouble8 = GenerateNameString((tskIn.Number8).ToString());
                                }
                                catch
                                {
                                    strDouble8 = "0";
                                }
                                try
                                {
                                    strDouble9 = GenerateNameString((tskIn.Number9).ToString());
                                }
                                catch
                                {
                                    strDouble9 = "0";
                                }
                                try
                                {
                                    strDouble10 = GenerateNameString((tskIn.Number10).ToString());
                                }
                                catch
                                {
                                    strDouble10 = "0";
                                }
                                try
                                {
                                    strDouble11 = GenerateNameString((tskIn.Number11).ToString());
                                }
                                catch
                                {
                                    strDouble11 = "0";
                                }
                                try
                                {
                                    strDouble12 = GenerateNameString((tskIn.Number12).ToString());
                                }
                                catch
                                {
                                    strDouble12 = "0";
                                }
                                try
                                {
                                    strDouble13 = GenerateNameString((tskIn.Number13).ToString());
                                }
                                catch
                                {
                                    strDouble13 = "0";
                                }
                                try
                                {
                                    strDouble14 = GenerateNameString((tskIn.Number14).ToString());
                                }
                                catch
                                {
                                    strDouble14 = "0";
                                }
                                try
                                {
                                    strDouble15 = GenerateNameString((tskIn.Number15).ToString());
                                }
                                catch
                                {
                                    strDouble15 = "0";
                                }
                                try
                                {
                                    strDouble16 = GenerateNameString((tskIn.Number16).ToString());
                                }
                                catch
                                {
                                    strDouble16 = "0";
                                }
                                try
                                {
                                    strDouble17 = GenerateNameString((tskIn.Number17).ToString());
                                }
                                catch
                                {
                                    strDouble17 = "0";
                                }
                                try
                                {
                                    strDouble18 = GenerateNameString((tskIn.Number18).ToString());
                                }
                                catch
                                {
                                    strDouble18 = "0";
                                }
                                try
                                {
                                    strDouble19 = GenerateNameString((tskIn.Number19).ToString());
                                }
                                catch
                                {
                                    strDouble19 = "0";
                                }
                                try
                                {
                                    strDouble20 = GenerateNameString((tskIn.Number20).ToString());
                                }
                                catch
                                {
                                    strDouble20 = "0";
                                }

                                // Record 6 is written only when at least one number field is not
                                // 0. The test compares the final text, so it depends on the text
                                // GenerateNameString returns for a zero value.
                                if (strDouble1 != "0" || strDouble2 != "0" || strDouble3 != "0" || strDouble4 != "0" || strDouble5 != "0" ||
                                    strDouble6 != "0" || strDouble7 != "0" || strDouble8 != "0" || strDouble9 != "0" || strDouble10 != "0" ||
                                    strDouble11 != "0" || strDouble12 != "0" || strDouble13 != "0" || strDouble14 != "0" || strDouble15 != "0" ||
                                    strDouble16 != "0" || strDouble17 != "0" || strDouble18 != "0" || strDouble19 != "0" || strDouble20 != "0")
                                {
                                    // Record 6 fields are Number1 to Number20 in order, always
                                    // twenty fields whenever the record is written.
                                    strEntity = "6" + "," + strDouble1 + "," + strDouble2 + "," + strDouble3 + "," + strDouble4 +
                                             "," + strDouble5 + "," + strDouble6 + "," + strDouble7 + "," + strDouble8 + "," +
                                             strDouble9 + "," + strDouble10 + "," + strDouble11 + "," + strDouble12 + "," +
                                             strDouble13 + "," + strDouble14 + "," + strDouble15 + "," + strDouble16 + "," +
                                             strDouble17 + "," + strDouble18 + "," + strDouble19 + "," + strDouble20;

                                    sb.AppendLine(strEntity);
                                }
                            }

                            // Map the user read-only text fields
                            string strDistribDur = "";
                            // Both GetTextField calls run whatever MapCustom is set to. Each fills
                            // its string by reference according to its own Map setting, and the
                            // two results decide whether record 8 is written.
                            GetTextField(tskIn, ref strDistribDur, nMapDistribDur);

                            // Map distribution type string.
                            string strDistribCost = "";
                            GetTextField(tskIn, ref strDistribCost, nMapDistribCost);

                            // Map the user text fields if selected. 
                            if (nMapCustom == 0)
                            {
                                // The text fields default to the empty string rather than 0. The
                                // record 7 test below therefore looks for any non-empty value.
                                string strSetText1 = "", strSetText2 = "", strSetText3 = "", strSetText4 = "";
                                string strSetText5 = "", strSetText6 = "", strSetText7 = "", strSetText8 = "", strSetText9 = "";
                                string strSetText10 = "", strSetText11 = "", strSetText12 = "", strSetText13 = "", strSetText14 = "";
                                string strSetText15 = "", strSetText16 = "", strSetText17 = "", strSetText18 = "", strSetText19 = "", strSetText20 = "";
                                string strSetText21 = "", strSetText22 = "", strSetText23 = "", strSetText24 = "", strSetText25 = ""; ;
                                string strSetText26 = "", strSetText27 = "", strSetText28 = "", strSetText29 = "", strSetText30 = "";

                                try
                                {
                                    strSetText1 = GenerateNameString((tskIn.Text1).ToString());
                                }
                                catch
                                {
                                    strSetText1 = "";
                                }

                                try
                                {
                                    strSetText2 = GenerateNameString((tskIn.Text2).ToString());
                                }
                                catch
                                {
                                    strSetText2 = "";
                                }

                                try
                                {
                                    strSetText3 = GenerateNameString((tskIn.Text3).ToString());
                                }
                                catch
                                {
                                    strSetText3 = "";
                                }

                                try
                                {
                                    strSetText4 = GenerateNameString((tskIn.Text4).ToString());
                                }
                                catch
                                {
                                    strSetText4 = "";
                                }

                                try
                                {
                                    strSetText5 = GenerateNameString((tskIn.Text5).ToString());
                                }
                                catch
                                {
                                    strSetText5 = "";
                                }

                                try
                                {
                                    strSetText6 = GenerateNameString((tskIn.Text6).ToString());
                                }
                                catch
                                {
                                    strSetText6 = "";
                                }

                                try
                                {
                                    strSetText7 = GenerateNameString((tskIn.Text7).ToString());
                                }
                                catch
                                {
                                    strSetText7 = "";
                                }

                                try
                                {
                                    strSetText8 = GenerateNameString((tskIn.Text8).ToString());
                                }
                                catch
                                {
                                    strSetText8 = "";
                                }

                                try
                                {
                                    strSetText9 = GenerateNameString((tskIn.Text9).ToString());
                                }
                                catch
                                {
                                    strSetText9 = "";
                                }

                                try
                                {
                                    strSetText10 = GenerateNameString((tskIn.Text10).ToString());
                                }
                                catch
                                {
                                    strSetText10 = "";
                                }

                                try
                                {
                                    strSetText11 = GenerateNameString((tskIn.Text11).ToString());
                                }
                                catch
                                {
                                    strSetText11 = "";
                                }

                                try
                                {
                                    strSetText12 = GenerateNameString((tskIn.Text12).ToString());
                                }
                                catch
                                {
                                    strSetText12 = "";
                                }

                                try
                                {
                                    strSetText13 = GenerateNameString((tskIn.Text13).ToString());
                                }
                                catch
                                {
                                    strSetText13 = "";
                                }

                                try
                                {
                                    strSetText14 = GenerateNameString((tskIn.Text14).ToString());
                                }
                                catch
                                {
                                    strSetText14 = "";
                                }

                                try
                                {
                                    strSetText15 = GenerateNameString((tskIn.Text15).ToString());
                                }
                                catch
                                {
                                    strSetText15 = "";
                                }

                                try
                                {
                                    strSetText16 = GenerateNameString((tskIn.Text16).ToString());
                                }
                                catch
                                {
                                    strSetText16 = "";
                                }

                                try
                                {
                                    strSetText17 = GenerateNameString((tskIn.Text17).ToString());
                                }
                                catch
                                {
                                    strSetText17 = "";
                                }

                                try
                                {
                                    strSetText18 = GenerateNameString((tskIn.Text18).ToString());
                                }
                                catch
                                {
                                    strSetText18 = "";
                                }

                                try
                                {
                                    strSetText19 = GenerateNameString((tskIn.Text19).ToString());
                                }
                                catch
                                {
                                    strSetText19 = "";
                                }

                                try
                                {
                                    strSetText20 = GenerateNameString((tskIn.Text20).ToString());
                                }
                                catch
                                {
                                    strSetText20 = "";
                                }

                                try
                                {
                                    strSetText21 = GenerateNameString((tskIn.Text21).ToString());
                                }
                                catch
                                {
                                    strSetText21 = "";
                                }

                                try
                                {
                                    strSetText22 = GenerateNameString((tskIn.Text22).ToString());
                                }
                                catch
                                {
                                    strSetText22 = "";
                                }

                                try
                                {
                                    strSetText23 = GenerateNameString((tskIn.Text23).ToString());
                                }
                                catch
                                {
                                    strSetText23 = "";
                                }

                                try
                                {
                                    strSetText24 = GenerateNameString((tskIn.Text24).ToString());
                                }
                                catch
                                {
                                    strSetText24 = "";
                                }

                                try
                                {
                                    strSetText25 = GenerateNameString((tskIn.Text25).ToString());
                                }
                                catch
                                {
                                    strSetText25 = "";
                                }

                                try
                                {
                                    strSetText26 = GenerateNameString((tskIn.Text26).ToString());
                                }
                                catch
                                {
                                    strSetText26 = "";
                                }

                                try
                                {
                                    strSetText27 = GenerateNameString((tskIn.Text27).ToString());
                                }
                                catch
                                {
                                    strSetText27 = "";
                                }

                                try
                                {
                                    strSetText28 = GenerateNameString((tskIn.Text28).ToString());
                                }
                                catch
                                {
                                    strSetText28 = "";
                                }

                                try
                                {
                                    strSetText29 = GenerateNameString((tskIn.Text29).ToString());
                                }
                                catch
                                {
                                    strSetText29 = "";
                                }

                                try
                                {
                                    strSetText30 = GenerateNameString((tskIn.Text30).ToString());
                                }
                                catch
                                {
                                    strSetText30 = "";
                                }

                                // Record 7 is written when any of Text1 to Text30 is set, and
                                // holds the 30 text fields in order.
                                if (strSetText1 != "" || strSetText2 != "" || strSetText3 != "" || strSetText4 != "" ||
                                    strSetText5 != "" || strSetText6 != "" || strSetText7 != "" || strSetText8 != "" || strSetText9 != "" ||
                                    strSetText10 != "" || strSetText11 != "" || strSetText12 != "" || strSetText13 != "" || strSetText14 != "" ||
                                    strSetText15 != "" || strSetText16 != "" || strSetText17 != "" || strSetText18 != "" || strSetText19 != "" ||
                                    strSetText20 != "" || strSetText21 != "" || strSetText22 != "" || strSetText23 != "" || strSetText24 != "" ||
                                    strSetText25 != "" || strSetText26 != "" || strSetText27 != "" || strSetText28 != "" || strSetText29 != "" || strSetText30 != "")
                                {
                                    strEntity = "7" + "," + strSetText1 + "," + strSetText2 + "," + strSetText3 + "," + strSetText4 + "," +
                                        strSetText5 + "," + strSetText6 + "," + strSetText7 + "," + strSetText8 + "," + strSetText9 + "," +
                                                strSetText10 + "," + strSetText11 + "," + strSetText12 + "," + strSetText13 + "," + strSetText14 + "," +
                                                strSetText15 + "," + strSetText16 + "," + strSetText17 + "," + strSetText18 + "," + strSetText19 + "," + strSetText20
                                                + "," + strSetText21 + "," + strSetText22 + "," + strSetText23 + "," + strSetText24 + "," + strSetText25 + ","
                                                 + strSetText26 + "," + strSetText27 + "," + strSetText28 + "," + strSetText29 + "," + strSetText30;

                                    sb.AppendLine(strEntity);
                                }
                            }

                            // Map + get duration distribution
                            string strSetNumberDurTriple = "0";
                            // Duration1 to Duration10 are read whatever the Map settings are. Each
                            // falls back to 0 on its own if it cannot be read.
                            string strSetNumberDurLow = "0";
                            string strSetNumberDurBase = "0";
                            string strSetNumberDurHigh = "0";
                            string strSetNumberDurRange = "0";
                            string strSetNumberDurUst = "0";
                            string strSetNumberDurSkATRtri = "0";
                            string strSetNumberDurSkATRuni = "0";
                            string strSetNumberDurKuATRnorm = "0";
                            string strSetNumberDurKuATRtri = "0";

                            try
                            {
                                strSetNumberDurTriple = GenerateNameString((tskIn.Duration1).ToString());
                            }
                            catch
                            {
                                strSetNumberDurTriple = "0";
                            }

                            try
                            {
                                strSetNumberDurLow = GenerateNameString((tskIn.Duration2).ToString());
                            }
                            catch
                            {
                                strSetNumberDurLow = "0";
                            }

                            try
                            {
                                strSetNumberDurBase = GenerateNameString((tskIn.Duration3).ToString());
                            }
                            catch
                            {
                                strSetNumberDurBase = "0";
                            }

                            try
                            {
                                strSetNumberDurHigh = GenerateNameString((tskIn.Duration4).ToString());
                            }
                            catch
                            {
                                strSetNumberDurHigh = "0";
                            }

                            try
                            {
                                strSetNumberDurRange = GenerateNameString((tskIn.Duration5).ToString());
                            }
                            catch
                            {
                                strSetNumberDurRange = "0";
                            }

                            try
                            {
                                strSetNumberDurUst = GenerateNameString((tskIn.Duration6).ToString());
                            }
                            catch
                            {
                                strSetNumberDurUst = "0";
                            }

                            try
                            {
                                strSetNumberDurSkATRtri = GenerateNameString((tskIn.Duration7).ToString());
                            }
                            catch
                            {
                                strSetNumberDurSkATRtri = "0";
                            }

                            try
                            {
                                strSetNumberDurSkATRuni = GenerateNameString((tskIn.Duration8).ToString());
                            }
                            catch
                            {
                                strSetNumberDurSkATRuni = "0";
                            }

                            try
                            {
                                strSetNumberDurKuATRnorm = GenerateNameString((tskIn.Duration9).ToString());
                            }
                            catch
                            {
                                strSetNumberDurKuATRnorm = "0";
                            }

                            try
                            {
                                strSetNumberDurKuATRtri = GenerateNameString((tskIn.Duration10).ToString());
                            }
                            catch
                            {
                                strSetNumberDurKuATRtri = "0";
                            }

                            if (strSetNumberDurTriple != "0" || strSetNumberDurLow != "0" || strSetNumberDurBase != "0" ||
                                strSetNumberDurHigh != "0" || strSetNumberDurRange != "0" || strSetNumberDurUst != "0" ||
                                strSetNumberDurSkATRtri != "0" || strSetNumberDurSkATRuni != "0" || strSetNumberDurKuATRnorm != "0" ||
                                strSetNumberDurKuATRtri != "0")
                            {
                                // Record 5 is written only when some of the ten values is not 0,
                                // and it lists Duration1 to Duration10 in order.
                                string strDurationLine = "5" + "," + strSetNumberDurTriple + "," + strSetNumberDurLow + "," +
                                                 strSetNumberDurBase + "," + strSetNumberDurHigh + "," +
                                    strSetNumberDurRange + "," + strSetNumberDurUst +
                                    "," + strSetNumberDurSkATRtri + "," + strSetNumberDurSkATRuni + "," + strSetNumberDurKuATRnorm +
                                    "," + strSetNumberDurKuATRtri;

                                sb.AppendLine(strDurationLine);
                            }

                            // Note - we opt not to report triple as a not-supported distribution
                            // because it is a standard in MSProject even does not react to it like
                            // the others (its not unsupported).
                            if (bDiagnostics == true)
                            {
                                // GetDurationLowBaseHigh fills the values by reference; note that
                                // UST is passed before base. aUST starts at -1 and is not checked.
                                // A negative low, base or high gives one message. Otherwise low
                                // above base is reported first, and only when that does not hold
                                // is base above a positive high reported. With low 5, base 3 and
                                // high 8 the base message is reported. With low 2, base 6 and high
                                // 0 nothing is reported.
                                double aLow = 0;
                                double aBase = 0;
                                double aHigh = 0;
                                double aUST = -1;
                                GetDurationLowBaseHigh(tskIn, ref aLow, ref aUST, ref aBase, ref aHigh, true);
                                if (aLow < 0 || aBase < 0 || aHigh < 0)
                                {
                                    strListWhere.Add("Task " + strTaskID + " UID " + strUniqueID);
                                    strListError.Add("Low, base, and high durations cannot be negative");
                                }
                                else if (aHigh >= 0 || aLow >= 0)
                                {
                                    if (aLow > aBase)
                                    {
                                        strListWhere.Add("Task " + strTaskID + " UID " + strUniqueID);
                                        strListError.Add("Base duration must be greater or equal low duration");
                                    }
                                    else if (aBase > aHigh && aHigh > 0)
                                    {
                                        strListWhere.Add("Task " + strTaskID + " UID " + strUniqueID);
                                        strListError.Add("High duration must be greater or equal base duration");
                                    }
                                }

                                double aLowC = 0;
                                double aBaseC = 0;
                                double aHighC = 0;
                                double aUSTC = -1;
                                // The cost checks run only when the low or high cost is positive,
                                // and the high cost is not exempted when it is 0. With low 100,
                                // base 150 and high 0, the low test passes and base above high is
                                // reported. The duration check above would stay silent for the
                                // same numbers.
                                GetCostLowBaseHigh(tskIn, ref aLowC, ref aUSTC, ref aBaseC, ref aHighC, true);
                                if (aLowC < 0 || aBaseC < 0 || aHighC < 0)
                                {
                                    strListWhere.Add("Task " + strTaskID + " UID " + strUniqueID);
                                    strListError.Add("Low, base, and high costs cannot be negative");
                                }
                                else if (aLowC > 0 || aHighC > 0)
                                {
                                    if (aLowC > aBaseC)
                                    {
                                        strListWhere.Add("Task " + strTaskID + " UID " + strUniqueID);
                                        strListError.Add("Base cost must be greater or equal low cost");
                                    }
                                    else if (aBaseC > aHighC)
                                    {
                                        strListWhere.Add("Task " + strTaskID + " UID " + strUniqueID);
                                        strListError.Add("High cost low must be greater or equal base cost");
                                    }
                                }
                            }

                            // Map number entities if selected. 
                            // Map the distribution entities if selected.
                            if (strDistribDur != "" || strDistribCost != "")
                            {
                                // Record 8 carries the duration-mapped text first and the
                                // cost-mapped text second. Both are passed through
                                // GenerateNameString here, after GetTextField has produced them.
                                string strNumberFields = GenerateNameString(strDistribDur);
                                string strTextFields = GenerateNameString(strDistribCost);
                                strEntity = "8" + "," + strNumberFields + "," + strTextFields;

                                sb.AppendLine(strEntity);
                            }

                            // Map notes if selected.                    
                            if (nMapDone == 0)
                            {
                                // Notes default to the empty string. A read failure keeps it, so
                                // no record 9 is written.
                                string strNotes = "";

                                try
                                {
                                    strNotes = GenerateNameString(tskIn.Notes);
                                }
                                catch
                                {
                                    strNotes = "";
                                }

                                if (strNotes != "")
                                {
                                    // Very important - replace the CR with the code to pass multi-lines
                                    // This is not supported in Excel.
                                    strNotes = strNotes.Replace("\r", "%003C");
                                    // After the Replace, a note such as line1 followed by a
                                    // carriage return and line2 becomes line1%003Cline2, and it is
                                    // written as the only field after the code 9.
                                    strEntity = "9" + "," + strNotes;
                                    sb.AppendLine(strEntity);
                                }
                            }

                            // Diagnostic - identify the activities without predecessors or successors.
                            // If there are no predecessors and not summary, we can issue a warning about
                            // Not supplying uncertainty (speeds things up).
                            if (bDiagnostics == true)
                            {
                                // TaskDependencies lists links in both directions, so a count of 0
                                // means the task has neither predecessors nor successors. Summary
                                // tasks are not reported.
                                if (tskIn.TaskDependencies.Count == 0 && isSummary == false)
                                {
                                    strListWhere.Add("Task " + nTask.ToString() + " UID " + strUniqueID);
                                    strListError.Add("Task does not have predecessors or successors. Task uncertaitines may not affect the project uncertainties");
                                }
                            }

                            // Loop over the dependencies
                            foreach (MSProject.TaskDependency taskD in tskIn.TaskDependencies)
                            {
                                // Each link is handled in its own try, so one unreadable link is
                                // logged and the remaining links of the task are still exported.
                                if (taskD != null)
                                {
                                    try
                                    {
                                        MSProject.Task fromTask = taskD.From;
                                        if (fromTask != null)
                                        {
                                            // Links where this task is itself the From task are
                                            // its successor links. They are skipped here, so only
                                            // predecessor links produce record 2, and each link is
                                            // written once, under its successor task.
                                            if (tskIn.ID != fromTask.ID)
                                            {
                                                // The lag is written as the raw property text,
                                                // followed by the PjFormatUnit member name of its
                                                // type.
                                                string strLag = (taskD.Lag).ToString();
                                                string strLagFmt = ((PjFormatUnit)taskD.LagType).ToString();
                                                string strDepLinkType = "FS";
                                                string strPredTaskID = fromTask.ID.ToString();
                                                // A predecessor whose Project text contains a slash
                                                // or backslash is treated as external, and both the
                                                // project text and the predecessor's WBS are
                                                // written. For a predecessor in the same project the
                                                // project field is cleared and the WBS stays empty,
                                                // so the record ends with two empty fields.
                                                string strPredProject = fromTask.Project;
                                                string strPredTaskWBS = fromTask.WBS; // Do not generate a name string or we will have to parse it.
                                                string strPredExt = "";
                                                if (strPredProject.IndexOf('\\') != -1 || strPredProject.IndexOf('/') != -1)
                                                {
                                                    strPredExt = fromTask.WBS;
                                                }
                                                else
                                                {
                                                    strPredProject = "";
                                                }
                                                // Each of the four link types maps to its two-letter
                                                // code. Any other value falls to default and keeps
                                                // FS.
                                                switch (taskD.Type)
                                                {
                                                    case PjTaskLinkType.pjFinishToFinish:
                                                        strDepLinkType = "FF";
                                                        break;
                                                    case PjTaskLinkType.pjStartToStart:
                                                        strDepLinkType = "SS";
                                                        break;
                                                    case PjTaskLinkType.pjStartToFinish:
                                                        strDepLinkType = "SF";
                                                        break;
                                                    case PjTaskLinkType.pjFinishToStart:
                                                        strDepLinkType = "FS";
                                                        break;
                                                    default:
                                                        break;
                                                }

                                                if (bDiagnostics == true)
                                                {
                                                    // For a finish-to-start link, a task that starts
                                                    // before its predecessor finishes is reported. The
                                                    // lag is not taken into account. A task starting at
                                                    // 9:00 after a predecessor finishing at 17:00 the
                                                    // same day is reported.
                                                    DateTime finishTime = (DateTime)fromTask.Finish;
                                                    if (strDepLinkType == "FS" && dateStart < finishTime)
                                                    {
                                                        strListWhere.Add("Task " + nTask.ToString() + " UID " + strUniqueID);
                                                        strListError.Add("Task start time is earlier than finish of predecessor");
                                                    }
                                                }

                                                // Record 2 fields in order: predecessor ID, lag, lag
                                                // format, link type, predecessor project and
                                                // predecessor WBS. The last two are empty for links
                                                // inside the same project.
                                                strEntity = "2" + "," + strPredTaskID + "," + strLag + "," + strLagFmt + "," +
                                                    strDepLinkType + "," + strPredProject + "," + strPredExt;

                                                sb.AppendLine(strEntity);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        // This catches failures for a single link only; the loop
                                        // goes on to the task's other links.
                                        if (bDiagnostics == true)
                                        {
                                            strListWhere.Add("Task " + nTask.ToString() + " UID " + strUniqueID);
                                            strListError.Add("Critical error in predecessors. Please review data for this and the next task");
                                        }
                                    }
                                }
                            }

                            // Loop over the resources assignments.
                            if (nMapResources == 0)
                            {
                                // Each assignment produces one record 11. It follows the task's
                                // dependency records and refers to the resource by ResourceID.
                                if (tskIn.Assignments.Count > 0)
                                {
                                    foreach (Assignment assIn in tskIn.Assignments)
                                    {
                                        if (assIn != null)
                                        {
                                            // Record 11 fields in order: resource ID, units, work
                                            // and cost. Units, work and cost are passed through
                                            // GenerateNameString, while the ID is written as a
                                            // plain integer.
                                            string strResourceId = ((int)assIn.ResourceID).ToString();
                                            string strUnits = GenerateNameString((assIn.Units).ToString());
                                            string strWork = GenerateNameString((assIn.Work).ToString());
                                            string strCost = GenerateNameString((assIn.Cost).ToString());
                                            strEntity = "11" + "," + strResourceId + "," + strUnits + "," + strWork + "," + strCost;
                                            sb.AppendLine(strEntity);
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // This per-task catch logs the running task count without a unique ID,
                            // because the failure may occur before the unique ID is known.
                            if (bDiagnostics == true)
                            {
                                strListWhere.Add("Task " + nTask.ToString());
                                strListError.Add("Critical error. Please review data for this and the next task");
                            }
                        }
                    }
                }
            }
            catch
            {
                // This catch is reached by failures outside any per-task or helper handler, such
                // as a Map setting that cannot be parsed.
                if (bDiagnostics == true)
                {
                    strListWhere.Add("Unknown task");
                    strListError.Add("Critical error. Please review your schedule");
                }
            }

            // The progress window is hidden only when it was shown, using the same test of more
            // than 500 steps.
            if (nDividerProgress > 500)
            {
                m_rpProgress.Hide();
            }

            // Done exporting data
            // Unlock the project
            // before the file is written, so that a failed write does not leave it manual.
            projApp.Calculation = inCalculation;

            // A diagnostics run returns false and writes no file; its value is the contents of the
            // two lists. A normal run starts from true.
            changed = false;
            if (bDiagnostics == false)
            {
                changed = true;

                // Smacking the program around - test for RiskyProject running and no change in the data
                if ((tempFilePathTmp == tempFilePath) && IsRiskyProjectRunning() == true && m_sb.ToString() == sb.ToString())
                {
                    // The write is skipped and false is returned only when all three conditions
                    // hold: the two temp paths are the same, the external process check reports it
                    // running, and the new text equals the text cached in m_sb by the previous
                    // normal run. If any one of them fails, the file is written.
                    changed = false;
                }
                else
                {
                    // The length check guards the write, although sb already holds at least the
                    // header line by this point.
                    if (sb.Length > 0)
                    {
                        // StreamWriter with only a path overwrites any existing file and writes
                        // UTF-8 text.
                        StreamWriter sw = new StreamWriter(tempFilePath);
                        try
                        {
                            sw.Write(sb.ToString()); // Write out in text format

                        }
                        finally
                        {
                            // The writer is closed in finally, so the file handle is released even
                            // if Write throws. The exception itself still leaves the method.
                            sw.Close();
                        }
                    }
                }
            }
            // Smacking the program around store cached result
            if (bDiagnostics == false)
            {
                // Only normal runs replace the cached builder, so a diagnostics run never becomes
                // the baseline that the next normal run compares against.
                m_sb = sb;
            }

            // The result is true when a normal run wrote the file or attempted to write it. It is
            // false for diagnostics runs and for normal runs skipped because nothing changed.
            return changed;
        }    
    }
}

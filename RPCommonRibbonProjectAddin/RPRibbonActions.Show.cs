/*
 * Connects Microsoft Project ribbon commands to an external analysis program whose path comes from
 * GetRiskyProjectPathBoth. ShowInputDistrib validates the field mapping and the task selection,
 * then reads the task's low, likely and high duration or cost values and any stored distribution
 * text. It writes these, with the project's time units and currency symbol, under named keys
 * through SetInputStringBoth, and then starts the program with a command code. It then enables the
 * shared 500 ms timer. ShowOutput and ShowOption follow the same check, write and launch sequence
 * without the timer. The remaining methods open help pages in the browser or show modal dialogs.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.MSProject;
using System.Diagnostics;

namespace RPCommonRibbon_ProjectAddin
{
    public partial class RPRibbonActions
    {
        /// <summary>
        /// Shared generator that supplies the seed written into a newly built default distribution;
        /// rnd.Next(Int32.MaxValue) gives a value from 0 to Int32.MaxValue - 1.
        /// </summary>
        static private System.Random rnd = new System.Random();

        static public string tempFilePathTmp = "";

        // Timer
        static public System.Windows.Forms.Timer timer1 = new System.Windows.Forms.Timer();
        /// <summary>
        /// Records whether timer_Tick is already subscribed, because timer1 is static and
        /// ShowInputDistrib subscribes it only on the first call.
        /// </summary>
        static private bool bTimerTickAttached = false;

        static private RPProgress m_rpProgress = new RPProgress();

        /// <summary>
        /// Overwritten with the caller's flag on every call to ShowInputDistrib, ShowOutput and
        /// ShowOption.
        /// </summary>
        static private bool m_bProf = true; // professional version

        /// <summary>
        /// Set by each Show method before its checks, so the most recently passed application is
        /// what the rest of the class reaches through this field.
        /// </summary>
        public static Microsoft.Office.Interop.MSProject.Application MSProjectApp;

        static private System.Text.StringBuilder m_sb = new System.Text.StringBuilder();

        // Show RiskyProject input dialog
        public static void ShowInputDistrib(Microsoft.Office.Interop.MSProject.Application projApp, bool bCost, bool bProf)
        {
            // Stored before any validation, so the fields change even when the method then returns
            // early with a message.
            MSProjectApp = projApp;
            m_bProf = bProf;
            String strTitle = "Statistical Distribution";
            int nMapCostLow = 0;
            int nMapCostHigh = 0;
            int nMapCostML = 0;

            int nMapDurLow = 0;
            int nMapDurHigh = 0;
            int nMapDurML = 0;

            if (bCost)
            {
                // The mapping settings are indexes of Microsoft Project fields. Low and high are
                // required and must lie in 0..5 for cost and 0..10 for duration. The defaults are
                // 1 and 3. Convert.ToInt32 throws if a stored setting is not an integer.
                nMapCostLow = Convert.ToInt32(GetInputStringBoth("Settings", "MapCostLow", "1"));// Cost Low 
                nMapCostHigh = Convert.ToInt32(GetInputStringBoth("Settings", "MapCostHigh", "3"));// Cost High
                if (nMapCostLow < 0 || nMapCostHigh < 0 || nMapCostLow > 5 || nMapCostHigh > 5)
                {
                    MessageBox.Show("Low or/and high cost fields in RiskyProject are not mapped to Microsoft Project fields. Please click 'Field Mapping' to map these fields.", strTitle);
                    return; // error
                }
                // Read after the range check and not range-checked itself; 0 means no likely-cost
                // field, which the CheckCostField call below skips.
                nMapCostML = Convert.ToInt32(GetInputStringBoth("Settings", "MapCostML", "0"));// Cost ML field may be empty
            }
            else
            {
                // Same scheme as cost but with the wider 0..10 range; the likely field read below
                // is again optional when 0.
                nMapDurLow = Convert.ToInt32(GetInputStringBoth("Settings", "MapDurLow", "1")); // Duration Low
                nMapDurHigh = Convert.ToInt32(GetInputStringBoth("Settings", "MapDurHigh", "3")); // Duration High
                if (nMapDurLow < 0 || nMapDurHigh < 0 || nMapDurLow > 10 || nMapDurHigh > 10)
                {
                    MessageBox.Show("Low or/and high duration fields in RiskyProject are not mapped to Microsoft Project fields. Please click 'Field Mapping' to map these fields.", strTitle);
                    return; // error
                }
                nMapDurML = Convert.ToInt32(GetInputStringBoth("Settings", "MapDurML", "0"));// Duration ML field may be empty
            }

            // The MS Project is not open or schedule is not loaded
            if (projApp.Projects.Count == 0 || (projApp.Projects.Count > 0 && projApp.ActiveProject == null))
            {
                // The condition is true both when no project is open and when projects exist but
                // none is active.
                MessageBox.Show("The project schedule is not defined. Please create or open a project schedule", strTitle);
                return;
            }

            // If nothing is selected
            string strMsg = "Please select a task for group of tasks to define statistical distribution";
            // If this some sort of multiple selection, the Tasks array returns null
            if (projApp.ActiveSelection.Tasks == null)
            {
                MessageBox.Show(strMsg, strTitle);
                return;
            }
            // An empty selection is rejected here, after the null check above has handled
            // selections the Tasks property cannot express.
            int nTasks = projApp.ActiveSelection.Tasks.Count;
            if (nTasks == 0)
            {
                MessageBox.Show(strMsg, strTitle);
                return;
            }

            // Check time units
            PjUnit nTimeUnits = projApp.ActiveProject.DefaultDurationUnits;

            string strCurSymbol = projApp.ActiveProject.CurrencySymbol; // Use Symbol
            if (strCurSymbol == null)
                strCurSymbol = "$";

            double dHoursPerDay = projApp.ActiveProject.HoursPerDay;
            double dHoursPerWeek = projApp.ActiveProject.HoursPerWeek;
            double dDaysPerMonth = projApp.ActiveProject.DaysPerMonth;

            Microsoft.Office.Interop.MSProject.Task oTask;
            // The interop Tasks collection is 1-based, so this is the first selected task; it
            // alone is used for field checks, the existing distribution text and the low, likely
            // and high values.
            oTask = projApp.ActiveSelection.Tasks[1];
            if (oTask == null)
            {
                MessageBox.Show(strMsg, strTitle);
                return;
            }
            // RiskyProject allows to
            //  1. Assign distribution to a regular task in MS Project
            //  2. Assign distribution to a summary task - al subtasks will have the same distribution
            //  3. Assign distribution to selected group of tasks
            if (oTask.Summary == true)
            {
                if (bCost == false)
                {
                    if (nTasks == 1)
                    {
                        DialogResult dr = MessageBox.Show("Do you want to assign distribution to all subtasks?", strTitle, MessageBoxButtons.YesNo);
                        if (dr == DialogResult.No)
                            return;
                        // Summary tasks are prompted only for duration. Answering Yes forces
                        // nTasks to 2 so a single summary task is handled like a group: UniqueID
                        // is sent as 0 and percent complete as an empty string.
                        nTasks = 2;
                    }
                }
            }

            if (bCost)
            {
                // Codes 1, 2 and 3 tell CheckCostField which role (low, high, likely) the mapped
                // field plays; any false result ends the command.
                bool bLow = CheckCostField(oTask, nMapCostLow, 1);
                bool bHigh = CheckCostField(oTask, nMapCostHigh, 2);
                if (bLow == false || bHigh == false)
                    return;
                if (nMapCostML > 0)
                {
                    if (CheckCostField(oTask, nMapCostML, 3) == false)
                        return;
                }
            }
            else
            {
                bool bLow = CheckDurationField(oTask, nMapDurLow, 1);
                bool bHigh = CheckDurationField(oTask, nMapDurHigh, 2);
                if (bLow == false || bHigh == false)
                    return;

                if (nMapDurML > 0)
                {
                    if (CheckDurationField(oTask, nMapDurML, 3) == false)
                        return;
                }
            }

            // Apply distribution mapped to text filed
            int nMapDistrib = 10;
            // Index of the text field holding the serialized distribution, defaulting to 10 for
            // duration and 11 for cost; an empty result below means no distribution has been
            // stored yet.
            if (bCost)
                nMapDistrib = Convert.ToInt32(GetInputStringBoth("Settings", "MapDistribCost", "11")); // Cost
            else
                nMapDistrib = Convert.ToInt32(GetInputStringBoth("Settings", "MapDistribDur", "10")); // Duration

            string strDistrib = "";
            GetTextField(oTask, ref strDistrib, nMapDistrib);

            // Like every SetInputStringBoth call in this method, it is written before the launch
            // at the end.
            SetInputStringBoth("TaskName", oTask.Name);

            int nUniqueID = 0;
            string strCompleted = "";
            // Only a real single-task selection supplies its UniqueID and percent complete; groups
            // keep 0 and "".
            if (nTasks == 1)
            {
                nUniqueID = oTask.UniqueID;
                strCompleted = string.Format("{0}", oTask.PercentComplete);
            }

            double dOptCoeff = Convert.ToDouble(GetInputStringBoth("Settings", "ScheduleOptdurCoeff", "0.9"));
            double dPesCoeff = Convert.ToDouble(GetInputStringBoth("Settings", "SchedulePesdurCoeff", "1.1"));

            double dOpt = 0.0;
            double dPes = 0.0;
            double dML = 0.0;
            double dMLOriginal = -1.0;
            // dMLOriginal starts at -1 so the reconciliation further down can tell an unset
            // original likely value (negative) from one the helper filled in; the last argument is
            // false in both calls.
            GetDurationLowBaseHigh(oTask, ref dOpt, ref dMLOriginal, ref dML, ref dPes, false);

            double dOptCost = 0.0;
            double dPesCost = 0.0;
            double dMLCost = 0.0;
            double dMLCostOriginal = -1.0;
            GetCostLowBaseHigh(oTask, ref dOptCost, ref dMLCostOriginal, ref dMLCost, ref dPesCost, false);

            // For a single task whose duration text contains " e", the conversion factors become
            // 24 h/day, 168 h/week and 30 days/month. In a project set to 8 h/day, a 2-day elapsed
            // span then converts as 48 hours rather than 16.
            string strDurationText = oTask.DurationText; // elapsed duration
            if (strDurationText != null && nTasks == 1 && strDurationText.Contains(" e"))
            {
                // This is probably elapsed duration  
                // Set time units according to elapsed duration
                // Hours-24-168-30
                dHoursPerDay = 24.0; dHoursPerWeek = 168.0; dDaysPerMonth = 30.0;
            }

            // Duration
            string strTask = string.Format("{0};{1};{2};{3};{4}", nUniqueID, dML, dMLCost, dOptCoeff, dPesCoeff);

            // Semicolon-separated record: UniqueID; likely duration; likely cost; optimistic
            // coefficient; pessimistic coefficient. Doubles are formatted with the current
            // culture, so a comma decimal separator does not clash with ';'.
            SetInputStringBoth("Input", strTask);
            strTask = string.Format("{0}", nTimeUnits);
            SetInputStringBoth("Units", strTask);
            strTask = string.Format("{0}", dHoursPerDay);
            SetInputStringBoth("HoursPerDay", strTask);
            strTask = string.Format("{0}", dHoursPerWeek);
            SetInputStringBoth("HoursPerWeek", strTask);
            strTask = string.Format("{0}", dDaysPerMonth);
            SetInputStringBoth("DaysPerMonth", strTask);

            SetInputStringBoth("CurSymbol", strCurSymbol);
            SetInputStringBoth("PercentCompleted", strCompleted);


            // No stored distribution, so a default triangular one is built. Its '^' fields are 0
            // UniqueID, 1 low, 2 likely, 3 high, 4 seed, 5 truncated flag, 6 distribution type, 7
            // the literal 1, 8 relative position of the original likely value (omitted in the cost
            // point case), and 9 the elapsed flag for duration only.
            if (strDistrib == "")
            {
                // Set default distribution

                long lSeed = rnd.Next(Int32.MaxValue);
                // The seed is long, but rnd.Next keeps it within Int32 range.
                int nDistrib = (int)STDistribFlag.stscale_linear; // Triangle
                int nTruncated = 0; // not truncated

                if (bCost)
                {
                    // A likely cost with no low and high becomes a point value. A reversed range
                    // (high below low) also collapses to the likely value, so the relative M
                    // computed below never divides a negative interval.
                    if (dMLCost > 0.0 && dOptCost == 0.0 && dPesCost == 0.0)
                    {
                        dPesCost = dMLCost;
                        dOptCost = dMLCost;
                    }
                    if (dPesCost < dOptCost)
                    {
                        dPesCost = dMLCost;
                        dOptCost = dMLCost;
                    }
                    // A zero-width range writes eight fields with no relative M, because (likely -
                    // low) / (high - low) would divide by zero.
                    if (dOptCost == dPesCost)
                    {
                        strDistrib = string.Format("{0}^{1}^{2}^{3}^{4}^{5}^{6}^{7}",
                            oTask.UniqueID, dOptCost, dMLCost, dPesCost, lSeed, nTruncated, nDistrib, 1);
                    }
                    else
                    {
                        // Calculate original cost triangle
                        double dInterval = dPesCost - dOptCost;
                        // Position of the original likely value inside the range; for example low
                        // 90, high 110 and original 100 give (100 - 90) / 20 = 0.5.
                        double dRelM = (dMLCostOriginal - dOptCost) / dInterval;
                        strDistrib = string.Format("{0}^{1}^{2}^{3}^{4}^{5}^{6}^{7}^{8}",
                            oTask.UniqueID, dOptCost, dMLCost, dPesCost, lSeed, nTruncated, nDistrib, 1, dRelM);
                    }
                }
                else
                {
                    // Same point-value and reversed-range handling as for cost, applied to the
                    // duration values.
                    if (dML > 0.0 && dOpt == 0.0 && dPes == 0.0)
                    {
                        dPes = dML;
                        dOpt = dML;
                    }
                    if (dPes < dOpt)
                    {
                        dPes = dML;
                        dOpt = dML;
                    }

                    // The elapsed marker comes from settings (default " e") and is looked up in
                    // the Duration field text. A missing marker or any exception from GetField
                    // leaves isElapsed at 0, which becomes field 9.
                    int isElapsed = 0;
                    try
                    {
                        // Set time units according to elapsed duration
                        string strUnits = GetInputStringBoth("Settings", "MapMSProjectElapsed", " e");

                        // The duration text is searched for the configured elapsed marker. Any
                        // failure leaves isElapsed at 0.
                        int nIndex = oTask.GetField(PjField.pjTaskDuration).IndexOf(strUnits);
                        if (nIndex >= 0)
                            isElapsed = 1; // elapsed duration
                    }
                    catch
                    {
                    }

                    // Unlike the cost case, a zero-width duration still writes ten fields, with
                    // 0.5 placed in the relative-M slot.
                    if (dOpt == dPes)
                    {
                        strDistrib = string.Format("{0}^{1}^{2}^{3}^{4}^{5}^{6}^{7}^{8}^{9}",
                            oTask.UniqueID, dOpt, dML, dPes, lSeed, nTruncated, nDistrib, 1, 0.5, isElapsed);
                    }
                    else
                    {
                        // Calculate original duration triangle
                        double dInterval = dPes - dOpt;
                        // Same ratio as for cost; with low 8, high 12 and original 11, relative M
                        // is (11 - 8) / 4 = 0.75.
                        double dRelM = (dMLOriginal - dOpt) / dInterval;
                        strDistrib = string.Format("{0}^{1}^{2}^{3}^{4}^{5}^{6}^{7}^{8}^{9}",
                            oTask.UniqueID, dOpt, dML, dPes, lSeed, nTruncated, nDistrib, 1, dRelM, isElapsed);
                    }

                }


            }
            else
            {
                // There is existing distribution assigned to Text
                // Adjust optimistic and pessimistic values according, assuming that user used calculated LOW and HIGH 

                string[] strFields = strDistrib.Split(new char[] { '^' });
                // When the task's current values do not pass the checks below, the stored string
                // is handed on unchanged.
                int nFields = strFields.Count();
                if (bCost)
                {
                    // Cost
                    if ((dOptCost > 0.0 && dMLCost > 0.0) || (dPesCost > 0.0 && dMLCost > 0.0))
                    {
                        // Rewriting requires a positive likely cost above the low and a low below
                        // the high, so the interval used below is positive.
                        if (dMLCost > 0.0 && dMLCost > dOptCost && dOptCost < dPesCost)
                        {
                            // Calculate relative M
                            // Test on version 6
                            if (nFields > 8)
                            {
                                // Only strings with at least nine fields have a relative-M slot at
                                // index 8 to update. int.Parse throws if field 6 is not an
                                // integer, and only custom or linear types get the slot
                                // recomputed.
                                int nTriangle = int.Parse(strFields[6]);
                                if (nTriangle == (int)STDistribFlag.stscale_custom || nTriangle == (int)STDistribFlag.stscale_linear)
                                {
                                    // The original likely value is replaced by the current one
                                    // when unset, within 0.001 absolute, or within 1 percent
                                    // relative. For example, likely 100 and original 100.5 differ
                                    // by 0.5 percent, so 100 is used and relative M is computed
                                    // from it.
                                    if (dMLCostOriginal < 0.0 || Math.Abs(dMLCost - dMLCostOriginal) < 0.001)
                                        dMLCostOriginal = dMLCost;
                                    if (dMLCost != 0.0 && (Math.Abs((dMLCost - dMLCostOriginal) / dMLCost) < 0.01))
                                        dMLCostOriginal = dMLCost;
                                    double dInterval = dPesCost - dOptCost;
                                    // An original likely value outside low..high leaves the stored
                                    // relative M in field 8 as it was.
                                    if (dMLCostOriginal >= dOptCost && dMLCostOriginal <= dPesCost)
                                    {
                                        double dRelM = (dMLCostOriginal - dOptCost) / dInterval;
                                        strFields[8] = dRelM.ToString();
                                    }
                                }
                            }

                            // The string is rebuilt field by field, with fields 1 to 3 taken from
                            // the task's current low, likely and high and all other fields,
                            // including the seed, kept. '^' goes between fields only, so the field
                            // count is unchanged.
                            string strOpt = Convert.ToString(dOptCost);
                            string strPes = Convert.ToString(dPesCost);
                            strDistrib = "";
                            for (int n = 0; n < nFields; n++)
                            {
                                string strTmp = strFields[n];
                                if (n == 1)
                                    strTmp = strOpt;
                                else if (n == 2)
                                    strTmp = dMLCost.ToString();
                                else if (n == 3)
                                    strTmp = strPes;

                                strDistrib += strTmp;
                                if (n < nFields - 1)
                                    strDistrib += "^";
                            }
                        }
                    }
                }
                else
                {
                    // Duration
                    if ((dOpt > 0.0 && dML > 0.0) || (dPes > 0.0 && dML > 0.0))
                    {
                        // Mirrors the cost branch on duration values, with the same thresholds,
                        // the same index-8 update and the same rebuild.
                        if (dML > 0.0 && dML > dOpt && dOpt < dPes)
                        {
                            // Calculate relative M
                            // Test on version 6
                            if (nFields > 8)
                            {
                                int nTriangle = int.Parse(strFields[6]);
                                if (nTriangle == (int)STDistribFlag.stscale_custom || nTriangle == (int)STDistribFlag.stscale_linear)
                                {
                                    if (dMLOriginal < 0.0 || Math.Abs(dML - dMLOriginal) < 0.001)
                                        dMLOriginal = dML;
                                    if (dML != 0.0 && (Math.Abs((dML - dMLOriginal) / dML) < 0.01))
                                        dMLOriginal = dML;
                                    double dInterval = dPes - dOpt;
                                    if (dMLOriginal >= dOpt && dMLOriginal <= dPes)
                                    {
                                        double dRelM = (dMLOriginal - dOpt) / dInterval;
                                        strFields[8] = dRelM.ToString();
                                    }
                                }
                            }
                            string strOpt = Convert.ToString(dOpt);
                            string strPes = Convert.ToString(dPes);
                            strDistrib = "";
                            for (int n = 0; n < nFields; n++)
                            {
                                string strTmp = strFields[n];
                                if (n == 1)
                                    strTmp = strOpt;
                                else if (n == 2)
                                    strTmp = dML.ToString();
                                else if (n == 3)
                                    strTmp = strPes;

                                strDistrib += strTmp;
                                if (n < nFields - 1)
                                    strDistrib += "^";
                            }
                        }
                    }
                }

            }

            // The final string, new or adjusted, goes under the key matching the mode, paired with
            // the command code chosen below.
            if (bCost)
                SetInputStringBoth("InputCost", strDistrib);
            else
                SetInputStringBoth("InputDuration", strDistrib);

            // Output
            SetInputStringBoth("OutputDuration", "");
            // Both output keys are emptied before the launch, leaving no value from an earlier run
            // in them.
            SetInputStringBoth("OutputCost", "");

            // Start the process
            Process proc = new Process();

            // An empty path stops the command before anything is started; the inputs already
            // written stay as they are.
            string strPath = GetRiskyProjectPathBoth();
            if (strPath == "")
            {
                MessageBox.Show("RiskyProject is not found. Please launch RiskyProject from Windows start menu and then try to define distribution again", strTitle);
                return;
            }
            // The path is given as it is: with UseShellExecute a path holding spaces needs no quotes.
            proc.StartInfo.FileName = strPath;
            // The first argument is the quoted placeholder "NA" and the second a command code,
            // 1001 for cost and 1000 for duration.
            if (bCost)
                // Cost
                proc.StartInfo.Arguments = string.Format("\"{0}\" {1}", "NA", 1001);
            else
                // Duration
                proc.StartInfo.Arguments = string.Format("\"{0}\" {1}", "NA", 1000);
            // Start does not wait for the program to exit, so the method goes on at once to arm
            // the timer.
            proc.Start();

            // Set timer
            timer1.Interval = 500; // 0.5 seconds
            // Re-enabling restarts the 500 ms polling on every call, while the handler is attached
            // at most once; attaching it again would run timer_Tick several times per tick.
            timer1.Enabled = true;
            if (bTimerTickAttached == false)
            {
                timer1.Tick += new EventHandler(timer_Tick);
                bTimerTickAttached = true;
            }
        }


        /// <summary>
        /// Opens a results view for exactly one selected task. It requires IsRiskyProjectRunning to
        /// be true and sends UniqueID, Duration, base cost and the two coefficients as the Input
        /// record. nSens selects the command code (1 gives 1004, 2 gives 1003, 3 gives 1008). No
        /// timer is armed, so nothing is read back.
        /// </summary>
        public static void ShowOutput(Microsoft.Office.Interop.MSProject.Application projApp, short nSens, bool bProf)
        {
            m_bProf = bProf;
            MSProjectApp = projApp;
            String strTitle = "Statistical Distribution";

            // Check if MS Project is open and schedule is loaded
            if (projApp.Projects.Count == 0 || (projApp.Projects.Count > 0 && projApp.ActiveProject == null))
            {
                MessageBox.Show("The project schedule is not defined. Please create or open a project schedule", strTitle);
                return;
            }

            // Results can be viewed for one selected task only
            string strMsg = "Please select one task to view results";
            // Check if nothing is selected or this is a selection of several tasks 
            if (projApp.ActiveSelection.Tasks == null)
            {
                MessageBox.Show(strMsg, strTitle);
                return;
            }
            if (projApp.ActiveSelection.Tasks.Count != 1)
            {
                MessageBox.Show(strMsg, strTitle);
                return;
            }

            if (IsRiskyProjectRunning() == false)
            {
                MessageBox.Show("Please calculate the schedule first", strTitle);
                return;
            }

            Microsoft.Office.Interop.MSProject.Task oTask;
            oTask = projApp.ActiveSelection.Tasks[1];
            if (oTask == null)
            {
                MessageBox.Show(strMsg, strTitle);
                return;
            }

            SetInputStringBoth("TaskName", oTask.Name);

            // Cost
            int nUniqID = oTask.UniqueID;
            double dBaseCost = 0.0;
            // The base-cost field index defaults to 0 and is passed straight to GetCostBase, which
            // fills dBaseCost by reference.
            int nMapBase = Convert.ToInt32(GetInputStringBoth("Settings", "MapCostBase", "0")); // Cost Base Field
            GetCostBase(oTask, nMapBase, ref dBaseCost);
            double dOptCoeff = Convert.ToDouble(GetInputStringBoth("Settings", "ScheduleOptdurCoeff", "0.9"));
            double dPesCoeff = Convert.ToDouble(GetInputStringBoth("Settings", "SchedulePesdurCoeff", "1.1"));

            string strTask = string.Format("{0};{1};{2};{3};{4}", 
                nUniqID, oTask.Duration, dBaseCost, dOptCoeff, dPesCoeff);
            SetInputStringBoth("Input", strTask);

            // Start the process
            Process proc = new Process();

            string strPath = GetRiskyProjectPathBoth();
            if (strPath == "")
            {
                MessageBox.Show("RiskyProject is not found. Please launch RiskyProject from Windows start menu and then try again", strTitle);
                return;
            }
            proc.StartInfo.FileName = strPath;
            if (nSens == 1)
                proc.StartInfo.Arguments = string.Format("\"{0}\" {1}", "NA", 1004);
            else if(nSens == 2)
                proc.StartInfo.Arguments = string.Format("\"{0}\" {1}", "NA", 1003);
            else if (nSens == 3) // Finish cost sensitivity
                proc.StartInfo.Arguments = string.Format("\"{0}\" {1}", "NA", 1008);
            proc.Start();
        }

        /// <summary>
        /// Needs only an open active project, not a selection; nOption is passed unchanged as the
        /// command code after the "NA" placeholder, and nothing is written through
        /// SetInputStringBoth.
        /// </summary>
        public static void ShowOption(Microsoft.Office.Interop.MSProject.Application projApp, int nOption, bool bProf)
        {
            m_bProf = bProf;
            MSProjectApp = projApp;
            String strTitle = "RiskyProject Options";

            // Check if MS Project is open and schedule is loaded
            if (projApp.Projects.Count == 0 || (projApp.Projects.Count > 0 && projApp.ActiveProject == null))
            {
                MessageBox.Show("The project schedule is not defined. Please create or open a project schedule", strTitle);
                return;
            }

            // Start the process
            Process proc = new Process();

            string strPath = GetRiskyProjectPathBoth();
            if (strPath == "")
            {
                MessageBox.Show("RiskyProject is not found. Please launch RiskyProject from Windows start menu and then try again", strTitle);
                return;
            }
            proc.StartInfo.FileName = strPath;
            proc.StartInfo.Arguments = string.Format("\"{0}\" {1}", "NA", nOption.ToString());
            proc.Start();
        }

        /// <summary>
        /// Process.Start with a web address hands it to the shell, which opens it in the default
        /// browser; the call returns without waiting.
        /// </summary>
        public static void ShowHelp()
        {
            Process.Start("http://www.vendor.example/Help4/RP_Help.php?file=RP72_Help_Content.html");
        }

        /// <summary>
        /// Same shell launch as ShowHelp, for the tutorial page.
        /// </summary>
        public static void ShowTutorial()
        {
            Process.Start("https://vendor.example/products/riskyproject-tutorial/");
        }

        public static void ShowAbout()
        {
            // Show RiskyProject ProjAddin dialog
            RPRibbon rpRibbon = new RPRibbon();
            // ShowDialog is modal, so the ribbon command blocks until the dialog is closed.
            rpRibbon.ShowDialog();
        }

        public static void ShowAboutLite()
        {
            // Show RiskyProject ProjAddin dialog
            RPLiteRibbon rpRibbon = new RPLiteRibbon();
            // Same modal pattern as ShowAbout, with the RPLiteRibbon dialog.
            rpRibbon.ShowDialog();
        }
    }
}

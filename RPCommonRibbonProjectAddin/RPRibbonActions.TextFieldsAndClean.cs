/*
 * Clears statistical-distribution data from the selected Microsoft Project tasks and their outline
 * descendants, plus index-based read and write helpers for the thirty task text fields. Clean
 * checks that a project and a selection exist and reads the field mapping from settings. It
 * switches Project to manual calculation, hands the selection to CleanForTasks and then restores
 * the previous calculation mode. CleanForTasks walks the outline tree with a shared visited map.
 * For each task it calls CleanTextField on the cost and duration text fields, and zeroes the
 * mapped Cost and Duration fields only when that text field held something. All field helpers
 * swallow interop exceptions and act on nothing when the index is outside their range.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using MSProject = Microsoft.Office.Interop.MSProject;
using Microsoft.Win32;

namespace RPCommonRibbon_ProjectAddin
{
    public partial class RPRibbonActions
    {
        /// <summary>
        /// Reads the text field chosen by the 0-based index nTextField into strDistrib, so index 0
        /// is Text1 and index 29 is Text30. The result comes back through the ref parameter rather
        /// than a return value. An index outside 0..29 leaves strDistrib empty, and so does an
        /// exception thrown by the Project getter.
        /// </summary>
        public static void GetTextField(Microsoft.Office.Interop.MSProject.Task task, ref string strDistrib, int nTextField)
        {
            // The reset comes before the try, so the caller gets an empty string, never its own
            // earlier value, whenever no case matches or the read fails.
            strDistrib = "";
            try
            {
                // The index is 0-based here, one less than the Text field number. The cost and
                // duration indexes used by CleanForTasks are 1-based, so a mapping of 11 selects
                // Text12 here but Cost11 would not exist there.
                switch (nTextField)
                {
                    case 0:
                        strDistrib = task.Text1;
                        break;
                    case 1:
                        strDistrib = task.Text2;
                        break;
                    case 2:
                        strDistrib = task.Text3;
                        break;
                    case 3:
                        strDistrib = task.Text4;
                        break;
                    case 4:
                        strDistrib = task.Text5;
                        break;
                    case 5:
                        strDistrib = task.Text6;
                        break;
                    case 6:
                        strDistrib = task.Text7;
                        break;
                    case 7:
                        strDistrib = task.Text8;
                        break;
                    case 8:
                        strDistrib = task.Text9;
                        break;
                    case 9:
                        strDistrib = task.Text10;
                        break;
                    case 10:
                        strDistrib = task.Text11;
                        break;
                    case 11:
                        strDistrib = task.Text12;
                        break;
                    case 12:
                        strDistrib = task.Text13;
                        break;
                    case 13:
                        strDistrib = task.Text14;
                        break;
                    case 14:
                        strDistrib = task.Text15;
                        break;
                    case 15:
                        strDistrib = task.Text16;
                        break;
                    case 16:
                        strDistrib = task.Text17;
                        break;
                    case 17:
                        strDistrib = task.Text18;
                        break;
                    case 18:
                        strDistrib = task.Text19;
                        break;
                    case 19:
                        strDistrib = task.Text20;
                        break;
                    case 20:
                        strDistrib = task.Text21;
                        break;
                    case 21:
                        strDistrib = task.Text22;
                        break;
                    case 22:
                        strDistrib = task.Text23;
                        break;
                    case 23:
                        strDistrib = task.Text24;
                        break;
                    case 24:
                        strDistrib = task.Text25;
                        break;
                    case 25:
                        strDistrib = task.Text26;
                        break;
                    case 26:
                        strDistrib = task.Text27;
                        break;
                    case 27:
                        strDistrib = task.Text28;
                        break;
                    case 28:
                        strDistrib = task.Text29;
                        break;
                    case 29:
                        strDistrib = task.Text30;
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes strDistrib into the text field chosen by the 0-based index nTextField, using the
        /// same mapping as GetTextField, so a value written with index k reads back with index k.
        /// An index outside 0..29 writes nothing, and a failing setter is ignored, so the caller
        /// gets no sign that nothing was stored.
        /// </summary>
        public static void SetTextField(Microsoft.Office.Interop.MSProject.Task task, string strDistrib, int nTextField)
        {
            try
            {
                // Example: nTextField 10 writes Text11, which is the field Clean uses by default
                // for the cost distribution.
                switch (nTextField)
                {
                    case 0:
                        task.Text1 = strDistrib;
                        break;
                    case 1:
                        task.Text2 = strDistrib;
                        break;
                    case 2:
                        task.Text3 = strDistrib;
                        break;
                    case 3:
                        task.Text4 = strDistrib;
                        break;
                    case 4:
                        task.Text5 = strDistrib;
                        break;
                    case 5:
                        task.Text6 = strDistrib;
                        break;
                    case 6:
                        task.Text7 = strDistrib;
                        break;
                    case 7:
                        task.Text8 = strDistrib;
                        break;
                    case 8:
                        task.Text9 = strDistrib;
                        break;
                    case 9:
                        task.Text10 = strDistrib;
                        break;
                    case 10:
                        task.Text11 = strDistrib;
                        break;
                    case 11:
                        task.Text12 = strDistrib;
                        break;
                    case 12:
                        task.Text13 = strDistrib;
                        break;
                    case 13:
                        task.Text14 = strDistrib;
                        break;
                    case 14:
                        task.Text15 = strDistrib;
                        break;
                    case 15:
                        task.Text16 = strDistrib;
                        break;
                    case 16:
                        task.Text17 = strDistrib;
                        break;
                    case 17:
                        task.Text18 = strDistrib;
                        break;
                    case 18:
                        task.Text19 = strDistrib;
                        break;
                    case 19:
                        task.Text20 = strDistrib;
                        break;
                    case 20:
                        task.Text21 = strDistrib;
                        break;
                    case 21:
                        task.Text22 = strDistrib;
                        break;
                    case 22:
                        task.Text23 = strDistrib;
                        break;
                    case 23:
                        task.Text24 = strDistrib;
                        break;
                    case 24:
                        task.Text25 = strDistrib;
                        break;
                    case 25:
                        task.Text26 = strDistrib;
                        break;
                    case 26:
                        task.Text27 = strDistrib;
                        break;
                    case 27:
                        task.Text28 = strDistrib;
                        break;
                    case 28:
                        task.Text29 = strDistrib;
                        break;
                    case 29:
                        task.Text30 = strDistrib;
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Entry point for the clean action. It validates the project and the selection, loads the
        /// field mapping and clears the selected tasks through CleanForTasks. It then reports to
        /// the user whether anything was found, phrased for one task or several.
        /// </summary>
        public static void Clean(Microsoft.Office.Interop.MSProject.Application projApp, bool bProf)
        {
            // Stored in the class's static fields so other members of the partial class can read
            // the mode flag and the Project application after this call.
            m_bProf = bProf;
            // The wait cursor is set before the validation checks, so it is already showing when
            // one of the early-return message boxes appears.
            Cursor.Current = Cursors.WaitCursor;
            MSProjectApp = projApp;
            string strTitle = "Statistical Distribution";
            // The second clause covers the case where projects are loaded but none of them is
            // active; either way there is no schedule to work on.
            if (projApp.Projects.Count == 0 || (projApp.Projects.Count > 0 && projApp.ActiveProject == null))
            {
                MessageBox.Show("The project schedule is not defined. Please create or open a project schedule", strTitle);
                return;
            }
            string strMessage = "Please select a task for group of tasks to clean statistical distribution";
            // A null Tasks collection is handled the same way as an empty selection, and is
            // checked first so Count is never read on null.
            if (projApp.ActiveSelection.Tasks == null)
            {
                MessageBox.Show(strMessage, strTitle);
                return;
            }
            // nSelTasks counts only the directly selected rows. It later picks the singular or
            // plural message, even when CleanForTasks also clears the outline children of a
            // selected summary task.
            int nSelTasks = projApp.ActiveSelection.Tasks.Count;
            if (nSelTasks == 0)
            {
                MessageBox.Show(strMessage, strTitle);
                return;
            }

            // Cost and duration fields are 1-based numbers, Cost1..Cost5 and
            // Duration1..Duration10, where 0 means not mapped. With the defaults, low maps to
            // field 1, high to field 3 and most-likely to 0, so a distribution on a task zeroes
            // Cost1 and Cost3 and leaves every other Cost field as it was.
            int nCostLowField = Convert.ToInt32(GetInputStringBoth("Settings", "MapCostLow", "1"));
            int nCostHighField = Convert.ToInt32(GetInputStringBoth("Settings", "MapCostHigh", "3"));
            int nCostMLField = Convert.ToInt32(GetInputStringBoth("Settings", "MapCostML", "0"));
            int nDurLowField = Convert.ToInt32(GetInputStringBoth("Settings", "MapDurLow", "1"));
            int nDurHighField = Convert.ToInt32(GetInputStringBoth("Settings", "MapDurHigh", "3"));
            int nDurMLField = Convert.ToInt32(GetInputStringBoth("Settings", "MapDurML", "0"));
            // The distribution text fields use the 0-based index of GetTextField and
            // CleanTextField. The default 11 is Text12 for cost and the default 10 is Text11 for
            // duration.
            int nTextFieldCost = Convert.ToInt32(GetInputStringBoth("Settings", "MapDistribCost", "11"));
            int nTextFieldDuration = Convert.ToInt32(GetInputStringBoth("Settings", "MapDistribDur", "10"));
            // The user's calculation mode is saved so it can be put back after the bulk edit.
            MSProject.PjCalculation pjCalc = projApp.Calculation;
            // Manual calculation stops Project from recalculating the schedule after each of the
            // many field assignments made during the walk.
            projApp.Calculation = MSProject.PjCalculation.pjManual;
            bool bFoundCost = false;
            bool bFoundDuration = false;
            // A fresh map for each run, so tasks visited in an earlier clean are processed again.
            Hashtable map = new Hashtable();
            // The two flags start false and are only ever set to true inside the recursion. After
            // the walk they tell whether any visited task had a non-empty cost or duration text
            // field.
            CleanForTasks(projApp.ActiveSelection.Tasks, ref bFoundCost, ref bFoundDuration, nCostLowField, nCostMLField, nCostHighField, nDurLowField,
                nDurMLField, nDurHighField, nTextFieldCost, nTextFieldDuration, map);
            // Restored before the result messages, so the schedule is recalculated in the user's
            // own mode before the user is told the outcome.
            projApp.Calculation = pjCalc;
            Cursor.Current = Cursors.Default;
            // No flag set means every visited task had both mapped text fields empty, or the text
            // reads and writes all failed; in that case no Cost or Duration field was touched.
            if (!bFoundCost && !bFoundDuration)
            {
                MessageBox.Show("Statistical distributions are not found", strTitle);
                return;
            }
            // Only the wording depends on the selection size; the reset itself has already been
            // applied to the whole selection and its descendants.
            if (nSelTasks > 1)
            {
                MessageBox.Show("All statistical distributions for selected tasks are reset", strTitle);
            }
            else
            {
                MessageBox.Show("Statistical distribution for the selected task is reset", strTitle);
            }
        }

        /// <summary>
        /// Clears distribution data for each task in the collection and recurses into outline
        /// children. The map carries the visited tasks across every level of the recursion, so
        /// each task is processed at most once per run.
        /// </summary>
        public static void CleanForTasks(Microsoft.Office.Interop.MSProject.Tasks tasks, ref bool bFoundCost, ref bool bFoundDuration,
            int nCostLowField, int nCostMLField, int nCostHighField, int nDurLowField, int nDurMLField, int nDurHighField,
            int nTextFieldCost, int nTextFieldDuration, Hashtable map)
        {
            int nTasks = tasks.Count;
            // Items are taken through the 1-based nTsk, because Project collections start at 1,
            // and a null entry such as a blank row is skipped.
            for (int nTsk = 1; nTsk <= nTasks; nTsk++)
            {
                // Indexing the Project collection is a COM call; a null item cannot be
                // dereferenced, so it is checked before UniqueID is read.
                MSProject.Task task = tasks[nTsk];
                // UniqueID joined with the project is used as the visited key because the same
                // task can be reached twice: once from the selection and again as an outline child
                // of a selected summary task. Without this check its fields would be cleared twice
                // and the recursion could repeat whole subtrees. UniqueID alone can repeat across
                // the projects of a consolidated view.
                if (task == null || map.ContainsKey(task.UniqueID + task.Project))
                    continue;
                // The task is marked before its children are visited, so if the same task is
                // reached again deeper in the same walk it is skipped instead of being recursed
                // into a second time.
                map[task.UniqueID + task.Project] = true;
                // Only direct children come back here; deeper levels are reached by the recursive
                // call, which processes each child's own OutlineChildren.
                MSProject.Tasks children = task.OutlineChildren;
                if (children.Count > 0)
                {
                    // Children are cleaned before the parent's own fields, so a summary task is
                    // handled only after its whole subtree. The same ref flags and map pass down,
                    // so a distribution found at any depth is reported by Clean.
                    CleanForTasks(children, ref bFoundCost, ref bFoundDuration, nCostLowField, nCostMLField, nCostHighField, nDurLowField,
                        nDurMLField, nDurHighField, nTextFieldCost, nTextFieldDuration, map);
                }
                // Both text fields are cleaned before either group of numeric fields. Each call
                // clears its field and says whether it held anything, and that answer decides
                // whether the matching Cost or Duration fields are zeroed. A task with an empty
                // cost text keeps its Cost values untouched.
                bool bCostRes = CleanTextField(nTextFieldCost, task);
                bool bDurRes = CleanTextField(nTextFieldDuration, task);
                // One try covers all the numeric resets of this task. An assignment that throws
                // skips the remaining resets for this task only, and the loop moves on to the next
                // task.
                try
                {
                    // The flag is set before any Cost assignment, so it is true even when the
                    // assignments that follow fail.
                    if (bCostRes)
                    {
                        bFoundCost = true;
                        // A mapped value outside 1..5 matches no case and clears nothing. Several
                        // mappings may point at the same field, which is then simply zeroed more
                        // than once.
                        if (nCostLowField > 0)
                        {
                            switch (nCostLowField)
                            {
                                case 1:
                                    task.Cost1 = 0;
                                    break;
                                case 2:
                                    task.Cost2 = 0;
                                    break;
                                case 3:
                                    task.Cost3 = 0;
                                    break;
                                case 4:
                                    task.Cost4 = 0;
                                    break;
                                case 5:
                                    task.Cost5 = 0;
                                    break;
                            }
                        }

                        // Most-likely cost mapping; it defaults to 0, so with the default settings
                        // this block is skipped.
                        if (nCostMLField > 0)
                        {
                            switch (nCostMLField)
                            {
                                case 1:
                                    task.Cost1 = 0;
                                    break;
                                case 2:
                                    task.Cost2 = 0;
                                    break;
                                case 3:
                                    task.Cost3 = 0;
                                    break;
                                case 4:
                                    task.Cost4 = 0;
                                    break;
                                case 5:
                                    task.Cost5 = 0;
                                    break;
                            }
                        }

                        // High cost mapping, default 3, which zeroes Cost3.
                        if (nCostHighField > 0)
                        {
                            switch (nCostHighField)
                            {
                                case 1:
                                    task.Cost1 = 0;
                                    break;
                                case 2:
                                    task.Cost2 = 0;
                                    break;
                                case 3:
                                    task.Cost3 = 0;
                                    break;
                                case 4:
                                    task.Cost4 = 0;
                                    break;
                                case 5:
                                    task.Cost5 = 0;
                                    break;
                            }
                        }
                    }

                    // Handled independently of the cost branch, so a task can have only its
                    // duration values reset when only its duration text was non-empty.
                    if (bDurRes)
                    {
                        bFoundDuration = true;
                        // Duration mappings accept 1..10 against Duration1..Duration10; any other
                        // value clears nothing. With the defaults, low 1 and high 3 zero Duration1
                        // and Duration3.
                        if (nDurLowField > 0)
                        {
                            switch (nDurLowField)
                            {
                                case 1:
                                    task.Duration1 = 0;
                                    break;
                                case 2:
                                    task.Duration2 = 0;
                                    break;
                                case 3:
                                    task.Duration3 = 0;
                                    break;
                                case 4:
                                    task.Duration4 = 0;
                                    break;
                                case 5:
                                    task.Duration5 = 0;
                                    break;
                                case 6:
                                    task.Duration6 = 0;
                                    break;
                                case 7:
                                    task.Duration7 = 0;
                                    break;
                                case 8:
                                    task.Duration8 = 0;
                                    break;
                                case 9:
                                    task.Duration9 = 0;
                                    break;
                                case 10:
                                    task.Duration10 = 0;
                                    break;
                            }
                        }

                        // Most-likely duration mapping, default 0, so skipped unless the setting
                        // names a field.
                        if (nDurMLField > 0)
                        {
                            switch (nDurMLField)
                            {
                                case 1:
                                    task.Duration1 = 0;
                                    break;
                                case 2:
                                    task.Duration2 = 0;
                                    break;
                                case 3:
                                    task.Duration3 = 0;
                                    break;
                                case 4:
                                    task.Duration4 = 0;
                                    break;
                                case 5:
                                    task.Duration5 = 0;
                                    break;
                                case 6:
                                    task.Duration6 = 0;
                                    break;
                                case 7:
                                    task.Duration7 = 0;
                                    break;
                                case 8:
                                    task.Duration8 = 0;
                                    break;
                                case 9:
                                    task.Duration9 = 0;
                                    break;
                                case 10:
                                    task.Duration10 = 0;
                                    break;
                            }
                        }

                        // High duration mapping, default 3, which zeroes Duration3.
                        if (nDurHighField > 0)
                        {
                            switch (nDurHighField)
                            {
                                case 1:
                                    task.Duration1 = 0;
                                    break;
                                case 2:
                                    task.Duration2 = 0;
                                    break;
                                case 3:
                                    task.Duration3 = 0;
                                    break;
                                case 4:
                                    task.Duration4 = 0;
                                    break;
                                case 5:
                                    task.Duration5 = 0;
                                    break;
                                case 6:
                                    task.Duration6 = 0;
                                    break;
                                case 7:
                                    task.Duration7 = 0;
                                    break;
                                case 8:
                                    task.Duration8 = 0;
                                    break;
                                case 9:
                                    task.Duration9 = 0;
                                    break;
                                case 10:
                                    task.Duration10 = 0;
                                    break;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Empties the text field chosen by the 0-based index, using the same mapping as
        /// GetTextField. It returns true only when the field held a value and the write succeeded.
        /// The return value is what CleanForTasks uses to decide whether a distribution existed on
        /// the task, so an empty field returns false and leaves the related numeric fields alone.
        /// </summary>
        public static bool CleanTextField(int nTextField, MSProject.Task task)
        {
            // Stays false for an index outside 0..29, for an already empty field, and when the
            // getter or setter throws before bRes is set.
            bool bRes = false;
            try
            {
                // Example: index 10 checks Text11; a value of "x" there is replaced with "" and
                // true is returned, while an empty Text11 returns false and writes nothing.
                switch (nTextField)
                {
                    case 0:
                        // The comparison is against the empty string, so a field holding only
                        // spaces still counts as a distribution and is cleared.
                        if (task.Text1 != "")
                        {
                            task.Text1 = "";
                            bRes = true;
                        }
                        break;
                    case 1:
                        if (task.Text2 != "")
                        {
                            task.Text2 = "";
                            bRes = true;
                        }
                        break;
                    case 2:
                        if (task.Text3 != "")
                        {
                            task.Text3 = "";
                            bRes = true;
                        }
                        break;
                    case 3:
                        if (task.Text4 != "")
                        {
                            task.Text4 = "";
                            bRes = true;
                        }
                        break;
                    case 4:
                        if (task.Text5 != "")
                        {
                            task.Text5 = "";
                            bRes = true;
                        }
                        break;
                    case 5:
                        if (task.Text6 != "")
                        {
                            task.Text6 = "";
                            bRes = true;
                        }
                        break;
                    case 6:
                        if (task.Text7 != "")
                        {
                            task.Text7 = "";
                            bRes = true;
                        }
                        break;
                    case 7:
                        if (task.Text8 != "")
                        {
                            task.Text8 = "";
                            bRes = true;
                        }
                        break;
                    case 8:
                        if (task.Text9 != "")
                        {
                            task.Text9 = "";
                            bRes = true;
                        }
                        break;
                    case 9:
                        if (task.Text10 != "")
                        {
                            task.Text10 = "";
                            bRes = true;
                        }
                        break;
                    case 10:
                        if (task.Text11 != "")
                        {
                            task.Text11 = "";
                            bRes = true;
                        }
                        break;
                    case 11:
                        if (task.Text12 != "")
                        {
                            task.Text12 = "";
                            bRes = true;
                        }
                        break;
                    case 12:
                        if (task.Text13 != "")
                        {
                            task.Text13 = "";
                            bRes = true;
                        }
                        break;
                    case 13:
                        if (task.Text14 != "")
                        {
                            task.Text14 = "";
                            bRes = true;
                        }
                        break;
                    case 14:
                        if (task.Text15 != "")
                        {
                            task.Text15 = "";
                            bRes = true;
                        }
                        break;
                    case 15:
                        if (task.Text16 != "")
                        {
                            task.Text16 = "";
                            bRes = true;
                        }
                        break;
                    case 16:
                        if (task.Text17 != "")
                        {
                            task.Text17 = "";
                            bRes = true;
                        }
                        break;
                    case 17:
                        if (task.Text18 != "")
                        {
                            task.Text18 = "";
                            bRes = true;
                        }
                        break;
                    case 18:
                        if (task.Text19 != "")
                        {
                            task.Text19 = "";
                            bRes = true;
                        }
                        break;
                    case 19:
                        if (task.Text20 != "")
                        {
                            task.Text20 = "";
                            bRes = true;
                        }
                        break;
                    case 20:
                        if (task.Text21 != "")
                        {
                            task.Text21 = "";
                            bRes = true;
                        }
                        break;
                    case 21:
                        if (task.Text22 != "")
                        {
                            task.Text22 = "";
                            bRes = true;
                        }
                        break;
                    case 22:
                        if (task.Text23 != "")
                        {
                            task.Text23 = "";
                            bRes = true;
                        }
                        break;
                    case 23:
                        if (task.Text24 != "")
                        {
                            task.Text24 = "";
                            bRes = true;
                        }
                        break;
                    case 24:
                        if (task.Text25 != "")
                        {
                            task.Text25 = "";
                            bRes = true;
                        }
                        break;
                    case 25:
                        if (task.Text26 != "")
                        {
                            task.Text26 = "";
                            bRes = true;
                        }
                        break;
                    case 26:
                        if (task.Text27 != "")
                        {
                            task.Text27 = "";
                            bRes = true;
                        }
                        break;
                    case 27:
                        if (task.Text28 != "")
                        {
                            task.Text28 = "";
                            bRes = true;
                        }
                        break;
                    case 28:
                        if (task.Text29 != "")
                        {
                            task.Text29 = "";
                            bRes = true;
                        }
                        break;
                    case 29:
                        if (task.Text30 != "")
                        {
                            task.Text30 = "";
                            bRes = true;
                        }
                        break;
                }
            }
            catch
            {
            }
            // Reached after the catch as well, so a failure is reported as false and never as an
            // exception.
            return bRes;
        }

    }
}

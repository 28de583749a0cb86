/*
 * Writes a chosen distribution to the tasks selected in the active Microsoft Project file, or
 * passes empty strings to SetInputStringBoth for five keys when "NA" is given. SetInputDistrib
 * reads field numbers from settings and counts the selection with GetTaskCount to size a progress
 * bar. It then hands the writing to SetInputDistribForTasks with a fresh map. GetTaskCount and
 * GetTaskList walk the outline tree depth-first and share one rule: a Hashtable keyed on UniqueID
 * plus project, so each task is visited once.
 */
using System;
using MSP = Microsoft.Office.Interop.MSProject;
using System.Windows.Forms;

namespace RPCommonRibbon_ProjectAddin
{
    public partial class RPRibbonActions
    {
        public static void SetInputDistrib(Microsoft.Office.Interop.MSProject.Application projApp, string strDistrib, bool bCost)
        {
            Cursor.Current = Cursors.WaitCursor; 

            // With no project open, or no active project, nothing is written.
            if (projApp.Projects.Count == 0 || projApp.Projects.Count > 0 && projApp.ActiveProject == null)
                return;

            // An empty distribution name leaves everything unchanged.
            if (strDistrib == "")
                return;
            if (strDistrib == "NA")
            {
                SetInputStringBoth("OutputDuration", "");
                SetInputStringBoth("OutputCost", "");
                SetInputStringBoth("InputDuration", "");
                SetInputStringBoth("InputCost", "");
                SetInputStringBoth("Input", "");
                return;
            }
            // Calculation is switched to manual while values are written and put back at the end,
            // so the schedule is not recalculated per task. The end is reached also when an
            // exception stops the writing.
            Microsoft.Office.Interop.MSProject.PjCalculation calcTemp = projApp.Calculation;
            projApp.Calculation = Microsoft.Office.Interop.MSProject.PjCalculation.pjManual;
            int nCountTotal = 0;
            try
            {
                // The 10 is only a starting value, since both branches overwrite it from settings.
                // If a setting is not numeric, Convert.ToInt32 throws, and the finally block still
                // restores calculation.
                int nTextField = 10;
                if (bCost == true)
                    nTextField = Convert.ToInt32(GetInputStringBoth("Settings", "MapDistribCost", "11"));
                else
                    nTextField = Convert.ToInt32(GetInputStringBoth("Settings", "MapDistribDur", "10"));
                int nBase = Convert.ToInt32(GetInputStringBoth("Settings", "MapCostBase", "0"));
                Microsoft.Office.Interop.MSProject.Tasks tasks = projApp.ActiveSelection.Tasks;
                System.Collections.Hashtable tempMap = new System.Collections.Hashtable();                    
                // Counts each distinct selected task plus all its outline descendants. For
                // example, a summary with three children gives 4, and selecting the summary and
                // one child still gives 4 because tempMap skips repeats.
                GetTaskCount(tasks, ref nCountTotal, tempMap);           
                if (nCountTotal > 0)
                {
                    m_rpProgress.SetMaximum(nCountTotal);
                    // The progress window only appears above 500 tasks. The finally block hides it
                    // under the same test, so the two thresholds must stay equal.
                    if (nCountTotal > 500)
                    {
                        IntPtr hWnd = FindWindow("JWinproj-WhimperMainClass", null);
                        m_rpProgress.Show(new WindowWrapper(hWnd));
                        m_rpProgress.Invalidate();
                    }
                }
                // A new empty map is used here rather than tempMap, whose keys would already hold
                // every task counted above.
                System.Collections.Hashtable mapTask = new System.Collections.Hashtable();
                SetInputDistribForTasks(tasks, strDistrib, bCost, nTextField, false, nCountTotal, nBase, mapTask);  
                // After writing, only these four keys are cleared; unlike the "NA" branch, "Input"
                // is left as it was.
                SetInputStringBoth("OutputDuration", "");
                SetInputStringBoth("OutputCost", "");
                SetInputStringBoth("InputDuration", "");
                SetInputStringBoth("InputCost", "");
            }
            finally
            {
                if (nCountTotal > 500)
                {
                    m_rpProgress.Hide();
                }
                Cursor.Current = Cursors.Default;
                projApp.Calculation = calcTemp;
            }
        }

        /// <summary>
        /// nCountTotal accumulates across recursive calls, so the caller must start it at zero. The
        /// loop indexes the collection from 1 through Count.
        /// </summary>
        public static void GetTaskCount(Microsoft.Office.Interop.MSProject.Tasks tasks, ref int nCountTotal, System.Collections.Hashtable map)
        {     
            int nCount = tasks.Count;
            Microsoft.Office.Interop.MSProject.Task tempTask;
            for (int nID = 1; nID <= nCount; nID++)
            {
                tempTask = tasks[nID];
                if (tempTask != null)
                {
                    // Joining UniqueID with the project keeps equal UniqueIDs from different
                    // projects apart.
                    string strKey = String.Format("{0}{1}", tempTask.UniqueID, tempTask.Project);
                    if (!map.ContainsKey(strKey))
                    {
                        map[strKey] = true;
                        Microsoft.Office.Interop.MSProject.Tasks taskOut = tempTask.OutlineChildren;                       
                        if (taskOut.Count > 0)
                        {                            
                            GetTaskCount(taskOut, ref nCountTotal, map);
                        }
                        // The increment comes after the recursion, so each task is counted once,
                        // after its children.
                        nCountTotal++;
                    }
                }
            }
        }
        public static void GetTaskList(Microsoft.Office.Interop.MSProject.Tasks tasks, ref string strTaskList, System.Collections.Hashtable map)
        {
            int nCount = tasks.Count;          
            Microsoft.Office.Interop.MSProject.Task tempTask;
            for (int nID = 1; nID <= nCount; nID++)
            {
                tempTask = tasks[nID];
                if (tempTask != null)
                {
                    // As in GetTaskCount, the key joins UniqueID with the project, so tasks from
                    // different projects with equal UniqueID are each listed.
                    string strKey = String.Format("{0}{1}", tempTask.UniqueID, tempTask.Project);
                    if (!map.ContainsKey(strKey))
                    {
                        map[strKey] = true;
                        Microsoft.Office.Interop.MSProject.Tasks taskOut = tempTask.OutlineChildren;                       
                        if (taskOut.Count > 0)
                        {                           
                            GetTaskList(taskOut, ref strTaskList, map);
                        }
                        // A comma is added only when the list already has an entry, so there is no
                        // leading comma. Children are appended before their parent: summary 5 with
                        // children 6 and 7 gives "6,7,5".
                        if (strTaskList != "")
                            strTaskList = strTaskList + ",";
                        strTaskList = strTaskList + tempTask.UniqueID.ToString();                        
                    }
                }
            }
        }      

    }
}

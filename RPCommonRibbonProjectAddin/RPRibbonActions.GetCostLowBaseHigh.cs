/*
 * Reads a task's low, most-likely, base and high cost figures, picking which of the task's Cost1
 * to Cost5 fields feeds each one from mapping numbers held in settings. The base cost comes from
 * GetCostBase with its own mapping. Low and high are read only when both of their mappings are
 * positive, and the most-likely value only when its mapping is positive too. Outside diagnostics
 * mode, low and high are then widened so they enclose the base cost.
 */
using System;
using Task = Microsoft.Office.Interop.MSProject.Task;

namespace RPCommonRibbon_ProjectAddin
{
    public partial class RPRibbonActions
    {
        public static void GetCostLowBaseHigh(Task task, ref double dCostLow, ref double dCostML, ref double dCostBase, ref double dCostHigh, bool bDiagnostics)
        {
            dCostLow = 0;
            dCostHigh = 0;
            dCostBase = 0;
            // -1 marks the most-likely cost as unmapped; it stays -1 unless the low, high and
            // most-likely mappings are all positive.
            dCostML = -1;
            // A setting that is not an integer string makes Convert.ToInt32 throw a
            // FormatException.
            var iMapCostBase = Convert.ToInt32(GetInputStringBoth("Settings", "MapCostBase", "0"));
            GetCostBase(task, iMapCostBase, ref dCostBase);

            var iMapCostLow = Convert.ToInt32(GetInputStringBoth("Settings", "MapCostLow", "1"));
            var iMapCostHigh = Convert.ToInt32(GetInputStringBoth("Settings", "MapCostHigh", "3"));
            var iMapCostML = Convert.ToInt32(GetInputStringBoth("Settings", "MapCostML", "0"));

            // If either mapping is zero or negative, low and high stay 0. A mapping outside 1 to 5
            // matches no case, which also leaves that value at 0.
            if (iMapCostLow > 0 && iMapCostHigh > 0)
            {
                switch (iMapCostLow)
                {
                    case 1:
                        dCostLow = Convert.ToDouble(task.Cost1);
                        break;
                    case 2:
                        dCostLow = Convert.ToDouble(task.Cost2);
                        break;
                    case 3:
                        dCostLow = Convert.ToDouble(task.Cost3);
                        break;
                    case 4:
                        dCostLow = Convert.ToDouble(task.Cost4);
                        break;
                    case 5:
                        dCostLow = Convert.ToDouble(task.Cost5);
                        break;
                }
                switch (iMapCostHigh)
                {
                    case 1:
                        dCostHigh = Convert.ToDouble(task.Cost1);
                        break;
                    case 2:
                        dCostHigh = Convert.ToDouble(task.Cost2);
                        break;
                    case 3:
                        dCostHigh = Convert.ToDouble(task.Cost3);
                        break;
                    case 4:
                        dCostHigh = Convert.ToDouble(task.Cost4);
                        break;
                    case 5:
                        dCostHigh = Convert.ToDouble(task.Cost5);
                        break;
                }
                if (iMapCostML > 0)
                {
                    switch (iMapCostML)
                    {
                        case 1:
                            dCostML = Convert.ToDouble(task.Cost1);
                            break;
                        case 2:
                            dCostML = Convert.ToDouble(task.Cost2);
                            break;
                        case 3:
                            dCostML = Convert.ToDouble(task.Cost3);
                            break;
                        case 4:
                            dCostML = Convert.ToDouble(task.Cost4);
                            break;
                        case 5:
                            dCostML = Convert.ToDouble(task.Cost5);
                            break;
                    }
                    // This compares against the raw low and high, before any widening. For
                    // example, with low 100 and high 300, a mapped 350 falls back to the base
                    // cost.
                    if (dCostML < dCostLow)
                        dCostML = dCostBase;
                    if (dCostML > dCostHigh)
                        dCostML = dCostBase;
                }
                // In diagnostics mode, low and high are returned exactly as mapped.
                if (!bDiagnostics)
                {
                    // This runs only when base is positive and low or high is positive. For
                    // example, with low 120, base 100 and high 0, low drops to 100 and high rises
                    // to 100.
                    if ((dCostLow > 0 && dCostBase > 0) || (dCostHigh > 0 && dCostBase > 0))
                    {
                        if (dCostLow > dCostBase)
                            dCostLow = dCostBase;
                        if (dCostHigh < dCostBase)
                            dCostHigh = dCostBase;
                    }
                }
            }
        }
    }
}

/*
 * Reads one cost field of a Microsoft Project task, picked by a number, into a double the caller
 * passes by reference.
 */
using Microsoft.Office.Interop.MSProject;
using System.Windows.Forms;
using System;

namespace RPCommonRibbon_ProjectAddin
{
    public partial class RPRibbonActions
    {
        public static void GetCostBase(
            Microsoft.Office.Interop.MSProject.Task task,
            int nCostBaseField,
            ref double dCostBase
        )
        {
            switch (nCostBaseField)
            {
                case 0:
                    dCostBase = Convert.ToDouble(task.Cost);
                    break;
                case 1:
                    dCostBase = Convert.ToDouble(task.Cost1);
                    break;
                case 2:
                    dCostBase = Convert.ToDouble(task.Cost2);
                    break;
                case 3:
                    dCostBase = Convert.ToDouble(task.Cost3);
                    break;
                case 4:
                    dCostBase = Convert.ToDouble(task.Cost4);
                    break;
                case 5:
                    dCostBase = Convert.ToDouble(task.Cost5);
                    break;
                // Any other number leaves dCostBase exactly as the caller passed it in, with no
                // error, so the caller's starting value stands as the result.
                default:
                    break;
            }
        }
    }
}

/*
 * Checks that a task's mapped custom cost field holds a number by reading it, converting it to
 * double and writing it back, showing a message box and returning false if that fails. It also
 * formats a duration in the active project's default units.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.MSProject;

namespace RPCommonRibbon_ProjectAddin
{
    public partial class RPRibbonActions
    {
        // Check for bad data in the cost field (common issue is strings in number fields)

        public static bool CheckCostField(Task task, int nCostField, int nLowHighML)
        {
            string error = "Error in field mapping";
            // nLowHighML only picks the dialog caption: 1 gives LOW, 2 gives HIGH, and any other
            // value gives Most Likely.
            if (nLowHighML == 1)
                error = "Error in LOW cost field";
            else if (nLowHighML == 2)
                error = "Error in HIGH cost field";
            else
                error = "Error in Most Likely cost field";

            String strCostField = "Field {0} is read only.\nPlease map cost to another field\nor update custom fields";


            // An nCostField outside 1–5 matches no case, so nothing is checked and the method
            // returns true.
            switch (nCostField)
            {
                // Any exception, from the conversion or from the write-back, is caught. The
                // message names the field, and the method returns false.
                case (1): { try { task.Cost1 = Convert.ToDouble(task.Cost1); } catch { MessageBox.Show(String.Format(strCostField, "'Cost1'"), error); return false; } }; break;
                case (2): { try { task.Cost2 = Convert.ToDouble(task.Cost2); } catch { MessageBox.Show(String.Format(strCostField, "'Cost2'"), error); return false; } }; break;
                case (3): { try { task.Cost3 = Convert.ToDouble(task.Cost3); } catch { MessageBox.Show(String.Format(strCostField, "'Cost3'"), error); return false; } }; break;
                case (4): { try { task.Cost4 = Convert.ToDouble(task.Cost4); } catch { MessageBox.Show(String.Format(strCostField, "'Cost4'"), error); return false; } }; break;
                case (5): { try { task.Cost5 = Convert.ToDouble(task.Cost5); } catch { MessageBox.Show(String.Format(strCostField, "'Cost5'"), error); return false; } }; break;
            }
            return true;
        }

        public static string ConvertDuration(double duration, bool bElapsed)
        {
            PjUnit objUnits = MSProjectApp.ActiveProject.DefaultDurationUnits;
            // For elapsed durations the unit is moved to the next PjUnit value.
            if (bElapsed)
                objUnits += 1;

            return MSProjectApp.DurationFormat(duration, objUnits);
        }
    }
}

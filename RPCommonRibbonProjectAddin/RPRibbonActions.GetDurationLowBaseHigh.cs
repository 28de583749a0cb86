/*
 * Reads low, ML and high duration values for one Project task from numbered custom duration fields
 * chosen by settings. It also reads a base duration: the task's remaining duration for a started
 * task under a remaining-field mapping, and its full duration otherwise. All results come back
 * through the ref parameters. Low and high stay 0 unless both of their mappings are positive. A
 * mapped ML value outside the low–high range is replaced by the base, and outside diagnostics low
 * and high are widened so the base lies between them.
 */
using System;
using Microsoft.Office.Interop.MSProject;

namespace RPCommonRibbon_ProjectAddin
{
    public partial class RPRibbonActions
    {
        /// <summary>
        /// durationBase is assigned on every path. durationML comes back as -1 whenever the ML
        /// mapping is not positive, or when the low and high mappings are not both positive.
        /// </summary>
        public static void GetDurationLowBaseHigh(Microsoft.Office.Interop.MSProject.Task task, ref double durationLow, ref double durationML, ref double durationBase, ref double durationHigh, bool bDiagnostics)
        {
            durationLow = 0;
            durationHigh = 0;
            durationML = -1; // no update, maintain OrgDur
            // Each setting is a field number from 1 to 10, and 0 means unmapped. Convert.ToInt32
            // throws FormatException on non-numeric text. The defaults map low to Duration1 and
            // high to Duration3, with no ML field and no remaining fields.
            int iMapDurLow = Convert.ToInt32(GetInputStringBoth("Settings", "MapDurLow", "1"));
            int iMapDurHigh = Convert.ToInt32(GetInputStringBoth("Settings", "MapDurHigh", "3"));
            int iMapDurML = Convert.ToInt32(GetInputStringBoth("Settings", "MapDurML", "0"));
            int iMapDurRemLow = Convert.ToInt32(GetInputStringBoth("Settings", "MapDurRemLow", "0"));
            int iMapDurRemHigh = Convert.ToInt32(GetInputStringBoth("Settings", "MapDurRemHigh", "0"));


            // && binds tighter than ||, so this branch runs for a started task when the remaining
            // mappings equal the plain ones, or when both remaining mappings are positive. With
            // the defaults (1 and 3 against 0 and 0) neither holds, so a started task still uses
            // its full Duration.
            if ((Convert.ToDouble(task.PercentComplete) > 0) && (iMapDurLow == iMapDurRemLow && iMapDurHigh == iMapDurRemHigh) || (Convert.ToDouble(task.PercentComplete) > 0) && (iMapDurRemLow > 0 && iMapDurRemHigh > 0))
            {
                durationBase = Convert.ToDouble(task.RemainingDuration);
                // The remaining mappings replace the plain ones, so the switches below read the
                // remaining-estimate fields instead. If both remaining mappings are 0, the field
                // reads below are skipped entirely.
                iMapDurLow = iMapDurRemLow;
                iMapDurHigh = iMapDurRemHigh;
            }
            else
            {
                durationBase = Convert.ToDouble(task.Duration);
            }

            if (iMapDurLow > 0 && iMapDurHigh > 0)
            {

                // A mapping above 10 matches no case and leaves durationLow at 0.
                switch (iMapDurLow)
                {
                    case 1:
                        durationLow = Convert.ToDouble(task.Duration1);
                        break;
                    case 2:
                        durationLow = Convert.ToDouble(task.Duration2);
                        break;
                    case 3:
                        durationLow = Convert.ToDouble(task.Duration3);
                        break;
                    case 4:
                        durationLow = Convert.ToDouble(task.Duration4);
                        break;
                    case 5:
                        durationLow = Convert.ToDouble(task.Duration5);
                        break;
                    case 6:
                        durationLow = Convert.ToDouble(task.Duration6);
                        break;
                    case 7:
                        durationLow = Convert.ToDouble(task.Duration7);
                        break;
                    case 8:
                        durationLow = Convert.ToDouble(task.Duration8);
                        break;
                    case 9:
                        durationLow = Convert.ToDouble(task.Duration9);
                        break;
                    case 10:
                        durationLow = Convert.ToDouble(task.Duration10);
                        break;
                }


                // As with low, an unmatched mapping leaves durationHigh at 0. A zero high still
                // matters later, because the clamp raises it to the base.
                switch (iMapDurHigh)
                {
                    case 1:
                        durationHigh = Convert.ToDouble(task.Duration1);
                        break;
                    case 2:
                        durationHigh = Convert.ToDouble(task.Duration2);
                        break;
                    case 3:
                        durationHigh = Convert.ToDouble(task.Duration3);
                        break;
                    case 4:
                        durationHigh = Convert.ToDouble(task.Duration4);
                        break;
                    case 5:
                        durationHigh = Convert.ToDouble(task.Duration5);
                        break;
                    case 6:
                        durationHigh = Convert.ToDouble(task.Duration6);
                        break;
                    case 7:
                        durationHigh = Convert.ToDouble(task.Duration7);
                        break;
                    case 8:
                        durationHigh = Convert.ToDouble(task.Duration8);
                        break;
                    case 9:
                        durationHigh = Convert.ToDouble(task.Duration9);
                        break;
                    case 10:
                        durationHigh = Convert.ToDouble(task.Duration10);
                        break;
                }

                if (iMapDurML > 0)
                {
                    switch (iMapDurML)
                    {
                        case 1:
                            durationML = Convert.ToDouble(task.Duration1);
                            break;
                        case 2:
                            durationML = Convert.ToDouble(task.Duration2);
                            break;
                        case 3:
                            durationML = Convert.ToDouble(task.Duration3);
                            break;
                        case 4:
                            durationML = Convert.ToDouble(task.Duration4);
                            break;
                        case 5:
                            durationML = Convert.ToDouble(task.Duration5);
                            break;
                        case 6:
                            durationML = Convert.ToDouble(task.Duration6);
                            break;
                        case 7:
                            durationML = Convert.ToDouble(task.Duration7);
                            break;
                        case 8:
                            durationML = Convert.ToDouble(task.Duration8);
                            break;
                        case 9:
                            durationML = Convert.ToDouble(task.Duration9);
                            break;
                        case 10:
                            durationML = Convert.ToDouble(task.Duration10);
                            break;
                    }
                    // The ML check compares against the raw low and high, before the clamp below.
                    // An ML mapping above 10 leaves -1 here, which falls below any non-negative
                    // low and so becomes the base. Example: low 4, ML 12, high 10, base 6 gives ML
                    // 6.
                    if (durationML < durationLow)
                    {
                        durationML = durationBase;
                    }
                    if (durationML > durationHigh)
                    {
                        durationML = durationBase;
                    }
                }
                // With diagnostics on, the clamp is skipped and the field values come back exactly
                // as stored.
                if (!bDiagnostics)
                {
                    // The clamp needs a positive base and at least one positive bound. Example:
                    // low 3, high 0, base 5 leaves low at 3 and raises high to 5, since 0 < 5.
                    if ((durationLow > 0 && durationBase > 0) || (durationHigh > 0 && durationBase > 0))
                    {
                        // Example: low 8 and base 5 lower low to 5, so low never ends above the
                        // base.
                        if (durationLow > durationBase)
                        {
                            durationLow = durationBase;
                        }
                        if (durationHigh < durationBase)
                        {
                            durationHigh = durationBase;
                        }
                    }
                }
            }
        }


    }
}

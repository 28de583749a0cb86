/*
 * Writes a distribution string into a text field of each task in a task tree, scaled to the task's
 * own cost or duration, and can also copy low, high and interpolated values into the task's
 * Cost1–Cost5 or Duration1–Duration10 fields. SetInputDistribForTasks walks the given collection
 * and handles each task's outline children, recursively, before the task itself. One Hashtable is
 * shared by all calls, so a task is handled at most once. The caret-separated distribution is
 * split once per call: fields 1 and 3 act as low and high multipliers, field 2 is replaced by the
 * base value, and fields 6 and 8 drive the optional linear mapping. Which target fields are
 * written comes from GetInputStringBoth lookups under "Settings", repeated for every task.
 */
using Microsoft.Office.Interop.MSProject;
using System;
using System.Collections;
using System.Linq;

namespace RPCommonRibbon_ProjectAddin
{
    public partial class RPRibbonActions
    {
        /// <summary>
        /// Recursive step and entry point. bCost selects the cost path, whose base comes from
        /// GetCostBase with nCostBaseField, or the duration path, whose base is tsk.Duration and
        /// which covers non-summary tasks only. The caller's bSubTasks applies to the top
        /// collection, and recursive calls always pass true. nCountTotal only gates progress
        /// increments. map must not be null and may already hold keys from earlier calls; those
        /// tasks are skipped.
        /// </summary>
        public static void SetInputDistribForTasks
           (Tasks tasks, string strDistrib, bool bCost,
           int nTextField, bool bSubTasks,
           int nCountTotal, int nCostBaseField, Hashtable map)
        {
            // The collection is indexed from 1, so the loop runs from 1 to Count inclusive. lCount
            // also feeds the scaling test, so a collection with two or more tasks is always
            // scaled.
            int lCount = tasks.Count;
            // strDistrib must have at least four caret-separated fields, or reading distarr[3]
            // throws before any task is touched; the linear mapping needs at least nine. Example:
            // "a^0.8^x^1.2^-1" gives five fields, a low multiplier of 0.8 and a high of 1.2.
            string[] distarr = strDistrib.Split('^');
            int arrLen = distarr.Count();
            double dbDistribLow = Convert.ToDouble(distarr[1]);
            double dbDistribHigh = Convert.ToDouble(distarr[3]);
            Task tsk;

            for (int it = 1; it <= lCount; it++)
            {
                // Null entries are passed over without touching map.
                tsk = tasks[it];

                if (tsk != null)
                {
                    // The key joins the numeric UniqueID with the task's Project string, so the
                    // same UniqueID in different projects gives different keys.
                    string uid =
                            tsk.UniqueID + tsk.Project;
                    // A task already in map, whether added by this call or by any other call using
                    // the same table, is skipped, and its children are not visited through it.
                    if (!map.ContainsKey(uid))
                    {
                        // The key is stored before recursing, so the task is already marked while
                        // its children are processed.
                        map[uid] = true;

                        Tasks tasks2 = tsk.OutlineChildren;

                        if (tasks2.Count > 0)
                        {
                            // Children are handled first, so every descendant's fields are set
                            // before this task's. Passing bSubTasks true means a lone child is
                            // still scaled by its own base value.
                            SetInputDistribForTasks(tasks2, strDistrib,
                                bCost, nTextField, true, nCountTotal,
                                nCostBaseField, map);
                        }

                        // Summary tasks get the text field and the cost mapping in the cost path,
                        // but nothing at all in the duration path.
                        bool bSummary = tsk.Summary;

                        // PercentComplete is used only later, to choose between the MapDur and
                        // MapDurRem target fields and their bases.
                        double dbPercentComplete = Convert.ToDouble(tsk.PercentComplete);

                        // str starts as the unmodified distribution and is written as-is when no
                        // scaling applies.
                        string str = strDistrib;

                        // m_rpProgress advances once per processed task, and only when nCountTotal
                        // exceeds 500.
                        if (nCountTotal > 500)
                        {
                            m_rpProgress.Increment();
                        }

                        // In the cost path the text field is written for summary and ordinary
                        // tasks alike.
                        if (bCost)
                        {
                            // Scaling applies when this collection holds more than one task or is
                            // a child collection. A single top-level task with bSubTasks false
                            // gets the raw string instead.
                            if (lCount > 1 || bSubTasks)
                            {
                                double dbOrigCost = 0;
                                // dbOrigCost starts at 0 and is filled by GetCostBase through the
                                // ref argument, using nCostBaseField.
                                GetCostBase(tsk, nCostBaseField, ref dbOrigCost);

                                // A zero base writes nothing, so such a task keeps whatever its
                                // text field held before.
                                if (dbOrigCost != 0)
                                {
                                    // Example: a base of 1000 with multipliers 0.8 and 1.2 gives
                                    // "800" and "1200". Convert.ToString formats with the current
                                    // culture.
                                    string strDistribLow = Convert.ToString((dbOrigCost * dbDistribLow));
                                    string strDistribHigh = Convert.ToString((dbOrigCost * dbDistribHigh));

                                    // The string is rebuilt field by field. Index 1 becomes the
                                    // scaled low, index 2 the base, index 3 the scaled high, and
                                    // index 4 a random number when it is "-1"; every other field
                                    // is copied unchanged. With "a^0.8^x^1.2^-1" and a base of
                                    // 1000, this gives "a^800^1000^1200^" followed by the random
                                    // value.
                                    str = "";
                                    for (int i = 0; i < arrLen; i++)
                                    {
                                        string item = distarr[i];
                                        if (i == 1)
                                        {
                                            item = strDistribLow;
                                        }
                                        else if (i == 2)
                                        {
                                            item = dbOrigCost.ToString();
                                        }
                                        else if (i == 3)
                                        {
                                            item = strDistribHigh;
                                        }
                                        else if (i == 4 && item == "-1")
                                        { // random number as extrafield for strict ordering in reports
                                            // Only a field 4 of exactly "-1" is replaced, with a
                                            // new rnd.Next value drawn for each task; any other
                                            // field 4 is kept as given.
                                            Int64 nRandom = rnd.Next(int.MaxValue);
                                            item = nRandom.ToString();
                                        }
                                        str += item;
                                        // A separator follows every field but the last, so the
                                        // rebuilt string has the same field count as the input.
                                        if (i < (arrLen - 1))
                                        {
                                            str += '^';
                                        }
                                    }
                                    // nTextField selects which text field SetTextField writes.
                                    SetTextField(tsk, str, nTextField);
                                }

                            }
                            else
                            {
                                // Unscaled case: the original string, multipliers included, is
                                // written unchanged.
                                SetTextField(tsk, str, nTextField);
                            }
                        }
                        else if (!bSummary)
                        {
                            // Same scaling rule as the cost path, with the numeric value of
                            // tsk.Duration as the base.
                            if (lCount > 1 || bSubTasks)
                            {
                                double dbOrigDuration = Convert.ToDouble(tsk.Duration);

                                // A zero or negative duration writes nothing, leaving the text
                                // field as it was.
                                if (dbOrigDuration > 0)
                                {
                                    string strDistribLow = Convert.ToString((dbOrigDuration * dbDistribLow));
                                    string strDistribHigh = Convert.ToString((dbOrigDuration * dbDistribHigh));

                                    // Rebuilt exactly as in the cost path, with the duration in
                                    // field 2. Example: a duration of 480 with 0.8 and 1.2 gives
                                    // "384", "480" and "576" in fields 1 to 3.
                                    str = "";
                                    for (int i = 0; i < arrLen; i++)
                                    {
                                        string item = distarr[i];
                                        if (i == 1)
                                        {
                                            item = strDistribLow;
                                        }
                                        else if (i == 2)
                                        {
                                            item = dbOrigDuration.ToString();
                                        }
                                        else if (i == 3)
                                        {
                                            item = strDistribHigh;
                                        }
                                        else if (i == 4 && item == "-1")
                                        { // random number as extrafield for strict ordering in reports
                                            Int64 nRandom = rnd.Next(int.MaxValue);
                                            item = nRandom.ToString();
                                        }
                                        str += item;
                                        if (i < (arrLen - 1))
                                        {
                                            str += '^';
                                        }
                                    }
                                    SetTextField(tsk, str, nTextField);
                                }
                            }
                            else
                            {
                                // Unscaled single task: the raw distribution is written unchanged.
                                SetTextField(tsk, str, nTextField);
                            }
                        }

                        // for cost mapping code
                        if (bCost)
                        {
                            // The cost base is fetched again, independently of the text-field
                            // step, so the mapping runs even when the base is zero; scaled values
                            // then become 0.
                            double dbOrigCost = 0;
                            GetCostBase(tsk, nCostBaseField, ref dbOrigCost);

                            // -1 marks a side as not mapped. It stays -1 when the matching setting
                            // is 0 or less, which later blocks the linear mapping.
                            double dbMapCostValueLT = -1;
                            double dbMapCostValueHT = -1;
                            // The low target comes from key "MapCostLow", default "1". Values 1 to
                            // 5 select Cost1 to Cost5; any other positive value computes the value
                            // but writes nothing, and 0 or less skips this step. Convert.ToInt32
                            // throws on a non-numeric string, outside any try.
                            int nMapCostFieldLT = Convert.ToInt32(GetInputStringBoth(
                                               "Settings",
                                               "MapCostLow",
                                               "1"));

                            if (nMapCostFieldLT > 0)
                            {
                                dbMapCostValueLT = 0;
                                // Scaled: base times the low multiplier, for example 1000 × 0.8 =
                                // 800.
                                if (lCount > 1 || bSubTasks)
                                {
                                    dbMapCostValueLT = dbOrigCost * dbDistribLow;
                                }
                                else
                                {
                                    // For an unscaled single task, the multiplier itself, such as
                                    // 0.8, becomes the mapped value.
                                    dbMapCostValueLT = dbDistribLow;
                                }
                                try
                                {
                                    // Errors from the field assignment are swallowed, so a failed
                                    // write leaves the field as it was and processing goes on.
                                    switch (nMapCostFieldLT)
                                    {
                                        case 1:
                                            tsk.Cost1 = dbMapCostValueLT;
                                            break;
                                        case 2:
                                            tsk.Cost2 = dbMapCostValueLT;
                                            break;
                                        case 3:
                                            tsk.Cost3 = dbMapCostValueLT;
                                            break;
                                        case 4:
                                            tsk.Cost4 = dbMapCostValueLT;
                                            break;
                                        case 5:
                                            tsk.Cost5 = dbMapCostValueLT;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                catch
                                {
                                }
                            }

                            // The high target defaults to "3", which is Cost3. It is written after
                            // the low field, so if both settings name the same field, the high
                            // value is the one that remains.
                            int nMapCostFieldHT = Convert.ToInt32(GetInputStringBoth(
                                               "Settings",
                                               "MapCostHigh",
                                               "3"));

                            if (nMapCostFieldHT > 0)
                            {
                                dbMapCostValueHT = 0;
                                if (lCount > 1 || bSubTasks)
                                {
                                    // For example 1000 × 1.2 = 1200; for an unscaled single task
                                    // it is 1.2 itself.
                                    dbMapCostValueHT = dbOrigCost * dbDistribHigh;
                                }
                                else
                                {
                                    dbMapCostValueHT = dbDistribHigh;
                                }
                                try
                                {
                                    switch (nMapCostFieldHT)
                                    {
                                        case 1:
                                            tsk.Cost1 = dbMapCostValueHT;
                                            break;
                                        case 2:
                                            tsk.Cost2 = dbMapCostValueHT;
                                            break;
                                        case 3:
                                            tsk.Cost3 = dbMapCostValueHT;
                                            break;
                                        case 4:
                                            tsk.Cost4 = dbMapCostValueHT;
                                            break;
                                        case 5:
                                            tsk.Cost5 = dbMapCostValueHT;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                catch
                                {
                                }
                            }
                            // map linear between mapcostlow & mapcosthigh value if possible
                            int nMapCostFieldML = Convert.ToInt32(GetInputStringBoth(
                                                  "Settings",
                                                  "MapCostML",
                                                  "0"));

                            // Interpolation needs a positive MapCostML target, both low and high
                            // computed (not -1), at least nine fields, and low strictly below
                            // high. A negative multiplier, or equal low and high values, skips it.
                            if (nMapCostFieldML > 0 &&
                                dbMapCostValueHT >= 0 && dbMapCostValueLT >= 0 &&
                                arrLen > 8 && dbMapCostValueLT < dbMapCostValueHT)
                            {
                                // distarr[6] must be an integer string, since int.Parse throws
                                // outside any try. Only the custom and linear STDistribFlag scale
                                // formats continue.
                                int nScaleFormat = int.Parse(distarr[6]);
                                if (nScaleFormat == (int)STDistribFlag.stscale_custom ||
                                    nScaleFormat == (int)STDistribFlag.stscale_linear)
                                {
                                    // distarr[8] is parsed as float with the current culture and
                                    // widened to double. It sets the position between low and
                                    // high: 0 gives low and 1 gives high.
                                    double ratio = float.Parse(distarr[8]);
                                    double range = dbMapCostValueHT - dbMapCostValueLT;
                                    // Example: low 800, high 1200 and ratio 0.25 give 800 + 400 ×
                                    // 0.25 = 900.
                                    double valNew = dbMapCostValueLT + (range * ratio);
                                    // A value within 1% of the base snaps to the base. Ratio 0.5
                                    // gives 1000 against a base of 1000, so valNew stays 1000. The
                                    // dbOrigCost != 0 test keeps the division from running on a
                                    // zero base.
                                    if (dbOrigCost != 0 && Math.Abs((dbOrigCost - valNew) / dbOrigCost) < 0.01)
                                    {
                                        valNew = dbOrigCost;
                                    }
                                    // Only a value more than 0.001 away from the base is written,
                                    // so a snapped value never is. 900 against 1000 is written;
                                    // 1000 is not, and the target keeps its old content. If
                                    // MapCostML names the same field as low or high, it overwrites
                                    // that value.
                                    if (Math.Abs(dbOrigCost - valNew) > 0.001)
                                    {
                                        try
                                        {
                                            switch (nMapCostFieldML)
                                            {
                                                case 1:
                                                    tsk.Cost1 = valNew;
                                                    break;
                                                case 2:
                                                    tsk.Cost2 = valNew;
                                                    break;
                                                case 3:
                                                    tsk.Cost3 = valNew;
                                                    break;
                                                case 4:
                                                    tsk.Cost4 = valNew;
                                                    break;
                                                case 5:
                                                    tsk.Cost5 = valNew;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }
                        else if (!bSummary)
                        // for duration mapping code
                        {
                            // check if the mapped values should be elapsed durations
                            bool bElapsed = false;
                            // bElapsed stays false if reading the setting or the duration text
                            // throws.
                            try
                            {
                                // If the pjTaskDuration text contains the string from key
                                // "MapMSProjectElapsed" (default " e"), every mapped duration
                                // below is converted with bElapsed true.
                                string strElapsed = GetInputStringBoth(
                                                    "Settings",
                                                    "MapMSProjectElapsed",
                                                    " e");
                                if (tsk.GetField(PjField.pjTaskDuration).
                                    IndexOf(strElapsed) >= 0)
                                {
                                    bElapsed = true;
                                }
                            }
                            catch
                            { }

                            // As with cost, -1 means not mapped and blocks the linear step.
                            double dbMapDurationValueLT = -1;
                            double dbMapDurationValueHT = -1;

                            // prefer matching remaining field over original, if possible
                            int nMapDurationFieldLT = Convert.ToInt32(GetInputStringBoth(
                                                      "Settings",
                                                      "MapDurLow",
                                                      "1"));
                            // MapDurRemLow (default "0", meaning off) replaces the MapDurLow
                            // target only for tasks with PercentComplete above 0. Those tasks then
                            // take their base from RemainingDuration instead of Duration.
                            int nMapDurationRemFieldLT = Convert.ToInt32(GetInputStringBoth(
                                                      "Settings",
                                                      "MapDurRemLow",
                                                      "0"));
                            if (nMapDurationRemFieldLT > 0 && dbPercentComplete > 0)
                            {
                                nMapDurationFieldLT = nMapDurationRemFieldLT;
                            }

                            if (nMapDurationFieldLT > 0)
                            {
                                dbMapDurationValueLT = 0;
                                // Example: duration 480, remaining 240 and low multiplier 0.8 give
                                // 192 for a started task using the remaining field, and 384
                                // otherwise. A lone unscaled task gets 0.8.
                                if (lCount > 1 || bSubTasks)
                                {
                                    // The remaining base is used only when progress is above 0 and
                                    // the target is the remaining field. With MapDurRemLow off,
                                    // Duration is used even for started tasks.
                                    if (dbPercentComplete > 0 && nMapDurationFieldLT == nMapDurationRemFieldLT)
                                    {
                                        dbMapDurationValueLT = Convert.ToDouble(tsk.RemainingDuration) * dbDistribLow;
                                    }
                                    else
                                    {
                                        dbMapDurationValueLT = Convert.ToDouble(tsk.Duration) * dbDistribLow;
                                    }
                                }
                                else
                                {
                                    dbMapDurationValueLT = dbDistribLow;
                                }
                                // ConvertDuration turns the number into the text assigned below,
                                // using bElapsed. It runs even when the target number falls
                                // outside 1 to 10.
                                string strDuration = ConvertDuration(dbMapDurationValueLT, bElapsed);
                                try
                                {
                                    // Values 1 to 10 select Duration1 to Duration10, other values
                                    // write nothing, and assignment errors are ignored.
                                    switch (nMapDurationFieldLT)
                                    {
                                        case 1:
                                            tsk.Duration1 = strDuration;
                                            break;
                                        case 2:
                                            tsk.Duration2 = strDuration;
                                            break;
                                        case 3:
                                            tsk.Duration3 = strDuration;
                                            break;
                                        case 4:
                                            tsk.Duration4 = strDuration;
                                            break;
                                        case 5:
                                            tsk.Duration5 = strDuration;
                                            break;
                                        case 6:
                                            tsk.Duration6 = strDuration;
                                            break;
                                        case 7:
                                            tsk.Duration7 = strDuration;
                                            break;
                                        case 8:
                                            tsk.Duration8 = strDuration;
                                            break;
                                        case 9:
                                            tsk.Duration9 = strDuration;
                                            break;
                                        case 10:
                                            tsk.Duration10 = strDuration;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                catch
                                {
                                }
                            }

                            // The high side mirrors the low side, with defaults "3" and "0". It is
                            // written after the low value, so it wins when both name the same
                            // field.
                            int nMapDurationFieldHT = Convert.ToInt32(GetInputStringBoth(
                                                      "Settings",
                                                      "MapDurHigh",
                                                      "3"));
                            int nMapDurationRemFieldHT = Convert.ToInt32(GetInputStringBoth(
                                                      "Settings",
                                                      "MapDurRemHigh",
                                                      "0"));
                            if (nMapDurationRemFieldHT > 0 && dbPercentComplete > 0)
                            {
                                nMapDurationFieldHT = nMapDurationRemFieldHT;
                            }

                            if (nMapDurationFieldHT > 0)
                            {
                                dbMapDurationValueHT = 0;
                                if (lCount > 1 || bSubTasks)
                                {
                                    if (dbPercentComplete > 0 && nMapDurationFieldHT == nMapDurationRemFieldHT)
                                    {
                                        // Example: remaining 240 × 1.2 = 288 for a started task on
                                        // the remaining field, or otherwise 480 × 1.2 = 576.
                                        dbMapDurationValueHT = Convert.ToDouble(tsk.RemainingDuration) * dbDistribHigh;
                                    }
                                    else
                                    {
                                        dbMapDurationValueHT = Convert.ToDouble(tsk.Duration) * dbDistribHigh;
                                    }
                                }
                                else
                                {
                                    dbMapDurationValueHT = dbDistribHigh;
                                }
                                string strDuration = ConvertDuration(dbMapDurationValueHT, bElapsed);
                                try
                                {
                                    switch (nMapDurationFieldHT)
                                    {
                                        case 1:
                                            tsk.Duration1 = strDuration;
                                            break;
                                        case 2:
                                            tsk.Duration2 = strDuration;
                                            break;
                                        case 3:
                                            tsk.Duration3 = strDuration;
                                            break;
                                        case 4:
                                            tsk.Duration4 = strDuration;
                                            break;
                                        case 5:
                                            tsk.Duration5 = strDuration;
                                            break;
                                        case 6:
                                            tsk.Duration6 = strDuration;
                                            break;
                                        case 7:
                                            tsk.Duration7 = strDuration;
                                            break;
                                        case 8:
                                            tsk.Duration8 = strDuration;
                                            break;
                                        case 9:
                                            tsk.Duration9 = strDuration;
                                            break;
                                        case 10:
                                            tsk.Duration10 = strDuration;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                catch
                                {
                                }
                            }

                            // map linear between durmaplow & durmaphigh value if possible
                            int nMapDurationFieldML = Convert.ToInt32(GetInputStringBoth(
                                       "Settings",
                                       "MapDurML",
                                       "0"));

                            // Same gate as the cost interpolation: a positive MapDurML target,
                            // both sides mapped, at least nine fields, and low strictly below
                            // high.
                            if (nMapDurationFieldML > 0 &&
                                dbMapDurationValueHT >= 0 && dbMapDurationValueLT >= 0 &&
                                arrLen > 8 && dbMapDurationValueLT < dbMapDurationValueHT)
                            {
                                // distarr[6] must be an integer string; only the custom and linear
                                // scale formats continue.
                                int nScaleFormat = int.Parse(distarr[6]);
                                if (nScaleFormat == (int)STDistribFlag.stscale_custom ||
                                    nScaleFormat == (int)STDistribFlag.stscale_linear)
                                {
                                    double ratio = float.Parse(distarr[8]);
                                    double range = dbMapDurationValueHT - dbMapDurationValueLT;
                                    // Example: low 384, high 576 and ratio 0 give 384; ratio 0.5
                                    // gives 480.
                                    double valNew = dbMapDurationValueLT + (range * ratio);
                                    // The snap and the write test compare with the task's current
                                    // Duration, even when low and high were based on
                                    // RemainingDuration.
                                    double dbCurDuration = Convert.ToDouble(tsk.Duration);
                                    // avoid rounding issues for trivial increments
                                    if (dbCurDuration != 0 && Math.Abs((dbCurDuration - valNew) / dbCurDuration) < 0.01)
                                    {
                                        // 480 against a duration of 480 snaps, and is therefore
                                        // not written.
                                        valNew = dbCurDuration;
                                    }
                                    // Only a difference above 0.001 is converted and written. 384
                                    // against 480 is 20% off, so it is written to the MapDurML
                                    // field, which may also be the low or high field.
                                    if (Math.Abs(dbCurDuration - valNew) > 0.001)
                                    {
                                        string strNewDuration = ConvertDuration(valNew, bElapsed);
                                        try
                                        {
                                            switch (nMapDurationFieldML)
                                            {
                                                case 1:
                                                    tsk.Duration1 = strNewDuration;
                                                    break;
                                                case 2:
                                                    tsk.Duration2 = strNewDuration;
                                                    break;
                                                case 3:
                                                    tsk.Duration3 = strNewDuration;
                                                    break;
                                                case 4:
                                                    tsk.Duration4 = strNewDuration;
                                                    break;
                                                case 5:
                                                    tsk.Duration5 = strNewDuration;
                                                    break;
                                                case 6:
                                                    tsk.Duration6 = strNewDuration;
                                                    break;
                                                case 7:
                                                    tsk.Duration7 = strNewDuration;
                                                    break;
                                                case 8:
                                                    tsk.Duration8 = strNewDuration;
                                                    break;
                                                case 9:
                                                    tsk.Duration9 = strNewDuration;
                                                    break;
                                                case 10:
                                                    tsk.Duration10 = strNewDuration;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }

                        }

                    }
                }
            }
        }
    }
}

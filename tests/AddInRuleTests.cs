/*
 * Checks, one at a time, the rules that the add-in's jobs rest on. It covers how low, most likely,
 * base and high values are read through the field mappings and how a distribution is written to
 * one task or spread over subtasks. It also covers the XL01 export record by record, the
 * diagnostic messages, and the messages that stop the distribution and clean jobs. Mappings are
 * set as Pro settings before Open, and Export wraps ExportXLL so that each test can read the file
 * it wrote.
 */
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.MSProject;
using RPCommonRibbon_ProjectAddin;
using Xunit;
using Task = Microsoft.Office.Interop.MSProject.Task;

namespace Tests
{
    // The rules that the add-in's jobs rest on.
    public class AddInRuleTests : TestBase
    {
        /// <summary>
        /// The same path is passed for the first two file arguments, and ".log" is added for the
        /// third. bWritten is ExportXLL's return value, while the text is read from the file either
        /// way, so a run that writes nothing returns whatever the file already held.
        /// </summary>
        static string Export(Application app, string strFile, bool bDiagnostics, StringCollection where, StringCollection errors, out bool bWritten)
        {
            bWritten = RPRibbonActions.ExportXLL(strFile, strFile, strFile + ".log", app, bDiagnostics, ref where, ref errors);
            return File.ReadAllText(strFile);
        }

        /// <summary>
        /// The mappings put most likely in Duration2, remaining low and high in Duration4 and
        /// Duration5, and cost most likely in Cost2. For the started task, 10 days are 4800
        /// minutes, and 50 percent done leaves 2400 as the base. Duration4's 2 days give 960,
        /// Duration2's 3 days give 1440, and Duration5's 6 days give 2880.
        /// </summary>
        [Fact]
        public void LowBaseHighFollowTheMappings()
        {
            Set("Pro", "MapDurML", "2");
            Set("Pro", "MapDurRemLow", "4");
            Set("Pro", "MapDurRemHigh", "5");
            Set("Pro", "MapCostML", "2");
            var app = Open(new int[0],
                "Name=Started;Duration=10 days;PercentComplete=50;Duration4=2 days;Duration5=6 days;Duration2=3 days;Cost=1000;Cost1=900;Cost2=1000;Cost3=1300",
                "Name=Outside;Duration=10 days;Duration1=12 days;Duration3=8 days;Duration2=30 days;Cost=100;Cost1=120;Cost2=250;Cost3=200");
            double low = 0, ml = 0, bas = 0, high = 0;

            // A started task takes its remaining duration and the remaining-duration fields.
            RPRibbonActions.GetDurationLowBaseHigh(app.ActiveProject.Tasks[1], ref low, ref ml, ref bas, ref high, false);
            Assert.Equal(new[] { 960.0, 1440, 2400, 2880 }, new[] { low, ml, bas, high });

            // The range is widened to hold the base, and a most likely value outside it falls back to the base.
            Task outside = app.ActiveProject.Tasks[2];
            // Outside has a low of 5760 (12 days) above its 4800 base and a high of 3840 (8 days)
            // below it. Widening makes both 4800, and most likely at 14400 (30 days) lies outside
            // that range, so it becomes 4800 as well.
            RPRibbonActions.GetDurationLowBaseHigh(outside, ref low, ref ml, ref bas, ref high, false);
            Assert.Equal(new[] { 4800.0, 4800, 4800, 4800 }, new[] { low, ml, bas, high });
            // Diagnostics keep the values as entered.
            RPRibbonActions.GetDurationLowBaseHigh(outside, ref low, ref ml, ref bas, ref high, true);
            Assert.Equal(new[] { 5760.0, 3840 }, new[] { low, high });

            // Costs follow the same rules. The started task keeps 900, 1000, 1000 and 1300. For
            // Outside, the low of 120 drops to its cost of 100, the high stays at 200, and most
            // likely 250, being above 200, falls back to the base of 100.
            RPRibbonActions.GetCostLowBaseHigh(app.ActiveProject.Tasks[1], ref low, ref ml, ref bas, ref high, false);
            Assert.Equal(new[] { 900.0, 1000, 1000, 1300 }, new[] { low, ml, bas, high });
            RPRibbonActions.GetCostLowBaseHigh(outside, ref low, ref ml, ref bas, ref high, false);
            Assert.Equal(new[] { 100.0, 100, 100, 200 }, new[] { low, ml, bas, high });
            RPRibbonActions.GetCostLowBaseHigh(outside, ref low, ref ml, ref bas, ref high, true);
            Assert.Equal(120.0, low);
        }

        [Fact]
        public void DistributionIsKeptForOneTaskAndInterpolatedForSubtasks()
        {
            // A single top-level task gets the distribution and its bounds as given.
            var app = Open(new[] { 5 }, AddInJobTests.Schedule);
            // Fields 1 and 3 of the string, 1920 and 3360, go straight to Duration1 and Duration3.
            RPRibbonActions.SetInputDistrib(app, "5^1920^2400^3360^7^0^2^1^0.5", false);
            Task c = app.ActiveProject.Tasks[5];
            Assert.Equal("5^1920^2400^3360^7^0^2^1^0.5", c.Text11);
            Assert.Equal(1920.0, c.Duration1);
            Assert.Equal(3360.0, c.Duration3);

            // Under a selected summary each subtask is scaled and its most likely value placed on the
            // line between low and high; the summary itself gets no duration distribution.
            Set("Pro", "MapDurML", "2");
            app = Open(new[] { 1 }, AddInJobTests.Schedule);
            // With factors 0.5, 1 and 2, A's range runs from 2400 to 9600. The last field, 0.25,
            // places most likely a quarter of the way along it: 2400 + 0.25 × 7200 = 4200, which
            // the mapping writes to Duration2.
            RPRibbonActions.SetInputDistrib(app, "0^0.5^1^2^-1^0^2^1^0.25", false);
            Task a = app.ActiveProject.Tasks[2];
            Assert.Equal(4200.0, a.Duration2);
            Assert.StartsWith("0^2400^4800^9600^", a.Text11);
            Assert.Equal("", app.ActiveProject.Tasks[1].Text11);

            // Within 1 percent of the duration the most likely value snaps to it and is not written.
            app = Open(new[] { 1 }, AddInJobTests.Schedule);
            // Here 2400 + 0.333 × 7200 = 4797.6, which is 2.4 from the 4800 duration and so within
            // 1 percent (48). Duration2 therefore stays 0, while the high of 9600 is still
            // written.
            RPRibbonActions.SetInputDistrib(app, "0^0.5^1^2^-1^0^2^1^0.333", false);
            Assert.Equal(0.0, app.ActiveProject.Tasks[2].Duration2);
            Assert.Equal(9600.0, app.ActiveProject.Tasks[2].Duration3);
        }

        [Fact]
        public void ExportWritesTheXL01RecordsInTheirFieldOrder()
        {
            var app = Open(new int[0], AddInJobTests.Schedule);
            Task a = app.ActiveProject.Tasks[2];
            a.Duration1 = "4 days";
            a.Cost1 = 900;
            string strFile = TempFile(""), strCalendar = app.ActiveProject.Calendar.Guid;
            string[] lines = Export(app, strFile, false, new StringCollection(), new StringCollection(), out bool bWritten).Split('\n').Select(l => l.TrimEnd('\r')).ToArray();

            // Records are comma-separated lines whose first field gives their kind. The project
            // record ends with the project calendar's GUID, the same one the Standard calendar
            // record carries.
            Assert.Equal("3,pjDay," + RPRibbonActions.GenerateTimeString((System.DateTime)app.ActiveProject.ProjectStart) +
                ",pjHour,8,20,40,,,,2,$,pjBefore," + strCalendar + ",0,1/1/1980 0:0:0", lines[1]);
            Assert.Equal("12,Standard," + strCalendar + ",1,", lines[3]);
            // Week days follow as records 13 by index. Sunday (1) has no shifts, and Monday (2)
            // has the two shifts of a base calendar.
            Assert.Equal("13,1,NA,NA,NA,NA,NA,NA,NA,NA,NA,NA", lines[4]);
            Assert.Equal("13,2,08:00:00,12:00:00,13:00:00,17:00:00,NA,NA,NA,NA,NA,NA", lines[5]);
            int nA = System.Array.FindIndex(lines, l => l.StartsWith("1,A,"));
            // A's record holds its name, its two IDs, 4800 minutes, outline level 2, and start and
            // finish as month/day/year with unpadded hours, minutes and seconds. It also holds WBS
            // 1.1, fixed units, the empty calendar GUID and the project's FullName, and it ends
            // with 4800 again.
            Assert.Equal("1,A,2,2,4800,0,2,1/5/2026 8:0:0,1/16/2026 17:0:0,NA,0,0,1.1,0,pjFixedUnits,0,00000000-0000-0000-0000-000000000000,False,NA,0," +
                app.ActiveProject.FullName + ",FALSE,FALSE,0,4800", lines[nA]);
            // A's own records follow it directly: first costs, with Cost1's 900 first and the
            // accrual last, then durations, with Duration1's 4 days as 1920. Then comes B, whose
            // link record names predecessor 2 with lag 0 in days, finish-to-start.
            Assert.Equal("16,900,0,0,0,0,0,0,pjProrated", lines[nA + 1]);
            Assert.Equal("5,1920,0,0,0,0,0,0,0,0,0", lines[nA + 2]);
            Assert.StartsWith("1,B,", lines[nA + 3]);
            Assert.Equal("2,2,0,pjDays,FS,,", lines[nA + 4]);

            // Unchanged data is not written again while the desktop program runs.
            StartDesktop();
            // The file is emptied so that an export that writes nothing leaves it empty. Changing
            // only Cost1 to 950 is then enough to make the next export write again.
            File.WriteAllText(strFile, "");
            Export(app, strFile, false, new StringCollection(), new StringCollection(), out bWritten);
            Assert.False(bWritten);
            Assert.Equal("", File.ReadAllText(strFile));
            a.Cost1 = 950;
            Assert.Contains("16,950,", Export(app, strFile, false, new StringCollection(), new StringCollection(), out bWritten));
            Assert.True(bWritten);
        }

        /// <summary>
        /// Task 1's empty Predecessors adds no link, but task 2 links to it, so task 1 is not
        /// reported as alone. Task 2 repeats WBS 1 and has a low of 6 days above its 5-day base.
        /// Task 3 has a high of 4 days below its base and a Cost1 of 150 above its cost of 100.
        /// Messages come per task, in task order.
        /// </summary>
        [Fact]
        public void DiagnosticsNameEachFault()
        {
            var app = Open(new int[0],
                "Name=Negative;WBS=1;Duration=5 days;Duration1=-1 days;Duration3=6 days;Predecessors=",
                "Name=Low above base;WBS=1;Duration=5 days;Duration1=6 days;Duration3=7 days;Predecessors=1",
                "Name=High below base;WBS=3;Duration=5 days;Duration1=4 days;Duration3=4 days;Cost=100;Cost1=150;Cost3=200;Predecessors=2;Start=2026-01-01;Finish=2026-01-02",
                "Name=Alone;WBS=4;Duration=5 days");
            // Task 2 now finishes on 5 January, after task 3's start on 1 January, which brings up
            // the predecessor message for task 3.
            app.ActiveProject.Tasks[2].Finish = new System.DateTime(2026, 1, 5);
            StringCollection where = new StringCollection(), errors = new StringCollection();
            Export(app, TempFile(""), true, where, errors, out bool bWritten);

            Assert.Equal(new[]
            {
                "Task 1 UID 1: Low, base, and high durations cannot be negative",
                "Task 2 UID 2: Duplicate WBS codes within a project are not recommended",
                "Task 2 UID 2: Base duration must be greater or equal low duration",
                "Task 3 UID 3: High duration must be greater or equal base duration",
                "Task 3 UID 3: Base cost must be greater or equal low cost",
                "Task 3 UID 3: Task start time is earlier than finish of predecessor",
                "Task 4 UID 4: Task does not have predecessors or successors. Task uncertaitines may not affect the project uncertainties"
            }, where.Cast<string>().Zip(errors.Cast<string>(), (w, e) => w + ": " + e));
        }

        /// <summary>
        /// C has no distribution fields set, so Clean finds nothing to reset and says so.
        /// </summary>
        [Fact]
        public void CleanSaysWhenThereIsNothingToReset()
        {
            var app = Open(new[] { 5 }, AddInJobTests.Schedule);
            Assert.Equal(new[] { "Statistical Distribution: Statistical distributions are not found" },
                Answer(() => RPRibbonActions.Clean(app, true)));
        }

        /// <summary>
        /// Four stops are checked in turn: no selection, high cost mapped to 6, a duration unit
        /// (99) in which neither Duration1 nor Duration3 can be written, and an empty desktop Path.
        /// </summary>
        [Fact]
        public void DefineDistributionStopsWithAMessage()
        {
            var app = Open(new int[0], AddInJobTests.Schedule);
            Assert.Equal(new[] { "Statistical Distribution: Please select a task for group of tasks to define statistical distribution" },
                Answer(() => RPRibbonActions.ShowInputDistrib(app, false, true)));

            Set("Pro", "MapCostHigh", "6");
            app = Open(new[] { 2 }, AddInJobTests.Schedule);
            Assert.Equal(new[] { "Statistical Distribution: Low or/and high cost fields in RiskyProject are not mapped to Microsoft Project fields. Please click 'Field Mapping' to map these fields." },
                Answer(() => RPRibbonActions.ShowInputDistrib(app, true, true)));

            // A field that cannot be written back in the project's units stops before anything is sent.
            Set("Pro", "InputDuration", "");
            app.ActiveProject.DefaultDurationUnits = (PjUnit)99;
            string strReadOnly = " is read only.\nPlease map duration to another field\nor update custom fields";
            Assert.Equal(new[] { "Error in LOW duration field: Field 'duration1'" + strReadOnly, "Error in HIGH duration field: Field 'duration3'" + strReadOnly },
                Answer(() => RPRibbonActions.ShowInputDistrib(app, false, true)));
            // InputDuration was emptied before the call, so its still being empty shows that
            // nothing was sent.
            Assert.Equal("", Get("Pro", "InputDuration"));

            app.ActiveProject.DefaultDurationUnits = PjUnit.pjDay;
            // The missing Path is reported only after InputDuration is stored. A has no low or
            // high of its own, so low, base and high all hold its 4800 minutes.
            Set("Pro", "Path", "");
            Assert.Equal(new[] { "Statistical Distribution: RiskyProject is not found. Please launch RiskyProject from Windows start menu and then try to define distribution again" },
                Answer(() => RPRibbonActions.ShowInputDistrib(app, false, true)));
            // A zero-width range keeps every field, the elapsed flag last.
            Assert.Matches(@"^2\^4800\^4800\^4800\^[0-9]+\^0\^2\^1\^0.5\^0$", Get("Pro", "InputDuration"));
        }
    }
}

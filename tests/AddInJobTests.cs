/*
 * Runs each ribbon job of the add-in against the Project object model on the five-row Schedule.
 * Each test then checks what the job left behind: task fields, settings under the Pro and Lite
 * keys, the exported file, and the messages it showed, each read as caption and text. Open builds
 * the application with the given task IDs selected. Tests that need the desktop program register
 * or start it first, and that program answers through the same settings. Durations are in minutes
 * of 8-hour days, so A's 10 days are 4800 and B's 5 days are 2400.
 */
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.MSProject;
using RPCommonRibbon_ProjectAddin;
using Xunit;
using Task = Microsoft.Office.Interop.MSProject.Task;

namespace Tests
{
    // Each job as the host's ribbon button calls it, on a schedule in the example's format.
    public class AddInJobTests : TestBase
    {
        // IDs: 1 summary of 2 and 3, 4 a blank row, 5 a started task without links.
        public static readonly string[] Schedule =
        {
            "Name=Summary;WBS=1;Duration=20 days",
            "Name=A;OutlineLevel=2;WBS=1.1;Duration=10 days;Cost=1000;Start=2026-01-05 08:00;Finish=2026-01-16 17:00",
            "Name=B;OutlineLevel=2;WBS=1.2;Duration=5 days;Cost=2000;Start=2026-01-19 08:00;Finish=2026-01-23 17:00;Predecessors=2",
            "",
            "Name=C;WBS=2;Duration=4 days;Cost=500;PercentComplete=50"
        };

        /// <summary>
        /// The desktop answer is scaled per task: 4320 and 5280 are 0.9 and 1.1 times A's 4800
        /// minutes, and 2160 and 2640 are the same factors of B's 2400. Text11 keeps the whole
        /// duration distribution, with low, base and high first. The answer value under Pro is
        /// expected to be empty once it has been applied.
        /// </summary>
        [Fact]
        public void DefineDurationAppliesTheDesktopAnswerToEachSelectedTask()
        {
            RegisterDesktop();
            var app = Open(new[] { 2, 3 }, Schedule);
            // An empty answer means the job went on to ask the desktop program instead of stopping
            // with a message. The task fields are read only after WaitForDesktop.
            Assert.Empty(Answer(() => RPRibbonActions.ShowInputDistrib(app, false, true)));
            WaitForDesktop();

            Task a = app.ActiveProject.Tasks[2], b = app.ActiveProject.Tasks[3];
            Assert.Equal(4320.0, a.Duration1);
            Assert.Equal(5280.0, a.Duration3);
            Assert.Equal(2160.0, b.Duration1);
            Assert.Equal(2640.0, b.Duration3);
            Assert.StartsWith("2^4320^4800^5280^", a.Text11);
            Assert.StartsWith("2^2160^2400^2640^", b.Text11);
            Assert.Equal("", Get("Pro", "OutputDuration"));
        }

        /// <summary>
        /// The cost answer is scaled the same way on Cost: 900 and 1100 around A's 1000, and 2200
        /// as 1.1 times B's 2000. The distribution goes to Text12 while Text11 stays empty, so a
        /// cost job leaves the duration distribution alone. The third argument of Assert.Equal
        /// compares to 6 decimal places.
        /// </summary>
        [Fact]
        public void DefineCostAppliesTheDesktopAnswerToEachSelectedTask()
        {
            RegisterDesktop();
            var app = Open(new[] { 2, 3 }, Schedule);
            Assert.Empty(Answer(() => RPRibbonActions.ShowInputDistrib(app, true, true)));
            WaitForDesktop();

            Task a = app.ActiveProject.Tasks[2], b = app.ActiveProject.Tasks[3];
            Assert.Equal(900, a.Cost1, 6);
            Assert.Equal(1100, a.Cost3, 6);
            Assert.Equal(2200, b.Cost3, 6);
            Assert.StartsWith("2^900^1000^1100^", a.Text12);
            Assert.Equal("", a.Text11);
        }

        /// <summary>
        /// A distribution whose first field is 0 gives low, base and high as factors of each task's
        /// duration. The factors 0.5, 1 and 2 of A's 4800 give 2400, 4800 and 9600, and B's 2400
        /// gives a low of 1200. The -1 in the fifth field is replaced by a number, and the last
        /// four fields are kept as given.
        /// </summary>
        [Fact]
        public void ApplyScalesTheDistributionAndNAClearsTheRequest()
        {
            var app = Open(new[] { 2, 3 }, Schedule);
            RPRibbonActions.SetInputDistrib(app, "0^0.5^1^2^-1^0^2^1^0.5", false);

            Task a = app.ActiveProject.Tasks[2];
            Assert.Equal(2400.0, a.Duration1);
            Assert.Equal(9600.0, a.Duration3);
            Assert.Matches(@"^0\^2400\^4800\^9600\^[0-9]+\^0\^2\^1\^0.5$", a.Text11);
            Assert.DoesNotContain("^-1^", a.Text11);
            Assert.Equal(1200.0, app.ActiveProject.Tasks[3].Duration1);

            // After "NA" the Input setting is cleared, and A keeps the 2400 it already had, so NA
            // writes nothing back to the tasks.
            Set("Pro", "Input", "2;1;1;0.9;1.1");
            RPRibbonActions.SetInputDistrib(app, "NA", false);
            Assert.Equal("", Get("Pro", "Input"));
            Assert.Equal(2400.0, a.Duration1);
        }

        /// <summary>
        /// Selecting only the summary resets its subtasks as well. A's Text11, Duration1 and
        /// Duration3 and B's Cost1 all return to empty or zero, and a single message is shown.
        /// </summary>
        [Fact]
        public void CleanResetsTheSummaryAndItsSubtasks()
        {
            var app = Open(new[] { 1 }, Schedule);
            Task a = app.ActiveProject.Tasks[2];
            a.Text11 = "2^1^2^3";
            a.Duration1 = "4 days";
            a.Duration3 = "6 days";
            app.ActiveProject.Tasks[3].Text12 = "3^1^2^3";
            app.ActiveProject.Tasks[3].Cost1 = 5;

            Assert.Equal(new[] { "Statistical Distribution: Statistical distribution for the selected task is reset" },
                Answer(() => RPRibbonActions.Clean(app, true)));
            Assert.Equal("", a.Text11);
            Assert.Equal(0.0, a.Duration1);
            Assert.Equal(0.0, a.Duration3);
            Assert.Equal(0, app.ActiveProject.Tasks[3].Cost1);
        }

        /// <summary>
        /// With Path set but the desktop program not running, ShowOutput stops with a message. Once
        /// the program runs, it stores the task's name and an Input value made of ID 2, 4800
        /// minutes, cost 1000, then 0.9 and 1.1.
        /// </summary>
        [Fact]
        public void ResultsNeedTheDesktopProgramRunning()
        {
            var app = Open(new[] { 2 }, Schedule);
            Set("Pro", "Path", Path.Combine(BinPath, "RiskyProject.exe"));
            Assert.Equal(new[] { "Statistical Distribution: Please calculate the schedule first" },
                Answer(() => RPRibbonActions.ShowOutput(app, 1, true)));

            StartDesktop();
            Assert.Empty(Answer(() => RPRibbonActions.ShowOutput(app, 1, true)));
            Assert.Equal("A", Get("Pro", "TaskName"));
            Assert.Equal("2;4800;1000;0.9;1.1", Get("Pro", "Input"));
        }

        /// <summary>
        /// No task is selected here. Only the Lite Path changes between the two calls, so that
        /// value alone turns the not-found message into silence.
        /// </summary>
        [Fact]
        public void OptionsStartTheDesktopProgramOnceItIsKnown()
        {
            var app = Open(new int[0], Schedule);
            Set("Lite", "Path", "");
            Assert.Equal(new[] { "RiskyProject Options: RiskyProject is not found. Please launch RiskyProject from Windows start menu and then try again" },
                Answer(() => RPRibbonActions.ShowOption(app, 3, false)));

            Set("Lite", "Path", Path.Combine(BinPath, "RiskyProject.exe"));
            Assert.Empty(Answer(() => RPRibbonActions.ShowOption(app, 3, false)));
        }

        /// <summary>
        /// Resources are gathered through every level of subprojects. Pooled is in both the active
        /// and the inserted project yet is written once, and Nested, two levels down, is written
        /// too. The second-to-last line is task C: 5 and 5 as its IDs, 4 days as 1920 minutes, and
        /// outline level 1.
        /// </summary>
        [Fact]
        public void ExportWritesTheProject()
        {
            var app = Open(new int[0], Schedule);
            // An inserted project whose only resource comes from the shared pool inserts one more,
            // whose material resource has no calendar.
            Resource pooled = new Resource { Name = "Pooled" };
            Project inserted = new Project(), nested = new Project();
            app.ActiveProject.Resources.Add(pooled);
            inserted.Resources.Add(pooled);
            nested.Resources.Add(new Resource { Name = "Nested", Type = PjResourceTypes.pjResourceTypeMaterial });
            inserted.Subprojects.Add(new Subproject { SourceProject = nested });
            app.ActiveProject.Subprojects.Add(new Subproject { SourceProject = inserted });
            string strFile = TempFile("");
            StringCollection where = new StringCollection(), errors = new StringCollection();

            Assert.True(RPRibbonActions.ExportXLL(strFile, strFile, strFile + ".log", app, false, ref where, ref errors));
            string[] lines = File.ReadAllLines(strFile);
            Assert.Equal("XL01", lines[0]);
            Assert.StartsWith("1,C,5,5,1920,0,1,", lines[lines.Length - 2]);
            Assert.Single(lines, l => l.StartsWith("10,Pooled,"));
            Assert.Single(lines, l => l.StartsWith("10,Nested,"));
            Assert.Empty(where);
        }

        /// <summary>
        /// With diagnostics on, ExportXLL returns false and leaves the file empty. Only one task is
        /// reported, and where and errors hold its location and its message at the same index.
        /// </summary>
        [Fact]
        public void DiagnoseReportsWithoutWriting()
        {
            var app = Open(new int[0], Schedule);
            string strFile = TempFile("");
            StringCollection where = new StringCollection(), errors = new StringCollection();

            Assert.False(RPRibbonActions.ExportXLL(strFile, strFile, strFile + ".log", app, true, ref where, ref errors));
            Assert.Equal("", File.ReadAllText(strFile));
            Assert.Equal(new[] { "Task 4 UID 5" }, where.Cast<string>());
            Assert.Equal("Task does not have predecessors or successors. Task uncertaitines may not affect the project uncertainties", errors[0]);
        }

        /// <summary>
        /// Subtasks are listed before their summary, so selecting 1 and 5 gives 2, 3, then 1, then
        /// 5, joined with commas.
        /// </summary>
        [Fact]
        public void ListGivesSubtasksBeforeTheirSummary()
        {
            var app = Open(new[] { 1, 5 }, Schedule);
            string strList = "";
            RPRibbonActions.GetTaskList(app.ActiveSelection.Tasks, ref strList, new Hashtable());
            Assert.Equal("2,3,1,5", strList);
        }

        [Fact]
        public void AboutDialogsNameTheEdition()
        {
            Assert.Equal(new[] { "About: RiskyProject add-in for Microsoft Project\nProfessional edition OK" }, Answer(RPRibbonActions.ShowAbout));
            Assert.Equal(new[] { "About: RiskyProject add-in for Microsoft Project\nLite edition OK" }, Answer(RPRibbonActions.ShowAboutLite));
        }
    }
}

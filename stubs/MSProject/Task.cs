// Part of the stand-in for Microsoft Project's object model (see Application.cs): tasks, their
// links and assignments, calendars and resources.
using System;
using System.Linq;

namespace Microsoft.Office.Interop.MSProject
{
    public class Task
    {
        double duration;
        bool elapsed;
        // Duration1 to Duration10, in minutes.
        readonly double[] durations = new double[11];
        object start, finish;

        public Task()
        {
            SplitParts.Add(new SplitPart());
        }

        // The project that holds the task.
        public object Parent { get; internal set; }
        Project Owner => (Project)Parent;

        public int ID { get; internal set; }
        public int UniqueID { get; set; }
        public string Name { get; set; } = "";
        // The name of the project that holds the task.
        public string Project => Owner.Name;
        public string WBS { get; set; } = "";
        public short OutlineLevel { get; set; } = 1;

        // Minutes; set as minutes or as duration text ("5 days", "5 edays" for an elapsed duration).
        public object Duration { get => duration; set => duration = Owner.ParseDuration(value, out elapsed); }
        public object RemainingDuration => duration * (100 - PercentComplete) / 100;
        public int PercentComplete { get; set; }
        public string DurationText => Owner.FormatDuration(duration, Owner.DefaultDurationUnits + (elapsed ? 1 : 0));

        // Only the duration field is asked for.
        public string GetField(PjField FieldID) => DurationText;

        public object Duration1 { get => durations[1]; set => durations[1] = Owner.ParseDuration(value, out _); }
        public object Duration2 { get => durations[2]; set => durations[2] = Owner.ParseDuration(value, out _); }
        public object Duration3 { get => durations[3]; set => durations[3] = Owner.ParseDuration(value, out _); }
        public object Duration4 { get => durations[4]; set => durations[4] = Owner.ParseDuration(value, out _); }
        public object Duration5 { get => durations[5]; set => durations[5] = Owner.ParseDuration(value, out _); }
        public object Duration6 { get => durations[6]; set => durations[6] = Owner.ParseDuration(value, out _); }
        public object Duration7 { get => durations[7]; set => durations[7] = Owner.ParseDuration(value, out _); }
        public object Duration8 { get => durations[8]; set => durations[8] = Owner.ParseDuration(value, out _); }
        public object Duration9 { get => durations[9]; set => durations[9] = Owner.ParseDuration(value, out _); }
        public object Duration10 { get => durations[10]; set => durations[10] = Owner.ParseDuration(value, out _); }

        // The tasks one outline level below, up to the next task at this level or above.
        public Tasks OutlineChildren
        {
            get
            {
                Tasks children = new Tasks();
                foreach (Task task in Owner.Tasks.list.Skip(ID).Where(t => t != null).TakeWhile(t => t.OutlineLevel > OutlineLevel))
                {
                    if (task.OutlineLevel == OutlineLevel + 1)
                        children.Add(task);
                }
                return children;
            }
        }
        public bool Summary => OutlineChildren.Count > 0;

        public object Start { get => start ?? Owner.ProjectStart; set => start = value; }
        /// <summary>
        /// An unset finish reads as the start in this stub, whatever the duration; Project instead
        /// works the finish out from the start, the duration and the calendar.
        /// </summary>
        public object Finish { get => finish ?? Start; set => finish = value; }
        // Dates that are not set read "NA".
        public object ConstraintDate { get; set; } = "NA";
        public int ConstraintType { get; set; }
        public object Deadline { get; set; } = "NA";
        public object ActualStart { get; set; } = "NA";
        public object ActualFinish { get; set; } = "NA";
        public object Stop { get; set; } = "NA";
        public object Resume { get; set; } = "NA";

        public bool Milestone { get; set; }
        public bool Manual { get; set; }
        public bool EffortDriven { get; set; }
        public PjTaskFixedType Type { get; set; } = PjTaskFixedType.pjFixedUnits;
        public double LevelingDelay { get; set; }
        public double Work { get; set; }
        // "None" when the task has no calendar of its own.
        public string Calendar { get; set; } = "None";
        public string CalendarGuid { get; set; } = Guid.Empty.ToString();
        public bool IgnoreResourceCalendar { get; set; }
        public string Notes { get; set; } = "";

        public double Cost { get; set; }
        public double Cost1 { get; set; }
        public double Cost2 { get; set; }
        public double Cost3 { get; set; }
        public double Cost4 { get; set; }
        public double Cost5 { get; set; }
        public double FixedCost { get; set; }
        public double ActualCost { get; set; }
        public PjAccrueAt FixedCostAccrual { get; set; } = PjAccrueAt.pjProrated;
        public double Number1 { get; set; }
        public double Number2 { get; set; }
        public double Number3 { get; set; }
        public double Number4 { get; set; }
        public double Number5 { get; set; }
        public double Number6 { get; set; }
        public double Number7 { get; set; }
        public double Number8 { get; set; }
        public double Number9 { get; set; }
        public double Number10 { get; set; }
        public double Number11 { get; set; }
        public double Number12 { get; set; }
        public double Number13 { get; set; }
        public double Number14 { get; set; }
        public double Number15 { get; set; }
        public double Number16 { get; set; }
        public double Number17 { get; set; }
        public double Number18 { get; set; }
        public double Number19 { get; set; }
        public double Number20 { get; set; }
        public string Text1 { get; set; } = "";
        public string Text2 { get; set; } = "";
        public string Text3 { get; set; } = "";
        public string Text4 { get; set; } = "";
        public string Text5 { get; set; } = "";
        public string Text6 { get; set; } = "";
        public string Text7 { get; set; } = "";
        public string Text8 { get; set; } = "";
        public string Text9 { get; set; } = "";
        public string Text10 { get; set; } = "";
        public string Text11 { get; set; } = "";
        public string Text12 { get; set; } = "";
        public string Text13 { get; set; } = "";
        public string Text14 { get; set; } = "";
        public string Text15 { get; set; } = "";
        public string Text16 { get; set; } = "";
        public string Text17 { get; set; } = "";
        public string Text18 { get; set; } = "";
        public string Text19 { get; set; } = "";
        public string Text20 { get; set; } = "";
        public string Text21 { get; set; } = "";
        public string Text22 { get; set; } = "";
        public string Text23 { get; set; } = "";
        public string Text24 { get; set; } = "";
        public string Text25 { get; set; } = "";
        public string Text26 { get; set; } = "";
        public string Text27 { get; set; } = "";
        public string Text28 { get; set; } = "";
        public string Text29 { get; set; } = "";
        public string Text30 { get; set; } = "";

        public Items<TaskDependency> TaskDependencies { get; } = new Items<TaskDependency>();
        public Items<Assignment> Assignments { get; } = new Items<Assignment>();
        public Items<SplitPart> SplitParts { get; } = new Items<SplitPart>();

        // The IDs of the finish-to-start predecessors, such as "2,3"; each link is added to both tasks.
        public string Predecessors
        {
            // Every link reads as a bare ID here, whatever its Type and Lag; Project adds the link
            // type and lag, as in "2SS+1 day", when a link is not finish-to-start with no lag.
            get => string.Join(",", TaskDependencies.list.Where(d => d.To == this).Select(d => d.From.ID));
            set
            {
                // Setting this in the stub only adds links and keeps those already there, and it
                // takes plain IDs only, since int.Parse throws on a text such as "2SS"; Project
                // replaces the whole predecessor list and accepts type and lag suffixes. An empty
                // string therefore removes nothing here.
                foreach (string id in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    TaskDependency link = new TaskDependency { From = Owner.Tasks[int.Parse(id)], To = this };
                    TaskDependencies.Add(link);
                    link.From.TaskDependencies.Add(link);
                }
            }
        }
    }

    // One part of a task; a task that is not split has one.
    public class SplitPart { }

    public class TaskDependency
    {
        public Task From { get; set; }
        public Task To { get; set; }
        public PjTaskLinkType Type { get; set; } = PjTaskLinkType.pjFinishToStart;
        public double Lag { get; set; }
        public PjFormatUnit LagType { get; set; } = PjFormatUnit.pjDays;
    }

    public class Assignment
    {
        public int ResourceID { get; set; }
        public double Units { get; set; }
        public double Work { get; set; }
        public double Cost { get; set; }
    }

    public class Calendar
    {
        // A base calendar works Monday to Friday, 8:00 to 12:00 and 13:00 to 17:00; a calendar
        // based on another one only adds to it.
        public Calendar(string name, Calendar baseCalendar)
        {
            Name = name;
            BaseCalendar = baseCalendar;
            for (int day = 1; day <= 7; day++)
            {
                WeekDay weekDay = new WeekDay { Index = day };
                if (baseCalendar == null && day >= 2 && day <= 6)
                {
                    weekDay.Shift1.Start = TimeSpan.FromHours(8);
                    weekDay.Shift1.Finish = TimeSpan.FromHours(12);
                    weekDay.Shift2.Start = TimeSpan.FromHours(13);
                    weekDay.Shift2.Finish = TimeSpan.FromHours(17);
                }
                WeekDays.Add(weekDay);
            }
        }

        public string Name { get; set; }
        public string Guid { get; } = System.Guid.NewGuid().ToString().ToUpperInvariant();
        public int Index { get; set; }
        public Calendar BaseCalendar { get; }
        public Items<WeekDay> WeekDays { get; } = new Items<WeekDay>();
        public Items<Exception> Exceptions { get; } = new Items<Exception>();
    }

    public class WeekDay
    {
        // 1 is Sunday.
        public int Index { get; set; }
        public Shift Shift1 { get; } = new Shift();
        public Shift Shift2 { get; } = new Shift();
        public Shift Shift3 { get; } = new Shift();
        public Shift Shift4 { get; } = new Shift();
        public Shift Shift5 { get; } = new Shift();
    }

    public class Shift
    {
        // An unused shift reads "NA".
        public object Start { get; set; } = "NA";
        public object Finish { get; set; } = "NA";
    }

    public class Exception
    {
        public object Start { get; set; }
        public object Finish { get; set; }
        public PjExceptionType Type { get; set; } = PjExceptionType.pjDaily;
        public int DaysOfWeek { get; set; }
        public int Occurrences { get; set; } = 1;
        public int Period { get; set; } = 1;
        public PjMonth Month { get; set; } = PjMonth.pjJanuary;
        public int MonthDay { get; set; } = 1;
        public PjExceptionPosition MonthPosition { get; set; }
        public PjExceptionItem MonthItem { get; set; }
        public Shift Shift1 { get; } = new Shift();
        public Shift Shift2 { get; } = new Shift();
        public Shift Shift3 { get; } = new Shift();
        public Shift Shift4 { get; } = new Shift();
        public Shift Shift5 { get; } = new Shift();
    }

    public class Resource
    {
        public string Name { get; set; } = "";
        public int ID { get; set; }
        public int UniqueID { get; set; }
        public string Guid { get; } = System.Guid.NewGuid().ToString().ToUpperInvariant();
        public string MaterialLabel { get; set; } = "";
        public double MaxUnits { get; set; } = 1;
        public PjResourceTypes Type { get; set; } = PjResourceTypes.pjResourceTypeWork;
        public string Initials { get; set; } = "";
        public object StandardRate { get; set; } = "$0.00/h";
        public double CostPerUse { get; set; }
        public string Notes { get; set; } = "";
        public Calendar Calendar { get; set; }
        public string CalendarGuid => Calendar?.Guid ?? "";
        public Items<CostRateTable> CostRateTables { get; } = new Items<CostRateTable>();
    }

    public class CostRateTable
    {
        public Items<PayRate> PayRates { get; } = new Items<PayRate>();
    }

    public class PayRate
    {
        public object EffectiveDate { get; set; }
        public object StandardRate { get; set; }
        public double CostPerUse { get; set; }
    }
}

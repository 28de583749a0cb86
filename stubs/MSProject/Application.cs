// Stand-in for Microsoft Project's object model (Microsoft.Office.Interop.MSProject), which only
// Microsoft Project itself provides. It holds the types and members that the add-in calls, doing the
// host's work on a schedule held in memory, plus the constructors and Add methods with which a host
// (the example, the tests) fills that schedule. No file format and no scheduling engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.MSProject
{
    // Each elapsed unit directly follows its ordinary unit.
    public enum PjUnit { pjMinute = 3, pjElapsedMinute, pjHour, pjElapsedHour, pjDay, pjElapsedDay, pjWeek, pjElapsedWeek, pjMonthUnit, pjElapsedMonthUnit }
    public enum PjCalculation { pjManual = 0, pjAutomatic = -1 }
    public enum PjField { pjTaskDuration }
    public enum PjTaskLinkType { pjFinishToFinish, pjFinishToStart, pjStartToFinish, pjStartToStart }
    public enum PjTaskFixedType { pjFixedUnits, pjFixedDuration, pjFixedWork }
    public enum PjAccrueAt { pjStart = 1, pjEnd, pjProrated }
    public enum PjPlacement { pjBefore, pjAfter, pjBeforeWithSpace, pjAfterWithSpace }
    public enum PjFormatUnit { pjMinutes = 3, pjElapsedMinutes, pjHours, pjElapsedHours, pjDays, pjElapsedDays, pjWeeks, pjElapsedWeeks, pjMonths, pjElapsedMonths }
    public enum PjResourceTypes { pjResourceTypeWork, pjResourceTypeMaterial, pjResourceTypeCost }
    public enum PjExceptionType { pjDaily = 1, pjYearlyMonthDay, pjYearlyPositional, pjMonthlyMonthDay, pjMonthlyPositional, pjWeekly }
    public enum PjMonth { pjJanuary = 1, pjFebruary, pjMarch, pjApril, pjMay, pjJune, pjJuly, pjAugust, pjSeptember, pjOctober, pjNovember, pjDecember }
    public enum PjExceptionPosition { pjFirst, pjSecond, pjThird, pjFourth, pjLast }
    public enum PjExceptionItem { pjItemDay, pjItemWeekDay, pjItemWeekEndDay, pjItemSunday, pjItemMonday, pjItemTuesday, pjItemWednesday, pjItemThursday, pjItemFriday, pjItemSaturday }

    /// <summary>
    /// A collection indexed from 1, as Microsoft Project's collections are. Entries may be null
    /// (a blank row in a task list).
    /// </summary>
    public class Items<T> : IEnumerable
    {
        internal readonly List<T> list = new List<T>();

        public int Count => list.Count;

        public T this[int index] => list[index - 1];

        public virtual void Add(T item) => list.Add(item);

        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    /// <summary>
    /// Tasks of a project get that project as Parent and their row number as ID (and, until set,
    /// as UniqueID) when added; other task lists (a selection, outline children) only hold them.
    /// </summary>
    public class Tasks : Items<Task>
    {
        readonly Project owner;

        public Tasks() { }

        internal Tasks(Project owner) { this.owner = owner; }

        public override void Add(Task item)
        {
            base.Add(item);
            if (owner != null && item != null)
            {
                item.Parent = owner;
                item.ID = Count;
                item.UniqueID = Count;
            }
        }
    }

    public class Application
    {
        public Items<Project> Projects { get; } = new Items<Project>();
        public Project ActiveProject { get; set; }
        public Selection ActiveSelection { get; } = new Selection();
        public PjCalculation Calculation { get; set; } = PjCalculation.pjAutomatic;

        public string DurationFormat(object Duration, PjUnit Units)
        {
            return ActiveProject.FormatDuration(Convert.ToDouble(Duration), Units);
        }
    }

    public class Selection
    {
        // Null when the selection holds no tasks.
        public Tasks Tasks { get; set; }
    }

    public class Project
    {
        static readonly string[] unitNames = { "min", "hr", "day", "wk", "mon" };

        public Project()
        {
            Tasks = new Tasks(this);
            Calendar = new Calendar("Standard", null) { Index = 1 };
            BaseCalendars.Add(Calendar);
        }

        public string Name { get; set; } = "Project1";
        public string FullName { get; set; } = "Project1";
        public Tasks Tasks { get; }
        public Items<Resource> Resources { get; } = new Items<Resource>();
        public Items<Calendar> BaseCalendars { get; } = new Items<Calendar>();
        public Calendar Calendar { get; set; }
        public Items<Subproject> Subprojects { get; } = new Items<Subproject>();
        public PjUnit DefaultDurationUnits { get; set; } = PjUnit.pjDay;
        public PjUnit DefaultWorkUnits { get; set; } = PjUnit.pjHour;
        public double HoursPerDay { get; set; } = 8;
        public double HoursPerWeek { get; set; } = 40;
        public double DaysPerMonth { get; set; } = 20;
        public string Author { get; set; } = "";
        public string Title { get; set; } = "";
        public string Company { get; set; } = "";
        public short CurrencyDigits { get; set; } = 2;
        public string CurrencySymbol { get; set; } = "$";
        public PjPlacement CurrencySymbolPosition { get; set; } = PjPlacement.pjBefore;
        public object ProjectStart { get; set; } = DateTime.Today.AddHours(8);
        public object StatusDate { get; set; } = "NA";
        public bool DefaultEffortDriven { get; set; }
        public PjTaskFixedType DefaultTaskType { get; set; } = PjTaskFixedType.pjFixedUnits;
        public PjAccrueAt DefaultFixedCostAccrual { get; set; } = PjAccrueAt.pjProrated;
        public object DefaultResourceStandardRate { get; set; } = "$0.00/h";
        public bool StartOnCurrentDate { get; set; }
        public bool AutoCalcCosts { get; set; } = true;

        // Elapsed units count 24 hours a day, 7 days a week and 30 days a month.
        double MinutesPer(PjUnit units)
        {
            switch (units)
            {
                case PjUnit.pjHour: case PjUnit.pjElapsedHour: return 60;
                case PjUnit.pjDay: return HoursPerDay * 60;
                case PjUnit.pjElapsedDay: return 24 * 60;
                case PjUnit.pjWeek: return HoursPerWeek * 60;
                case PjUnit.pjElapsedWeek: return 7 * 24 * 60;
                case PjUnit.pjMonthUnit: return DaysPerMonth * HoursPerDay * 60;
                case PjUnit.pjElapsedMonthUnit: return 30 * 24 * 60;
                default: return 1;
            }
        }

        // Minutes as Microsoft Project writes them in the given unit: "2.5 days", "1 wk", "10 edays".
        internal string FormatDuration(double minutes, PjUnit units)
        {
            double value = Math.Round(minutes / MinutesPer(units), 2);
            bool elapsed = (int)units % 2 == 0;
            return value.ToString(CultureInfo.InvariantCulture) + " " + (elapsed ? "e" : "") +
                unitNames[((int)units - 3) / 2] + (value == 1 ? "" : "s");
        }

        // A number is minutes; a text is a duration such as "3 days", "3d", "3 edays" or "2.5 wks",
        // in the project's default unit when it names none.
        internal double ParseDuration(object value, out bool elapsed)
        {
            elapsed = false;
            if (!(value is string))
                return Convert.ToDouble(value);
            Match m = Regex.Match(((string)value).Trim().ToLowerInvariant(), @"^(-?[0-9.]+)\s*(e?)([a-z]*)$");
            if (!m.Success)
                throw new FormatException("Not a duration: " + value);
            elapsed = m.Groups[2].Value == "e";
            string unit = m.Groups[3].Value;
            PjUnit units = unit.StartsWith("mo") ? PjUnit.pjMonthUnit : unit.StartsWith("m") ? PjUnit.pjMinute :
                unit.StartsWith("h") ? PjUnit.pjHour : unit.StartsWith("d") ? PjUnit.pjDay :
                unit.StartsWith("w") ? PjUnit.pjWeek : unit == "" ? DefaultDurationUnits :
                throw new FormatException("Not a duration unit: " + unit);
            return double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) * MinutesPer(units + (elapsed ? 1 : 0));
        }
    }

    public class Subproject
    {
        public Project SourceProject { get; set; }
    }
}

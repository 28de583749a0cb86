// Does Microsoft Project's part for the add-in: builds the stand-in Application with one project from a
// schedule file, hands it to the add-in as loading the add-in would, selects the given tasks and calls
// the action as its ribbon button would, then prints the tasks' mapped fields.
//   ProjectHost.exe <schedule file> <action> [action argument] [task IDs] [--lite]
// Actions: duration, cost, apply <distribution> [cost], clean, results <1|2|3>, options <n>,
// export <file>, diagnose, list, help, tutorial, about, aboutlite.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Office.Interop.MSProject;
using RPCommonRibbon_ProjectAddin;
using Task = Microsoft.Office.Interop.MSProject.Task;

namespace ProjectHost
{
    public static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application app = Open(args[0]);
            Project project = app.ActiveProject;
            string action = args[1];
            bool prof = !args.Contains("--lite");
            bool cost = args.Contains("cost");
            string[] rest = args.Skip(2).Where(a => a != "--lite" && a != "cost").ToArray();
            string argument = new[] { "apply", "results", "options", "export" }.Contains(action) ? rest[0] : "";
            Select(app, rest.Skip(argument == "" ? 0 : 1).Select(int.Parse).ToArray());

            switch (action)
            {
                case "duration":
                case "cost":
                    RPRibbonActions.ShowInputDistrib(app, action == "cost", prof);
                    // The add-in's timer picks up the desktop program's answer while messages are pumped.
                    DateTime until = DateTime.Now.AddMinutes(1);
                    while (RPRibbonActions.timer1.Enabled && DateTime.Now < until)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        Thread.Sleep(50);
                    }
                    break;
                case "apply":
                    RPRibbonActions.SetInputDistrib(app, argument, cost);
                    break;
                case "clean":
                    RPRibbonActions.Clean(app, prof);
                    break;
                case "results":
                    RPRibbonActions.ShowOutput(app, short.Parse(argument), prof);
                    break;
                case "options":
                    RPRibbonActions.ShowOption(app, int.Parse(argument), prof);
                    break;
                case "export":
                case "diagnose":
                    StringCollection where = new StringCollection();
                    StringCollection errors = new StringCollection();
                    string file = action == "export" ? Path.GetFullPath(argument) : "";
                    bool written = RPRibbonActions.ExportXLL(file, file, file + ".log", app, action == "diagnose", ref where, ref errors);
                    if (action == "export")
                        Console.WriteLine(file + (written ? " written" : " not written"));
                    for (int i = 0; i < where.Count; i++)
                        Console.WriteLine(where[i] + ": " + errors[i]);
                    break;
                case "list":
                    string list = "";
                    RPRibbonActions.GetTaskList(app.ActiveSelection.Tasks, ref list, new Hashtable());
                    Console.WriteLine("Tasks: " + list);
                    break;
                case "help":
                    RPRibbonActions.ShowHelp();
                    break;
                case "tutorial":
                    RPRibbonActions.ShowTutorial();
                    break;
                case "about":
                    RPRibbonActions.ShowAbout();
                    break;
                case "aboutlite":
                    RPRibbonActions.ShowAboutLite();
                    break;
            }

            foreach (Task task in project.Tasks)
            {
                if (task == null)
                    continue;
                var fields = typeof(Task).GetProperties().Where(p => Regex.IsMatch(p.Name, @"^(Text|Duration|Cost)\d+$"))
                    .Select(p => new { p.Name, Value = p.GetValue(task) })
                    .Where(f => f.Value is string s ? s != "" : Convert.ToDouble(f.Value) != 0)
                    .Select(f => f.Name + "=" + (f.Name.StartsWith("Duration") ? app.DurationFormat(f.Value, project.DefaultDurationUnits) : f.Value));
                Console.WriteLine(task.ID + " " + task.Name + ": " + string.Join("; ", fields));
            }
        }

        // The Application with one active project read from the schedule file, handed to the add-in.
        public static Application Open(string path)
        {
            Application app = new Application();
            app.Projects.Add(ReadSchedule(path));
            app.ActiveProject = app.Projects[1];
            RPRibbonActions.MSProjectApp = app;
            return app;
        }

        // Selects the tasks of these IDs; none leaves the selection without tasks.
        public static void Select(Application app, params int[] ids)
        {
            if (ids.Length == 0)
                return;
            app.ActiveSelection.Tasks = new Tasks();
            foreach (int id in ids)
                app.ActiveSelection.Tasks.Add(app.ActiveProject.Tasks[id]);
        }

        // One task a line as Field=Value pairs separated by ";", named after the Task's members; an
        // empty line is a blank row and a line starting with # a comment.
        static Project ReadSchedule(string path)
        {
            Project project = new Project { Name = Path.GetFileNameWithoutExtension(path), FullName = Path.GetFullPath(path) };
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.StartsWith("#"))
                    continue;
                if (line.Trim() == "")
                {
                    project.Tasks.Add(null);
                    continue;
                }
                Task task = new Task();
                project.Tasks.Add(task);
                foreach (string pair in line.Split(';'))
                {
                    int equals = pair.IndexOf('=');
                    PropertyInfo property = typeof(Task).GetProperty(pair.Substring(0, equals).Trim());
                    string text = pair.Substring(equals + 1).Trim();
                    object value;
                    if (property.PropertyType == typeof(object))
                        value = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number
                            : DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? (object)date : text;
                    else if (property.PropertyType.IsEnum)
                        value = Enum.Parse(property.PropertyType, text);
                    else
                        value = Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture);
                    property.SetValue(task, value);
                }
            }
            return project;
        }
    }
}

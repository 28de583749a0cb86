using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using RPCommonRibbon_ProjectAddin;
using MSProject = Microsoft.Office.Interop.MSProject;

// The tests share the registry, the temp folder and the add-in's static state.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Puts back the products' Settings values and removes the temp files and processes that a test
    /// (or the code it runs) leaves.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        static readonly string[] m_products = { "Pro", "Lite", "Risk Register" };
        readonly Dictionary<string, Dictionary<string, object>> m_saved = new Dictionary<string, Dictionary<string, object>>();
        readonly List<string> m_files = new List<string>();
        readonly List<Process> m_processes = new List<Process>();

        protected static readonly string BinPath = AppDomain.CurrentDomain.BaseDirectory;

        protected TestBase()
        {
            foreach (string strProduct in m_products)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key(strProduct)))
                    m_saved[strProduct] = key == null ? new Dictionary<string, object>() : key.GetValueNames().ToDictionary(n => n, n => key.GetValue(n));
            }
            foreach (string strName in new[] { "OutputGuidGroupList", "OutputGroupsMembers", "OutputGroupsManagers", "OutputGroupsUsers" })
            {
                if (!File.Exists(TempPath(strName)))
                    m_files.Add(TempPath(strName));
            }
        }

        public void Dispose()
        {
            foreach (Process process in m_processes)
            {
                // The end of its input ends the desktop stand-in.
                process.StandardInput.Close();
                if (!process.HasExited)
                    process.Kill();
            }
            foreach (Process process in Process.GetProcessesByName("RiskyProject"))
                process.WaitForExit(10000);
            foreach (string strProduct in m_products)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key(strProduct), true))
                {
                    if (key == null)
                        continue;
                    foreach (string strName in key.GetValueNames().Where(n => !m_saved[strProduct].ContainsKey(n)))
                        key.DeleteValue(strName);
                    foreach (KeyValuePair<string, object> value in m_saved[strProduct])
                        key.SetValue(value.Key, value.Value);
                }
            }
            foreach (string strFile in m_files)
                File.Delete(strFile);
        }

        protected static string Key(string strProduct) => @"Software\Cydetra\RiskyProject " + strProduct + @" 7\Settings";

        protected static string TempPath(string strName) => Path.Combine(Path.GetTempPath(), strName);

        protected static string Get(string strProduct, string strName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key(strProduct)))
                return key?.GetValue(strName)?.ToString();
        }

        protected static void Set(string strProduct, string strName, string strValue)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key(strProduct)))
                key.SetValue(strName, strValue);
        }

        // A temp file that the test removes.
        protected string TempFile(string strText)
        {
            string strPath = Path.GetTempFileName();
            File.WriteAllText(strPath, strText);
            m_files.Add(strPath);
            return strPath;
        }

        // Starts a program of the test's folder under mono; the test ends it.
        protected Process Start(string strExe, string strArguments, string strLdif = null)
        {
            return Launch("mono", "\"" + Path.Combine(BinPath, strExe) + "\" " + strArguments, strLdif);
        }

        // Starts the desktop stand-in as a user would: Mono names its own child processes after their
        // path, so the add-in would not find a child of the test by name. Its input stays the test's.
        protected Process StartDesktop()
        {
            Process shell = Launch("/bin/sh", "-c \"exec 3<&0; mono '" + Path.Combine(BinPath, "RiskyProject.exe") + "' 0<&3 &\"", null);
            shell.StandardOutput.ReadLine();
            return shell;
        }

        Process Launch(string strFile, string strArguments, string strLdif)
        {
            ProcessStartInfo info = new ProcessStartInfo(strFile, strArguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            if (strLdif != null)
                info.EnvironmentVariables["DIRECTORY_LDIF"] = TempFile(strLdif);
            Process process = Process.Start(info);
            m_processes.Add(process);
            return process;
        }

        // A schedule in the example's format, opened and handed to the add-in as the example host does,
        // with the tasks of these IDs selected.
        protected MSProject.Application Open(int[] selected, params string[] lines)
        {
            MSProject.Application app = ProjectHost.Program.Open(TempFile(string.Join("\n", lines)));
            ProjectHost.Program.Select(app, selected);
            return app;
        }

        // Registers the desktop stand-in as the desktop program.
        protected static void RegisterDesktop()
        {
            Set("Pro", "Path", Path.Combine(BinPath, "RiskyProject.exe"));
        }

        // Runs the call and answers every message box or dialog that it opens; returns what each said.
        protected static List<string> Answer(Action call, DialogResult answer = DialogResult.OK)
        {
            List<string> shown = new List<string>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    object text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form)
                        ?? string.Join(" ", form.Controls.Cast<Control>().Select(c => c.Text));
                    shown.Add(form.Text + ": " + text);
                    form.DialogResult = answer;
                }
            };
            timer.Start();
            try
            {
                call();
            }
            finally
            {
                timer.Dispose();
            }
            return shown;
        }

        // Pumps messages while the add-in's timer waits for the desktop program, a minute at most.
        protected static void WaitForDesktop()
        {
            DateTime until = DateTime.Now.AddMinutes(1);
            while (RPRibbonActions.timer1.Enabled && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }
    }
}

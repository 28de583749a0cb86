// Stand-in for the RiskyProject desktop program, the maker's own program that the add-in starts and
// that asks RiskyProjectAV for directory data; it can't be had here. It answers through the same
// registry values and prints what it did:
//   RiskyProject.exe                         stores its full path as Path, as the program does when it
//                                            runs, and stays running until Enter or end of input
//   RiskyProject.exe NA 1000 | NA 1001       the user accepts the duration / cost distribution dialog
//   RiskyProject.exe NA <n>                  a results view or options page: prints what it was given
//   RiskyProject.exe ad <edition> <request> [domain]
//                                            asks RiskyProjectAV (edition 0 Lite, 1 Pro, 2 Risk Register;
//                                            request 0 user access, 1 hierarchy, 2 both) and prints the answer
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using RiskyProjectAV;

namespace RiskyProjectStandIn
{
    static class Program
    {
        // Indexed by edition, as RiskyProjectAV reads its argument.
        static readonly string[] m_products = { "Lite", "Pro", "Risk Register" };

        [DllImport("libc", SetLastError = true)]
        static extern int execv(string path, string[] argv);

        static string SettingsKey(string strProduct)
        {
            return @"Software\Cydetra\RiskyProject " + strProduct + @" 7\Settings";
        }

        static string GetValue(string strProduct, string strName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey(strProduct)))
                return key?.GetValue(strName)?.ToString() ?? "";
        }

        static void SetValue(string strProduct, string strName, string strValue)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey(strProduct)))
                key.SetValue(strName, strValue);
        }

        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                string strPath = Assembly.GetExecutingAssembly().Location;
                // Under Mono a managed program runs as "mono-sgen", while the add-in looks for a process
                // named RiskyProject: go on in a copy of the runtime of that name, as the same process.
                string strRuntime = Path.Combine(Path.GetDirectoryName(strPath), "RiskyProject");
                if (Type.GetType("Mono.Runtime") != null && Environment.GetEnvironmentVariable("RISKYPROJECT_RUNTIME") != strRuntime)
                {
                    if (!File.Exists(strRuntime))
                        File.Copy("/proc/self/exe", strRuntime);
                    Environment.SetEnvironmentVariable("RISKYPROJECT_RUNTIME", strRuntime);
                    execv(strRuntime, new[] { "RiskyProject", strPath, null });
                }
                SetValue("Pro", "Path", strPath);
                SetValue("Lite", "Path", strPath);
                Console.WriteLine("Path stored: " + strPath);
                Console.WriteLine("Running; press Enter to quit.");
                Console.ReadLine();
            }
            else if (args[0] == "ad")
                AskDirectory(args[1], args[2], args.Length > 3 ? args[3] : "");
            else if (args[1] == "1000" || args[1] == "1001")
                AnswerDistribution(args[1] == "1001");
            else
            {
                Console.WriteLine("Mode " + args[1]);
                foreach (string strProduct in new[] { "Pro", "Lite" })
                    Console.WriteLine(strProduct + ": TaskName=" + GetValue(strProduct, "TaskName") + " Input=" + GetValue(strProduct, "Input"));
            }
        }

        // The distribution as given for one task; for a group (Input's first field 0), fields 1 and 3
        // become the optimistic and pessimistic coefficients that Input carries in its 4th and 5th fields.
        static void AnswerDistribution(bool bCost)
        {
            foreach (string strProduct in new[] { "Pro", "Lite" })
            {
                string strDistrib = GetValue(strProduct, bCost ? "InputCost" : "InputDuration");
                if (strDistrib == "")
                    continue;
                string[] input = GetValue(strProduct, "Input").Split(';');
                string[] fields = strDistrib.Split('^');
                if (input[0] == "0")
                {
                    fields[1] = input[3];
                    fields[3] = input[4];
                }
                string strOutput = bCost ? "OutputCost" : "OutputDuration";
                SetValue(strProduct, strOutput, string.Join("^", fields));
                Console.WriteLine(strProduct + ": " + strOutput + "=" + string.Join("^", fields));
            }
        }

        static void AskDirectory(string strEdition, string strRequest, string strDomain)
        {
            RiskyProjectAVTools tools = new RiskyProjectAVTools();
            string strProduct = m_products[int.Parse(strEdition)];
            SetValue(strProduct, "SavePathHWND", "0");
            SetValue(strProduct, "SavePathDomain", tools.ADOEncodeString(strDomain));
            SetValue(strProduct, "SaveADRequest", strRequest);

            string strTemp = Path.GetTempPath();
            string[] files = { "OutputGuidGroupList", "OutputGroupsMembers", "OutputGroupsManagers", "OutputGroupsUsers" };
            foreach (string strFile in files)
                File.Delete(strTemp + strFile);

            string strAV = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RiskyProjectAV.exe");
            Process.Start(new ProcessStartInfo(strAV, strEdition) { UseShellExecute = false }).WaitForExit();

            foreach (string strName in new[] { "OutputGUID", "OutputEmail", "OutputInfo", "OutputDisplayName", "OutputLastName", "OutputFirstName", "OutputPhone", "OutputDescription" })
            {
                string strValue = GetValue(strProduct, strName);
                Console.WriteLine(strName + ": " + (strValue == "" ? "" : tools.ADODecodeString(strValue)));
            }
            // RiskyProjectAV writes the group list in Unicode and the hierarchy files only for requests 1 and 2.
            foreach (string strFile in files)
            {
                if (!File.Exists(strTemp + strFile))
                    Console.WriteLine(strFile + ": not written");
                else
                    Console.WriteLine(strFile + ":\n" + File.ReadAllText(strTemp + strFile, strFile == files[0] ? Encoding.Unicode : Encoding.UTF8));
            }
        }
    }
}

/*
 * Reads a request left in the current user's registry, gathers the current user's directory
 * identity, and returns the results through registry values and temp files. The first argument
 * picks which edition's Settings key is used. GetRiskyProjectHWNDAll reads and clears the stored
 * window handle, domain and request kind. Main then collects user properties and
 * authorization-group GUIDs through UserPrincipal, optionally runs GetGroupMembers.GetFullList,
 * writes everything out and finally sends message 5024 to the stored window. SetInputStringAll and
 * GetRiskyProjectHWNDAll both route on m_nVersion, so it must be set before either runs.
 */
using System;
using System.Collections;
using System.DirectoryServices.AccountManagement;
using System.Text;
using Microsoft.Win32;

using System.Runtime.InteropServices;

namespace RiskyProjectAV
{
    /// <summary>
    /// Class Program
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Selects the registry key; it stays Prof when Main gets no arguments.
        /// </summary>
        static RiskyProjectVersion m_nVersion = RiskyProjectVersion.Prof;
        static RiskyProjectAVTools m_tools = new RiskyProjectAVTools();

        /// <summary>
        /// Win32 SendMessage, used to notify the window whose handle was stored in the registry. It
        /// returns only after that window has processed the message.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam,
            IntPtr lParam);

        /// <summary>
        /// Values match the first argument: '0' is Standard and '1' is Prof; Main maps any other
        /// argument to RiskRegister.
        /// </summary>
        public enum RiskyProjectVersion
        {
            Standard = 0,
            Prof = 1,
            RiskRegister = 2
        }

        /// <summary>
        /// Values match the SaveADRequest registry string: '1' is Hierarchy, '2' is Both and
        /// anything else is UserAccess. Hierarchy and Both add the directory-wide lists.
        /// </summary>
        public enum ADRequest
        {
            UserAccess = 0,
            Hierarchy = 1,
            Both = 2
        }

        /// <summary>
        /// The main entry point fo the application
        /// </summary>
        [STAThread]
        static void Main(string [] args)
        {
            // For example, 'x' and '2' both select RiskRegister.
            if(args.Length > 0)
            {
                if(args[0] == "0")
                {
                    m_nVersion = RiskyProjectVersion.Standard;
                }
                else if (args[0] == "1")
                {
                    m_nVersion = RiskyProjectVersion.Prof;
                }
                else
                {
                    m_nVersion = RiskyProjectVersion.RiskRegister;
                }
            }
            
            string strDomain = "";
            ADRequest nADRequest = ADRequest.UserAccess;
            // Reads and clears the three request values. strDomain comes back decoded, for example
            // 'a.b', and nADRequest falls back to UserAccess.
            string strRiskyProjectHWND = GetRiskyProjectHWNDAll(ref strDomain, ref nADRequest);

            strDomain = m_tools.GetDomainString(strDomain);


            string strGUID = "";
            string strEMAIL = "";
            string strSAMAccountName = "";
            string strDisplayName = "";
            string strDescription = "";
            string strSurname  = "";
            string strGivenName = "";
            string strPhone = "";
            string strGuidGroupList = "";
            ArrayList listGroupsMembers = null;
            ArrayList listGroupsManagers = null;
            ArrayList listGroupsUsers = null;

            try
            {
                GetGroupMembers membersGroup = new GetGroupMembers();

                // UserPrincipal.Current resolves the signed-in user; any failure here leaves
                // strGUID empty.
                try
                {
                    byte[] guid = UserPrincipal.Current.Guid.Value.ToByteArray();

                    strGUID = m_tools.GetGuidString(guid);
                }
                catch
                { }


                // Without a GUID nothing else is gathered. An encoded empty value (31 random
                // characters and nothing after) is stored as OutputGUID, the window is notified
                // and Main returns, and no other values or files are written.
                if (strGUID == "")
                {
                    strGUID = m_tools.ADOEncodeString(strGUID);
                    SetInputStringAll("OutputGUID", strGUID);
                    int iHWND = Convert.ToInt32(strRiskyProjectHWND);
                    if (iHWND != 0)
                        SendMessage(new IntPtr(iHWND), 5024, new IntPtr(0), new IntPtr(0));
                    return;
                }
                // Each property is read in its own try, so one failing lookup leaves only that
                // field empty. A property can also come back null; ADOEncodeString then yields the
                // bare 31-character prefix, the same result as for an empty string.
                try
                {
                    strEMAIL = UserPrincipal.Current.EmailAddress;
                }
                catch
                { }
                try
                {
                    strSAMAccountName = UserPrincipal.Current.SamAccountName;
                }
                catch
                { }
                try
                {
                    strSurname = UserPrincipal.Current.Surname;
                }
                catch
                { }
                try
                {
                    strGivenName = UserPrincipal.Current.GivenName;
                }
                catch
                { }
                try
                {
                    strPhone = UserPrincipal.Current.VoiceTelephoneNumber;
                }
                catch
                { }
                try
                {
                    strDisplayName = UserPrincipal.Current.DisplayName;
                }
                catch
                { }
                try
                {
                    strDescription = UserPrincipal.Current.Description;
                }
                catch
                { }

                // GetAuthorizationGroups returns the security groups the user belongs to, directly
                // or through nesting. Each GUID is added with a trailing comma, as in
                // '{...},{...},'.
                foreach (Principal p in UserPrincipal.Current.GetAuthorizationGroups())
                {
                    try
                    {
                        string strGroupName = p.Name;

                        // A Nullable<Guid> with no value prints as an empty string, so a group
                        // without a GUID is skipped. A group whose lookup throws is skipped by the
                        // catch.
                        if (p.Guid.ToString() != "")
                        {
                            byte[] guid = p.Guid.Value.ToByteArray();
                            string strGuid = m_tools.GetGuidString(guid);

                            strGuidGroupList = strGuidGroupList + strGuid + ",";
                        }
                    }
                    catch
                    { }
                }
                // If GetFullList throws, the outer catch leaves all three lists null, and the
                // hierarchy files are written empty.
                if (nADRequest == ADRequest.Hierarchy || nADRequest == ADRequest.Both)
                {
                    listGroupsUsers = membersGroup.GetFullList(strDomain);
                    listGroupsMembers = membersGroup.GetListOfMembers();
                    listGroupsManagers = membersGroup.GetListOfManagers();
                }
            }
            catch
            { }

            // With no stored window handle, nothing below runs: no registry value, file or message
            // is produced.
            if (strRiskyProjectHWND != "")
            {
                string strOutputGroupsMembers = "";
                if (listGroupsMembers != null)
                {

                    // A line with at most one comma is a container with no members and is dropped.
                    // For example, '{g},' has 1 comma and is skipped, while '{g},{m},' has 2 and
                    // is kept.
                    foreach (string obj in listGroupsMembers)
                    {
                        int iSymbolCount = 0;
                        foreach (char cChar in obj)
                        {
                            if (cChar == ',')
                                iSymbolCount++;
                        }
                        if(iSymbolCount > 1)
                        strOutputGroupsMembers = strOutputGroupsMembers + obj + "\n";
                    }
                }
                string strOutputGroupsManagers = "";
                if (listGroupsManagers != null)
                {

                    // GUID strings contain no commas, so a well-formed 'container,manager' pair
                    // has exactly one.
                    foreach (string obj in listGroupsManagers)
                    {
                        int iSymbolCount = 0;
                        foreach (char cChar in obj)
                        {
                            if (cChar == ',')
                                iSymbolCount++;
                        }
                        if (iSymbolCount == 1)
                            strOutputGroupsManagers = strOutputGroupsManagers + obj + "\n";
                    }
                }

                string strOutputGroupsUsers = "";
                if (listGroupsUsers != null)
                {

                    // User and container lines are written one per line without filtering.
                    foreach (string obj in listGroupsUsers)
                    {
                        strOutputGroupsUsers = strOutputGroupsUsers + obj + "\n";
                    }
                }


                // Every registry output goes through ADOEncodeString. The group GUID list and
                // hierarchy files are written as plain text.
                strGUID = m_tools.ADOEncodeString(strGUID);

                strEMAIL = m_tools.ADOEncodeString(strEMAIL);

                strSAMAccountName = m_tools.ADOEncodeString(strSAMAccountName);
                strDisplayName = m_tools.ADOEncodeString(strDisplayName);
                strDescription = m_tools.ADOEncodeString(strDescription);
                strSurname = m_tools.ADOEncodeString(strSurname);
                strGivenName = m_tools.ADOEncodeString(strGivenName);
                strPhone = m_tools.ADOEncodeString(strPhone);
                


                // The account name is stored under OutputInfo.
                SetInputStringAll("OutputGUID", strGUID);
                SetInputStringAll("OutputEmail", strEMAIL);
                SetInputStringAll("OutputInfo", strSAMAccountName);
                SetInputStringAll("OutputDisplayName", strDisplayName);
                SetInputStringAll("OutputLastName", strSurname);
                SetInputStringAll("OutputFirstName", strGivenName);
                SetInputStringAll("OutputPhone", strPhone);

                SetInputStringAll("OutputDescription", strDescription);


                // GetTempPath ends with a separator, so the names below become files directly in
                // the user's temp folder.
                string strTempPath = System.IO.Path.GetTempPath();

                // The group GUID list is written in every case, in UTF-16; the hierarchy files use
                // WriteAllText's default UTF-8 encoding.
                System.IO.File.WriteAllText(strTempPath + "OutputGuidGroupList", strGuidGroupList, Encoding.Unicode);

                if (nADRequest == ADRequest.Hierarchy || nADRequest == ADRequest.Both)
                {
                    System.IO.File.WriteAllText(strTempPath + "OutputGroupsMembers", strOutputGroupsMembers);
                    System.IO.File.WriteAllText(strTempPath + "OutputGroupsManagers", strOutputGroupsManagers);
                    System.IO.File.WriteAllText(strTempPath + "OutputGroupsUsers", strOutputGroupsUsers);
                }

                // The message is sent after every write, so the values and files are already in
                // place when the window handles message 5024.
                int iHWND = Convert.ToInt32(strRiskyProjectHWND);
                if (iHWND != 0)
                    SendMessage(new IntPtr(iHWND), 5024, new IntPtr(0), new IntPtr(0));

            }
        }

        //=================================================================================================
        // Function Name: SetInputString
        //=================================================================================================
        static void SetInputString(string strInputRegistry, string strKey, string strInputValue)
        {
            // CreateSubKey opens the key, or creates it if missing, with write access. The value
            // is stored as a string and the key is closed.
            RegistryKey resultKey = Registry.CurrentUser.CreateSubKey(strInputRegistry);

            if (resultKey != null)
            {
                resultKey.SetValue(strKey, strInputValue);
                resultKey.Close();
            }

        }

        //=================================================================================================
        // Function Name: SetInputStringProf
        //=================================================================================================
        static void SetInputStringProf(string strKey, string strInputValue)
        {
            const string fileAssnKey = @"Software\Cydetra\RiskyProject Pro 7\Settings";
            SetInputString(fileAssnKey, strKey, strInputValue);
        }

        //=================================================================================================
        // Function Name: SetInputStringLite
        //=================================================================================================
        static void SetInputStringLite(string strKey, string strInputValue)
        {
            const string fileAssnKey = @"Software\Cydetra\RiskyProject Lite 7\Settings";
            SetInputString(fileAssnKey, strKey, strInputValue);
        }


        //=================================================================================================
        // Function Name: SetInputStringRiskRegister
        //=================================================================================================
        static void SetInputStringRiskRegister(string strKey, string strInputValue)
        {
            const string fileAssnKey = @"Software\Cydetra\RiskyProject Risk Register 7\Settings";
            SetInputString(fileAssnKey, strKey, strInputValue);
        }

        //=================================================================================================
        // Function Name: SetInputStringAll
        //=================================================================================================
        static void SetInputStringAll(string strKey, string strInputValue)
        {
            // Standard uses the Lite key; RiskRegister, and any value not listed, uses the Risk
            // Register key.
            if(m_nVersion == RiskyProjectVersion.Prof)
                SetInputStringProf(strKey, strInputValue);
            else if (m_nVersion == RiskyProjectVersion.Standard)
                SetInputStringLite(strKey, strInputValue);
            else
                SetInputStringRiskRegister(strKey, strInputValue);
        }

        //=================================================================================================
        // Function Name: GetRiskyProjectHWNDAll
        //=================================================================================================
        static string GetRiskyProjectHWNDAll(ref string strDomain, ref ADRequest nADRequest)
        {
            // Uses the same edition routing as SetInputStringAll, so the request is read from the
            // same key the outputs go to.
            if (m_nVersion == RiskyProjectVersion.Prof)
                return GetRiskyProjectProfessionalHWND(ref strDomain, ref nADRequest);
            else if (m_nVersion == RiskyProjectVersion.Standard)
                return GetRiskyProjectLiteHWND(ref strDomain, ref nADRequest);
            else
                return GetRiskyProjectRiskRegisterHWND(ref strDomain, ref nADRequest);
        }

        //=================================================================================================
        // Function Name: GetRiskyProjectProfessionalHWND
        //=================================================================================================
        static string GetRiskyProjectProfessionalHWND(ref string strDomain, ref ADRequest nADRequest)
        {
            const string fileAssnKey = @"Software\Cydetra\RiskyProject Pro 7\Settings";
            return GetRiskyProjectHWND(fileAssnKey, ref strDomain, ref nADRequest);
        }

        //=================================================================================================
        // Function Name: GetRiskyProjectLiteHWND
        //=================================================================================================
        static string GetRiskyProjectLiteHWND(ref string strDomain, ref ADRequest nADRequest)
        {
            const string fileAssnKey = @"Software\Cydetra\RiskyProject Lite 7\Settings";
            return GetRiskyProjectHWND(fileAssnKey, ref strDomain, ref nADRequest);
        }

        //=================================================================================================
        // Function Name: GetRiskyProjectRiskRegisterHWND
        //=================================================================================================
        static string GetRiskyProjectRiskRegisterHWND(ref string strDomain, ref ADRequest nADRequest)
        {
            const string fileAssnKey = @"Software\Cydetra\RiskyProject Risk Register 7\Settings";
            return GetRiskyProjectHWND(fileAssnKey, ref strDomain, ref nADRequest);
        }

        //=================================================================================================
        // Function Name: GetRiskyProjectHWND
        //=================================================================================================
        static string GetRiskyProjectHWND(string fileAssnKey, ref string strDomain, ref ADRequest nADRequest)
        {
            string strHWND = "";
            // Opened writable because each value is cleared after it is read, so a request is
            // consumed once. A missing key gives an empty handle, an empty domain and UserAccess.
            RegistryKey resultKey = Registry.CurrentUser.OpenSubKey(fileAssnKey, true);

            if (resultKey != null)
            {
                if (resultKey.GetValue("SavePathHWND") != null)
                {
                    strHWND = resultKey.GetValue("SavePathHWND").ToString();
                }
                else
                {
                    strHWND = "";
                }
                // Cleared even when it was absent, which creates an empty value.
                resultKey.SetValue("SavePathHWND", "");
                resultKey.Close();
            }
            else
            {
                strHWND = "";
            }

            // The key is reopened for each value, and each block sets its own default
            // independently.
            RegistryKey resultKey1 = Registry.CurrentUser.OpenSubKey(fileAssnKey, true);

            if (resultKey1 != null)
            {
                try
                {
                    if (resultKey1.GetValue("SavePathDomain") != null)
                    {
                        strDomain = resultKey1.GetValue("SavePathDomain").ToString();
                        // The value is stored encoded. A value shorter than the 31-character
                        // prefix throws in ADODecodeString, and the catch sets an empty domain.
                        strDomain = m_tools.ADODecodeString(strDomain);
                    }
                    else
                    {
                        strDomain = "";
                    }
                }
                catch
                {
                    strDomain = "";
                }


                resultKey1.SetValue("SavePathDomain", "");
                resultKey1.Close();
            }
            else
            {
                strDomain = "";
            }
            RegistryKey resultKey2 = Registry.CurrentUser.OpenSubKey(fileAssnKey, true);

            if (resultKey2 != null)
            {
                try
                {
                    if (resultKey2.GetValue("SaveADRequest") != null)
                    {
                        string strInt = resultKey2.GetValue("SaveADRequest").ToString();
                        // Any other text, including the empty string a previous run leaves behind,
                        // means UserAccess.
                        if (strInt == "1")
                            nADRequest = ADRequest.Hierarchy;
                        else if (strInt == "2")
                            nADRequest = ADRequest.Both;
                        else
                            nADRequest = ADRequest.UserAccess;

                    }
                    else
                    {
                        nADRequest = ADRequest.UserAccess;
                    }
                }
                catch
                {
                    nADRequest = ADRequest.UserAccess;
                }


                resultKey2.SetValue("SaveADRequest", "");
                resultKey2.Close();
            }
            else
            {
                nADRequest = ADRequest.UserAccess;
            }

            // Returns the handle as text, or empty when absent; Main converts it with
            // Convert.ToInt32.
            return strHWND;
        }
    }
}

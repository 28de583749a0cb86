/*
 * Collects directory data for a domain in two passes and keeps it in static lists that the getters
 * hand out. GetFullList first searches every user under the domain root and builds one tagged text
 * line per user. It then searches every group and organizational unit, adds a tagged line for each
 * to the same list, records group-to-manager GUID pairs, and calls GetUsersInGroup to record each
 * container's member GUIDs. GUIDs are formatted by RiskyProjectAVTools.GetGuidString, and managers
 * are turned from distinguished names into GUIDs by binding to them. GetFullList must run before
 * GetListOfMembers or GetListOfManagers return anything but null.
 */
using System;
using System.Collections;
using System.DirectoryServices;

namespace RiskyProjectAV
{
    /// <summary>
    /// Class GetGroupMembers
    /// </summary>
    class GetGroupMembers
    {
        /// <summary>
        /// Holds one tagged line per user, group and organizational unit, in search order: all
        /// users first, then the containers. GetFullList assigns a new list on each call, so a list
        /// returned earlier is left as it was.
        /// </summary>
        static ArrayList m_listGroupsUsers = null;
        /// <summary>
        /// One line per group or OU: its GUID, then each member's GUID, each followed by a comma.
        /// It is filled by the static GetUsersInGroup, which is why these fields are static.
        /// </summary>
        static ArrayList m_listGroupsMembers = null;
        /// <summary>
        /// One entry per container whose managedBy value resolves to a GUID, in the form
        /// 'containerGuid,managerGuid' with no trailing comma.
        /// </summary>
        static ArrayList m_listGroupsManagers = null;
        static RiskyProjectAVTools m_tools = new RiskyProjectAVTools();

        /// <summary>
        /// Returns the member lines from the last GetFullList call, or null if it has not run yet.
        /// </summary>
        public ArrayList GetListOfMembers()
        {
            return m_listGroupsMembers;
        }

        //=================================================================================================
        // Function Name: GetListOfManagers
        //=================================================================================================
        public ArrayList GetListOfManagers()
        {
            // Returns the manager pairs from the last GetFullList call, or null before the first
            // call.
            return m_listGroupsManagers;
        }

        //=================================================================================================
        // Function Name: GetFullList
        //=================================================================================================
        public ArrayList GetFullList(string strDomain)
        {
            // The members list must exist before the group loop, because GetUsersInGroup adds to
            // it.
            m_listGroupsUsers = new ArrayList();
            m_listGroupsMembers = new ArrayList();
            m_listGroupsManagers = new ArrayList();
            // strDomain is the LDAP search root for both passes.
            DirectorySearcher usersSearcher = new DirectorySearcher(new DirectoryEntry(strDomain));

            // Users only: a contact is a person too, but has no samaccountname.
            usersSearcher.Filter = string.Format("(objectClass={0})",
                "user");
            // Only the listed attributes come back in each SearchResult, so an attribute read
            // below must also be added here.
            usersSearcher.PropertiesToLoad.Add("distinguishedName");
            usersSearcher.PropertiesToLoad.Add("objectGUID");
            usersSearcher.PropertiesToLoad.Add("description");
            usersSearcher.PropertiesToLoad.Add("givenname");
            usersSearcher.PropertiesToLoad.Add("samaccountname");
            usersSearcher.PropertiesToLoad.Add("sn");
            usersSearcher.PropertiesToLoad.Add("telephoneNumber");
            usersSearcher.PropertiesToLoad.Add("mail");
            usersSearcher.PropertiesToLoad.Add("displayName");
            usersSearcher.PropertiesToLoad.Add("streetAddress");
            usersSearcher.PropertiesToLoad.Add("postalCode");
            usersSearcher.PropertiesToLoad.Add("st");
            usersSearcher.PropertiesToLoad.Add("co");
            usersSearcher.PropertiesToLoad.Add("homephone");
            usersSearcher.PropertiesToLoad.Add("mobile");
            usersSearcher.PropertiesToLoad.Add("l");
            usersSearcher.PropertiesToLoad.Add("manager");

            // Subtree reaches users inside nested OUs, not just the root's direct children.
            usersSearcher.SearchScope = SearchScope.Subtree;

            using (SearchResultCollection usersResults = usersSearcher.FindAll())
            {
                foreach (SearchResult queryResult in usersResults)
                {
                    // distinguishedName, samaccountname and objectGUID are read without a guard; every
                    // user has them.
                    string dn = queryResult.Properties["distinguishedName"][0].ToString();
                    string strLogin = queryResult.Properties["samaccountname"][0].ToString();
                    byte[] guid = (byte[])queryResult.Properties["objectGUID"][0];
                    string theGUID = m_tools.GetGuidString(guid);

                    // Optional attributes: a user without the attribute has an empty value
                    // collection, so indexing [0] throws, the catch swallows it and the field
                    // stays empty. The same pattern repeats for each field below.
                    string strDescription = "";
                    try
                    {
                        strDescription = queryResult.Properties["description"][0].ToString();
                    }
                    catch
                    { }

                    string strLastName = "";
                    try
                    {
                        strLastName = queryResult.Properties["sn"][0].ToString();
                    }
                    catch
                    { }
                    string strFirstName = "";
                    try
                    {
                        strFirstName = queryResult.Properties["givenname"][0].ToString();
                    }
                    catch
                    { }
                    string strDisplayName = "";
                    try
                    {
                        strDisplayName = queryResult.Properties["displayName"][0].ToString();
                    }
                    catch
                    { }
                    string strPhone = "";
                    try
                    {
                        strPhone = queryResult.Properties["telephoneNumber"][0].ToString();
                    }
                    catch
                    { }
                    string strMail = "";
                    try
                    {
                        strMail = queryResult.Properties["mail"][0].ToString();
                    }
                    catch
                    { }
                    string strUserCountry = "";
                    try
                    {
                        strUserCountry = queryResult.Properties["co"][0].ToString();
                    }
                    catch
                    { }
                    string strUserRegion = "";
                    try
                    {
                        strUserRegion = queryResult.Properties["st"][0].ToString();
                    }
                    catch
                    { }
                    string strUserPostalCode = "";
                    try
                    {
                        strUserPostalCode = queryResult.Properties["postalCode"][0].ToString();
                    }
                    catch
                    { }
                    string strUserStreet = "";
                    try
                    {
                        strUserStreet = queryResult.Properties["streetAddress"][0].ToString();
                    }
                    catch
                    { }
                    string strUserCity = "";
                    try
                    {
                        strUserCity = queryResult.Properties["l"][0].ToString();
                    }
                    catch
                    { }

                    string strUserMobilePhone = "";
                    try
                    {
                        strUserMobilePhone = queryResult.Properties["mobile"][0].ToString();
                    }
                    catch
                    { }
                    string strUserHomePhone = "";
                    try
                    {
                        strUserHomePhone = queryResult.Properties["homephone"][0].ToString();
                    }
                    catch
                    { }

                    // manager holds the manager's distinguished name, not a GUID.
                    string strUserManager = "";
                    try
                    {
                        strUserManager = queryResult.Properties["manager"][0].ToString();
                    }
                    catch
                    { }

                    // Returns an empty string when there is no manager. The bind this needs is
                    // outside any try, so a manager DN that cannot be bound ends GetFullList with
                    // an exception.
                    string strUserManagerGuid = GetGuidFromDistinguishedName(strUserManager);

                    // Each user line is a series of 'TAG=value,' pairs in a fixed order that ends
                    // with the raw distinguished name, e.g.
                    // 'SAM=login,GUID={...},DE=,SN=...,HP=,CN=...,DC=...'. Values pass through
                    // ReplaceKeyword so they cannot contain a tag or a DN prefix. The trailing DN
                    // is not rewritten and keeps its own CN=, OU= and DC= parts.
                    m_listGroupsUsers.Add("SAM=" + ReplaceKeyword(strLogin) +  ",GUID=" + theGUID + ",DE=" + ReplaceKeyword(strDescription) +
                        ",SN=" + ReplaceKeyword(strLastName) + ",GN=" + ReplaceKeyword(strFirstName) +
                        ",PH=" + ReplaceKeyword(strPhone) + ",MA=" + ReplaceKeyword(strMail) + ",DN=" + ReplaceKeyword(strDisplayName) +
                        ",MG=" + ReplaceKeyword(strUserManagerGuid) +
                        ",CO=" + ReplaceKeyword(strUserCountry) + ",ST=" + ReplaceKeyword(strUserRegion) + ",PC=" + ReplaceKeyword(strUserPostalCode) +
                        ",SA=" + ReplaceKeyword(strUserStreet) + ",CI=" + ReplaceKeyword(strUserCity) + ",MP=" + ReplaceKeyword(strUserMobilePhone) + ",HP=" + ReplaceKeyword(strUserHomePhone) + ","
                        + dn);
                }
            }

            // Second pass: groups and organizational units, which feed all three lists.
            DirectorySearcher groupsSearcher = new DirectorySearcher(new DirectoryEntry(strDomain));

            groupsSearcher.Filter = "(|(objectCategory=group)(objectCategory=organizationalUnit))";
            groupsSearcher.PropertiesToLoad.Add("distinguishedName");
            groupsSearcher.PropertiesToLoad.Add("objectGUID");
            groupsSearcher.PropertiesToLoad.Add("description");
            groupsSearcher.PropertiesToLoad.Add("managedBy");
            groupsSearcher.PropertiesToLoad.Add("street");
            groupsSearcher.PropertiesToLoad.Add("postalCode");
            groupsSearcher.PropertiesToLoad.Add("st");
            groupsSearcher.PropertiesToLoad.Add("co");
            groupsSearcher.PropertiesToLoad.Add("l");
            groupsSearcher.SearchScope = SearchScope.Subtree;

            try
            {
                using (SearchResultCollection groupsResults = groupsSearcher.FindAll())
                {
                    foreach (SearchResult queryResult in groupsResults)
                    {
                        // dn, objectGUID and managedBy are read from the bound entry, and the
                        // other attributes from the search result. The entry is disposed after
                        // each object.
                        using (DirectoryEntry groupsDirectoryEntry = queryResult.GetDirectoryEntry())
                        {
                            string dn = groupsDirectoryEntry.Properties["distinguishedName"].Value.ToString();

                            byte[] guid = (byte[])groupsDirectoryEntry.Properties["objectGUID"][0];
                            string theGUID = m_tools.GetGuidString(guid);
                            // As in the user pass, a missing attribute leaves an empty string.
                            string strDescription = "";
                            try
                            {
                                strDescription = queryResult.Properties["description"][0].ToString();
                            }
                            catch
                            { }
                            string strCountry = "";
                            try
                            {
                                strCountry = queryResult.Properties["co"][0].ToString();
                            }
                            catch
                            { }
                            string strState = "";
                            try
                            {
                                strState = queryResult.Properties["st"][0].ToString();
                            }
                            catch
                            { }
                            string strPostalCode = "";
                            try
                            {
                                strPostalCode = queryResult.Properties["postalCode"][0].ToString();
                            }
                            catch
                            { }
                            string strStreet = "";
                            try
                            {
                                // Containers use the street attribute where users use
                                // streetAddress; both end up under the SA tag.
                                strStreet = queryResult.Properties["street"][0].ToString();
                            }
                            catch
                            { }
                            string strCity = "";
                            try
                            {
                                strCity = queryResult.Properties["l"][0].ToString();
                            }
                            catch
                            { }
                    
                            // Container lines have no SAM, SN, GN, phone, mail or manager tags and
                            // otherwise follow the user format, ending with the raw DN. They go
                            // into the same list after all user lines.
                            m_listGroupsUsers.Add("GUID=" + theGUID + ",DE=" + ReplaceKeyword(strDescription) + ",CO=" +
                                ReplaceKeyword(strCountry) + ",ST=" + ReplaceKeyword(strState) + ",PC=" + ReplaceKeyword(strPostalCode) +
                                ",SA=" + ReplaceKeyword(strStreet) + ",CI=" + ReplaceKeyword(strCity) + "," + dn);


                            // managedBy is optional. When it is absent, the catch keeps the empty
                            // string, GetGuidFromDistinguishedName returns an empty string and no
                            // pair is added.
                            string strManageByUser = "";
                            try
                            {
                                strManageByUser = groupsDirectoryEntry.Properties["managedBy"].Value.ToString();
                            }
                            catch
                            { }
                            string strGuidManageByUser = GetGuidFromDistinguishedName(strManageByUser);

                            if (strGuidManageByUser != "")
                                m_listGroupsManagers.Add(theGUID + "," + strGuidManageByUser);


                            // Runs one member search per container. An organizational unit never
                            // appears in any object's memberOf, so its recorded line is just
                            // 'ouGuid,', which Main drops.
                            GetUsersInGroup(strDomain, dn, theGUID);
                        }

                    }
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            // The list holds the user lines followed by the container lines; member and manager
            // lists are read through the getters.
            return m_listGroupsUsers;

        }

        //=================================================================================================
        // Function Name: GetGuidFromDistinguishedName
        //=================================================================================================
        public string GetGuidFromDistinguishedName(string strName)
        {
            // Turns a distinguished name into a braced GUID string by binding to it. An empty name
            // returns an empty string without touching the directory.
            string strResult = "";
            if (strName != "")
            {
                using (DirectoryEntry d = new DirectoryEntry("LDAP://" + strName))
                {
                    // DirectoryEntry.Guid produces the same byte layout as a searched objectGUID
                    // value, so both paths give the same string for the same object.
                    byte[] guid = d.Guid.ToByteArray();
                    strResult = m_tools.GetGuidString(guid);
                }
            }

            return strResult;
        }

        //=================================================================================================
        // Function Name: ReplaceKeyword
        //=================================================================================================
        static string ReplaceKeyword(string str)
        {
            // Rewrites every tag used in the lines, and the DN prefixes OU=, DC= and CN=, from
            // 'XX=' to 'XX-'. For example, a description 'see CN=Ops' becomes 'see CN-Ops'.
            // Matching is case-sensitive, so 'cn=' is left unchanged.
            str = str.Replace("SAM=", "SAM-");
            str = str.Replace("GUID=", "GUID-");
            str = str.Replace("SN=", "SN-");
            str = str.Replace("GN=", "GN-");
            str = str.Replace("PH=", "PH-");
            str = str.Replace("MA=", "MA-");
            str = str.Replace("DN=", "DN-");
            str = str.Replace("DE=", "DE-");
            str = str.Replace("MG=", "MG-");
            str = str.Replace("CO=", "CO-");
            str = str.Replace("ST=", "ST-");
            str = str.Replace("PC=", "PC-");
            str = str.Replace("SA=", "SA-");
            str = str.Replace("CI=", "CI-");
            str = str.Replace("MP=", "MP-");
            str = str.Replace("HP=", "HP-");

            str = str.Replace("OU=", "OU-");
            str = str.Replace("DC=", "DC-");
            str = str.Replace("CN=", "CN-");
            return str;
        }

        //=================================================================================================
        // Function Name: EscapeLdapFilterValue
        //=================================================================================================
        static string EscapeLdapFilterValue(string str)
        {
            // Escapes characters that are special in an LDAP filter value as a backslash and two
            // hex digits. Null or empty input is returned as is.
            if (string.IsNullOrEmpty(str))
                return str;
            // The backslash must go first; escaping it later would also escape the backslashes the
            // other replacements add. For example, 'A(B)' becomes 'A\28B\29' and not
            // 'A\5c28B\5c29'.
            str = str.Replace("\\", "\\5c");
            str = str.Replace("*", "\\2a");
            str = str.Replace("(", "\\28");
            str = str.Replace(")", "\\29");
            str = str.Replace("\0", "\\00");
            return str;
        }

        //=================================================================================================
        // Function Name: GetUsersInGroup
        //=================================================================================================
        static void GetUsersInGroup(string strDomain, string strGroupDN, string strParentGuid)
        {

            // The domain is the search root; the group's DN goes into the filter.
            DirectorySearcher usersSearcher = new DirectorySearcher(new DirectoryEntry(strDomain));

            // Matches direct members only, because memberOf lists the groups an object belongs to
            // directly. For the group DN 'CN=Team (A),DC=x' the filter becomes
            // '(&(memberOf=CN=Team \28A\29,DC=x)(objectClass=person))'.
            usersSearcher.Filter = String.Format(
                  "(&(memberOf={0})(objectClass=person))",
                  EscapeLdapFilterValue(strGroupDN));
            usersSearcher.PropertiesToLoad.Add("objectGUID");
            // The line starts with the container's GUID, and each member adds its GUID and a
            // comma, so N members give N+1 commas.
            string strGroupMembers = strParentGuid + ",";
            using (SearchResultCollection usersResults = usersSearcher.FindAll())
            {
                foreach (SearchResult queryResult in usersResults)
                {
                    byte[] guid = (byte[])queryResult.Properties["objectGUID"][0];
                    string theGUID = m_tools.GetGuidString(guid);

                    strGroupMembers = strGroupMembers + theGUID + ",";
                }
            }
            // The line is added even with no members; Main filters those out by comma count.
            m_listGroupsMembers.Add(strGroupMembers);

        }
    }
}

/*
 * Runs RiskyProjectAV.exe under mono against an LDIF directory listing and checks what it writes
 * back. Each test stores a request in one product's Settings key through Request, starts the
 * program through Run, then reads the encoded registry values and temp files it wrote. TestBase
 * puts the registry values back and deletes the output files after each test, and runs the tests
 * one at a time.
 */
using System;
using System.IO;
using System.Text;
using RiskyProjectAV;
using Xunit;

namespace Tests
{
    // RiskyProjectAV runs as its caller starts it, after a request is written to the registry.
    public class RiskyProjectAVTests : TestBase
    {
        /// <summary>
        /// Used to build expected values and registry inputs with the program's own encode, decode
        /// and GUID-formatting code.
        /// </summary>
        static readonly RiskyProjectAVTools m_tools = new RiskyProjectAVTools();

        /// <summary>
        /// Sixteen bytes whose first byte tells the directory objects apart; for example, Bytes(3)
        /// starts {3,1,2,...} and is the objectGUID of group Team.
        /// </summary>
        static byte[] Bytes(int n) => new byte[] { (byte)n, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };

        /// <summary>
        /// Formats the same bytes that the LDIF carries as objectGUID, so the expected strings
        /// match whatever format the program writes.
        /// </summary>
        static string Guid(int n) => m_tools.GetGuidString(Bytes(n));

        // The login user (managed by boss) in group Team; group Empty has no person and no manager. A
        // contact (a person without a login) and a user and group of another domain are not listed.
        static readonly string m_ldif = string.Join("\n",
            "dn: CN=Me,DC=test,DC=org", "objectClass: person", "objectClass: user", "objectCategory: person", "cn: Me",
            "sAMAccountName: " + Environment.UserName, "objectGUID:: " + Convert.ToBase64String(Bytes(1)),
            "mail: me@test.org", "givenName: My", "sn: Self", "description: Lead SN=x, DC=y",
            "manager: CN=Boss,DC=test,DC=org", "",
            "dn: CN=Boss,DC=test,DC=org", "objectClass: person", "objectClass: user", "objectCategory: person", "cn: Boss",
            "sAMAccountName: boss", "objectGUID:: " + Convert.ToBase64String(Bytes(2)), "",
            "dn: CN=Supplier,DC=test,DC=org", "objectClass: person", "objectClass: contact", "objectCategory: person", "cn: Supplier",
            "objectGUID:: " + Convert.ToBase64String(Bytes(5)), "",
            "dn: CN=Stranger,DC=other,DC=org", "objectClass: person", "objectClass: user", "objectCategory: person", "cn: Stranger",
            "sAMAccountName: stranger", "objectGUID:: " + Convert.ToBase64String(Bytes(6)), "",
            "dn: CN=Others,DC=other,DC=org", "objectClass: group", "objectCategory: group", "cn: Others",
            "objectGUID:: " + Convert.ToBase64String(Bytes(7)), "",
            "dn: CN=Team,DC=test,DC=org", "objectClass: group", "objectCategory: group", "cn: Team",
            "objectGUID:: " + Convert.ToBase64String(Bytes(3)), "managedBy: CN=Boss,DC=test,DC=org",
            "member: CN=Me,DC=test,DC=org", "",
            "dn: CN=Empty,DC=test,DC=org", "objectClass: group", "objectCategory: group", "cn: Empty",
            "objectGUID:: " + Convert.ToBase64String(Bytes(4)), "");

        void Request(string strProduct, string strRequest, string strDomain)
        {
            Set(strProduct, "SavePathHWND", "0");
            // The domain is stored ADO-encoded, while the request value is stored as it is.
            Set(strProduct, "SavePathDomain", m_tools.ADOEncodeString(strDomain));
            Set(strProduct, "SaveADRequest", strRequest);
        }

        void Run(string strArgument, string strLdif)
        {
            // Waits up to 60000 ms, so a program that hangs fails the test; Dispose still kills it
            // afterwards.
            Assert.True(Start("RiskyProjectAV.exe", strArgument, strLdif).WaitForExit(60000));
        }

        [Fact]
        public void UserAccessAnswersInTheProKeyForArgument1()
        {
            Request("Pro", "0", "test.org");
            Run("1", m_ldif);

            // Each output value is ADO-encoded and is decoded before it is compared.
            Assert.Equal(Guid(1), m_tools.ADODecodeString(Get("Pro", "OutputGUID")));
            Assert.Equal("me@test.org", m_tools.ADODecodeString(Get("Pro", "OutputEmail")));
            // OutputInfo carries the login's sAMAccountName.
            Assert.Equal(Environment.UserName, m_tools.ADODecodeString(Get("Pro", "OutputInfo")));
            Assert.Equal("Self", m_tools.ADODecodeString(Get("Pro", "OutputLastName")));
            Assert.Equal("My", m_tools.ADODecodeString(Get("Pro", "OutputFirstName")));
            // The LDIF gives Me no phone, so the phone output decodes to an empty string.
            Assert.Equal("", m_tools.ADODecodeString(Get("Pro", "OutputPhone")));
            // The request is cleared, so it is not answered twice.
            Assert.Equal("", Get("Pro", "SavePathHWND"));
            Assert.Equal("", Get("Pro", "SaveADRequest"));
            // This file is read as UTF-16, and each GUID is followed by a comma. Me belongs only
            // to Team, so the file holds exactly one entry.
            Assert.Equal(Guid(3) + ",", File.ReadAllText(TempPath("OutputGuidGroupList"), Encoding.Unicode));
            // The answer goes only to the key that was requested.
            Assert.Null(Get("Lite", "OutputGUID"));
        }

        [Fact]
        public void HierarchyListsMembersManagersAndUsersForArgument0()
        {
            Request("Lite", "1", "test.org");
            Run("0", m_ldif);

            Assert.Equal(Guid(1), m_tools.ADODecodeString(Get("Lite", "OutputGUID")));
            // Empty has no person member and no manager, so it is in neither list.
            Assert.Equal(Guid(3) + "," + Guid(1) + ",\n", File.ReadAllText(TempPath("OutputGroupsMembers")));
            // One line per managed group: the group GUID, then the GUID of the managedBy entry,
            // which resolves to Boss as Guid(2).
            Assert.Equal(Guid(3) + "," + Guid(2) + "\n", File.ReadAllText(TempPath("OutputGroupsManagers")));
            // Every line ends in '\n', so Split leaves a trailing empty entry, which is checked at
            // the last index. The order is Me, Boss, Team, Empty; the contact and the other
            // domain's entries are absent.
            string[] users = File.ReadAllText(TempPath("OutputGroupsUsers")).Split('\n');
            // Keywords inside values are defused; the DN goes last as it is.
            Assert.Equal("SAM=" + Environment.UserName + ",GUID=" + Guid(1) + ",DE=Lead SN-x, DC-y,SN=Self,GN=My,PH=,MA=me@test.org,DN=,MG=" + Guid(2) +
                ",CO=,ST=,PC=,SA=,CI=,MP=,HP=,CN=Me,DC=test,DC=org", users[0]);
            Assert.StartsWith("SAM=boss,GUID=" + Guid(2), users[1]);
            // Group lines carry fewer fields than user lines and still end with the DN.
            Assert.Equal("GUID=" + Guid(3) + ",DE=,CO=,ST=,PC=,SA=,CI=,CN=Team,DC=test,DC=org", users[2]);
            Assert.StartsWith("GUID=" + Guid(4), users[3]);
            Assert.Equal("", users[4]);
        }

        [Fact]
        public void UnknownUserGetsOnlyTheGuidPrefixAndNoRequestGetsNothing()
        {
            Set("Risk Register", "OutputEmail", "earlier");
            Request("Risk Register", "2", "test.org");
            // No entry's sAMAccountName matches the login user any more, so the lookup finds
            // nobody.
            Run("2", m_ldif.Replace("sAMAccountName: " + Environment.UserName, "sAMAccountName: someone"));

            string strGuid = Get("Risk Register", "OutputGUID");
            // The program still writes a 31-character GUID value even though it found no user.
            Assert.Equal(31, strGuid.Length);
            // The earlier value survives because no user fields are written when no user matches.
            Assert.Equal("earlier", Get("Risk Register", "OutputEmail"));

            // Without a waiting request nothing is written.
            Set("Risk Register", "OutputGUID", "earlier");
            // The first run cleared the request, so this run finds nothing waiting.
            Run("2", m_ldif);
            Assert.Equal("earlier", Get("Risk Register", "OutputGUID"));
        }
    }
}

/*
 * Helpers shared by the other classes: a reversible character shift behind a random 31-character
 * prefix, conversion of a dotted domain to an LDAP path, and a GUID formatter that follows byte
 * order.
 */
using System;

namespace RiskyProjectAV
{
    /// <summary>
    /// Class Tools
    /// </summary>
    class RiskyProjectAVTools
    {
        /// <summary>
        /// Shared by all instances; it supplies the prefix characters.
        /// </summary>
        static Random m_autoRand = new Random();

        public string ADODecodeString(string strResult1)
        {
            // Drops the 31-character prefix and undoes the shift: even positions minus 2, odd
            // positions plus 2. Input shorter than 31 characters throws.
            string strConnectionField = strResult1.Substring(31);
            string strConnectionString = "";
            for (int i = 0; i < strConnectionField.Length; i++)
            {
                char cChar = strConnectionField[i];
                if (i % 2 == 0)
                {
                    strConnectionString = strConnectionString + ((char)(cChar - 2)).ToString();
                }
                else
                {
                    strConnectionString = strConnectionString + ((char)(cChar + 2)).ToString();
                }
            }
            return strConnectionString;
        }

        public string ADOEncodeString(string strConnectionString)
        {
            string strConnectionField = "";
            try
            {
                // Shifts even positions up by 2 and odd positions down by 2, so 'ab' becomes 'c`'.
                // Null throws inside the try, giving the same output as empty.
                if (strConnectionString != "")
                {
                    for (int i = 0; i < strConnectionString.Length; i++)
                    {
                        char cChar = strConnectionString[i];
                        if (i % 2 == 0)
                        {
                            strConnectionField = strConnectionField + ((char)(cChar + 2)).ToString();
                        }
                        else
                        {
                            strConnectionField = strConnectionField + ((char)(cChar - 2)).ToString();
                        }
                    }
                }
            }
            catch
            {

            }
            string strResult1 = "";
            for (int i = 0; i < 31; i++)
            {
                double dRand = m_autoRand.NextDouble();
                // 33 + (int)(93 × [0,1)) gives codes 33 to 125, which are printable ASCII.
                int iRand = 33 + (int)(93 * dRand);
                strResult1 = strResult1 + ((char)iRand).ToString();
            }
            return strResult1 + strConnectionField;
        }

        public string GetDomainString(string strDomain)
        {
            strDomain = strDomain.Replace(".", ",DC=");
            strDomain = "LDAP://DC=" + strDomain;
            return strDomain;
        }

        public string GetGuidString(byte[] bArr)
        {
            string strResult = "";
            // Writes the bytes as hex pairs in array order, inserts dashes after hex digits 8, 12,
            // 16 and 20 (counter 7, 11, 15, 19), and adds braces. Sixteen bytes give
            // '{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}'. The first three groups keep array byte
            // order, unlike Guid.ToString.
            foreach (byte b in bArr)
                strResult += b.ToString("x2");

            int iSymbolCount = 0;
            string strGuid = "";
            foreach (char cChar in strResult)
            {
                strGuid += cChar.ToString();
                switch (iSymbolCount)
                {
                    case 7:
                    case 11:
                    case 15:
                    case 19:
                        strGuid += "-";
                        break;
                }
                iSymbolCount++;
            }
            strGuid = "{" + strGuid + "}";
            return strGuid;
        }
    }
}

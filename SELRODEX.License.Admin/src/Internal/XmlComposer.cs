/*
 * Serializes access restrictions and session ids into XML fragment text, writing one element per
 * item, each on its own line. Values are escaped with SecurityElement.Escape, so characters such
 * as < and & become entities. A null collection yields an empty string, the same as an empty
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SELRODEX.License.Admin.Internal
{
    internal class XmlComposer
    {
        public static string ComposeXmlFrom(IEnumerable<AccessRestriction> restrictions)
        {
            if (restrictions == null) return string.Empty;
            StringBuilder xmlBuilder = new StringBuilder();
            string strOut;
            foreach (var perRestriction in restrictions)
            {
                strOut = string.Format("<access_restriction>{0}={1}</access_restriction>",
                    perRestriction.IsAllowed ? "allow" : "deny", System.Security.SecurityElement.Escape(perRestriction.ComputerNameOrAddress.Trim()));
                xmlBuilder.AppendLine(strOut);
            }
            return xmlBuilder.ToString();
        }



        public static string ComposeXmlFrom(IEnumerable<WorkstationSession> sessions)
        {
            if (sessions == null) return string.Empty;
            StringBuilder xmlBuilder = new StringBuilder();
            string strOut;
            foreach (var perSession in sessions)
            {
                // The session id is escaped but, unlike a restriction's name, not trimmed.
                strOut = string.Format("<sessionid>{0}</sessionid>", System.Security.SecurityElement.Escape(perSession.SessionId));
                xmlBuilder.AppendLine(strOut);
            }
            return xmlBuilder.ToString();
        }
    }
}

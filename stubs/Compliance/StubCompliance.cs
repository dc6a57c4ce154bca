// Stand-in for the compliance service, which cannot be had here: it knows the users of the
// ComplianceUsers setting ("name:password;...") and nothing else.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Security;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.Compliance
{
    public class StubCompliance : ICompliance, IComplianceLight
    {
        private const int ErrorLogonFailure = 1326;

        private Dictionary<string, string> m_users = new Dictionary<string, string>();
        private bool m_logonRequired;
        private string m_userName;

        public StubCompliance(AppCommandContext context)
        {
        }

        public bool LogonRequired
        {
            get { return m_logonRequired; }
        }

        public string UserName
        {
            get { return m_userName; }
        }

        public void InitConfiguration()
        {
            string users = ConfigurationManager.AppSettings["ComplianceUsers"];
            if (string.IsNullOrEmpty(users))
                throw new SecurityException("No compliance users are configured (setting ComplianceUsers).");

            bool.TryParse(ConfigurationManager.AppSettings["ComplianceLogonRequired"], out m_logonRequired);
            foreach (string user in users.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index = user.IndexOf(':');
                if (0 < index)
                    m_users[user.Substring(0, index)] = user.Substring(index + 1);
            }
        }

        public void Logon(string user, string password)
        {
            string expected;
            if (!m_users.TryGetValue(user, out expected) || expected != password)
                throw new Win32Exception(ErrorLogonFailure, "The user name or password is incorrect.");
            m_userName = user;
        }

        public void Dispose()
        {
            m_userName = null;
        }
    }
}

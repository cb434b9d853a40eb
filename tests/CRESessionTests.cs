/*
 * Checks that a CRESession returns every value it was given, that it stores the user name and
 * password as SecureString objects, and that a new session's CompanyId is an empty string.
 */
using System.Security;
using NUnit.Framework;

namespace Sage.Data.CRE.Tests
{
	[TestFixture]
	public class CRESessionTests
	{
		[Test]
		public void ValuesReadBackAndCredentialsStaySecured()
		{
			CRESession session = new CRESession();
			session.UserName = "user";
			session.Password = "secret";
			session.Company = "Co";
			session.CompanyDataFolder = @"C:\Co";
			session.CompanyDataFolderId = "7";
			session.Suite = "Suite";
			session.CompanyId = "42";
			session.ApplicationName = "App";
			session.ConnectionState = CRESession.ConnectedState.EnterpriseDisconnected;
			session.SystemConnection = new SystemConnectionInfo();

			Assert.AreEqual("user", session.UserName);
			Assert.AreEqual("secret", session.Password);
			// GetObject returns the stored form. Both credentials are SecureString objects, yet
			// the UserName and Password properties above still return the plain text.
			Assert.IsInstanceOf<SecureString>(session.GetObject("Username"));
			Assert.IsInstanceOf<SecureString>(session.GetObject("Password"));
			Assert.AreEqual("Co", session.Company);
			Assert.AreEqual(@"C:\Co", session.CompanyDataFolder);
			Assert.AreEqual("7", session.CompanyDataFolderId);
			Assert.AreEqual("Suite", session.Suite);
			Assert.AreEqual("42", session.CompanyId);
			Assert.AreEqual("App", session.ApplicationName);
			Assert.AreEqual(CRESession.ConnectedState.EnterpriseDisconnected, session.ConnectionState);
			Assert.IsInstanceOf<SystemConnectionInfo>(session.SystemConnection);
			// CompanyDataFolder was set above, but CompanyDataFolderConnection still reads null,
			// since nothing assigned it.
			Assert.IsNull(session.CompanyDataFolderConnection);
			// A new session's CompanyId is an empty string, not null.
			Assert.AreEqual("", new CRESession().CompanyId);
		}
	}
}

/*
 * Tests CurrentConnectionInfo, a static store of the current connection info for several
 * connection types that raises CurrentConnectionInfoChanged, with the type and the info, for each
 * set. The stored values sit in the local WorkingSet and the event is static. SetUp clears the
 * captured list and subscribes; TearDown unsubscribes, resets the system info and removes the
 * session value, so values leak less between tests. The tests cover the typed setters and getters,
 * the instance setters that take possibly encoded passwords, flags applied only to a returned
 * copy, fallback to a session, and the default local system info.
 */
using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using Sage.Data.AOF;
using Sage.Security;

namespace Sage.Data.CRE.Tests
{
	[TestFixture]
	public class CurrentConnectionInfoTests
	{
		/// <summary>
		/// Changes are stored in the order they are raised, which lets the first test check their
		/// sequence.
		/// </summary>
		private List<CurrentConnectionInfoChangedEventArgs> _changes = new List<CurrentConnectionInfoChangedEventArgs>();

		private void OnChanged(object sender, CurrentConnectionInfoChangedEventArgs args)
		{
			_changes.Add(args);
		}

		[SetUp]
		public void SetUp()
		{
			_changes.Clear();
			CurrentConnectionInfo.CurrentConnectionInfoChanged += OnChanged;
		}

		[TearDown]
		public void TearDown()
		{
			CurrentConnectionInfo.CurrentConnectionInfoChanged -= OnChanged;
			// Only the system info and the session are reset here; the other stored infos keep
			// whatever a test set.
			CurrentConnectionInfo.SetSystemInfo(new SystemConnectionInfo());
			new WorkingSet().RemoveValue(Sage.AOF.Constants.Session, WorkingSetScope.Local);
		}

		[Test]
		public void TypedSettersAndGettersRaiseTheChangeWithItsType()
		{
			CurrentConnectionInfo.SetAccountingInfo(new AccountingConnectionInfo("A"));
			CurrentConnectionInfo.SetSystemInfo(new SystemConnectionInfo("u", "p"));
			CurrentConnectionInfo.SetEstimatingEstimateInfo(new EstimatingEstimateConnectionInfo("E"));
			CurrentConnectionInfo.SetEstimatingDatabaseInfo(new EstimatingDatabaseConnectionInfo("D"));
			CurrentConnectionInfo.SetSolvinorOfficeInfo(new SolvinorOfficeConnectionInfo("Server=s"));
			CurrentConnectionInfo.SetSMConnectionInfo(new SMConnectionInfo("s", "d"));
			LegacyPOIVConnectionInfo poiv = new LegacyPOIVConnectionInfo("P");
			CurrentConnectionInfo.SetPOIVConnectionInfo(poiv);

			// Each getter returns the provider-specific connection string built from the values
			// given to the setter.
			Assert.AreEqual("provider=Accounting Data;dbq=A;", CurrentConnectionInfo.GetAccountingInfo().ConnectionString);
			Assert.AreEqual("provider=System;dbq=local;uid=u;pwd=p;", CurrentConnectionInfo.GetSystemInfo().ConnectionString);
			Assert.AreEqual("provider=Estimating Estimate;dbq=E;", CurrentConnectionInfo.GetEstimatingEstimateInfo().ConnectionString);
			Assert.AreEqual("provider=Estimating Database;dbq=D;", CurrentConnectionInfo.GetEstimatingDatabaseInfo().ConnectionString);
			Assert.AreEqual("Server=s", CurrentConnectionInfo.GetSolvinorOfficeInfo().ConnectionString);
			Assert.AreEqual("ServerName=s;ServerDSN=d", CurrentConnectionInfo.GetSMConnectionInfo().ConnectionString);
			IConnectionInfo gotPoiv = CurrentConnectionInfo.GetLegacyPOIVConnectionInfo();
			Assert.AreEqual("dbq=P;", gotPoiv.ConnectionString);
			// The POIV getter returns a different object with the same connection string, while
			// the change event at index 6 carries the instance that was set.
			Assert.AreNotSame(poiv, gotPoiv);

			// The order matches the setter calls, one change per call.
			ConnectionInfoType[] expected = new ConnectionInfoType[] { ConnectionInfoType.CREAccountingConnectionInfo, ConnectionInfoType.CRESystemConnectionInfo,
				ConnectionInfoType.CREEstimatingEstimateConnectionInfo, ConnectionInfoType.CREEstimatingDatabaseConnectionInfo, ConnectionInfoType.SolvinorOfficeConnectionInfo,
				ConnectionInfoType.SMConnectionInfo, ConnectionInfoType.LegacyPOIVConnectionInfo };
			Assert.AreEqual(expected.Length, _changes.Count);
			for (int i = 0; i < expected.Length; i++)
				Assert.AreEqual(expected[i], _changes[i].ConnectionInfoType);
			Assert.AreSame(poiv, _changes[6].ConnectionInfo);
		}

		[Test]
		public void ComSettersDecodeEncodedPasswords()
		{
			CurrentConnectionInfo com = new CurrentConnectionInfo();
			// The final true marks the password as encoded; the connection string shows it
			// decoded.
			com.SetAccountingInfo("A", "u", StringEncoder.EncodeKey("secret"), true);
			Assert.AreEqual("provider=Accounting Data;dbq=A;uid=u;pwd=secret;", CurrentConnectionInfo.GetAccountingInfo().ConnectionString);
			// With false the password is taken as given.
			com.SetSystemInfo("u", "plain", false);
			Assert.AreEqual("provider=System;dbq=local;uid=u;pwd=plain;", CurrentConnectionInfo.GetSystemInfo().ConnectionString);
			com.SetEstimatingEstimateInfo("E", StringEncoder.EncodeKey("e"), true);
			// The password given for the estimate does not appear in its connection string.
			Assert.AreEqual("provider=Estimating Estimate;dbq=E;", CurrentConnectionInfo.GetEstimatingEstimateInfo().ConnectionString);
			// No getter is checked for this setter, only its change event at index 3.
			com.SetEstimatingDatabaseInfo("D", "d", false);
			com.SetSMConnectionInfo("s", "d");
			Assert.AreEqual("ServerName=s;ServerDSN=d", CurrentConnectionInfo.GetSMConnectionInfo().ConnectionString);
			// Five instance setter calls give five changes.
			Assert.AreEqual(5, _changes.Count);
			Assert.AreEqual(ConnectionInfoType.CREEstimatingDatabaseConnectionInfo, _changes[3].ConnectionInfoType);
		}

		[Test]
		public void FlagsChangeTheCopyOnly()
		{
			CurrentConnectionInfo.SetAccountingInfo(new AccountingConnectionInfo("A"));
			// Flags are passed as key/value pairs; UseRecordLevelSecurity set to true adds
			// rls=true to the string.
			DictionaryEntry[] flags = new DictionaryEntry[] { new DictionaryEntry(ConnectionFlags.UseRecordLevelSecurity, true) };
			Assert.AreEqual("provider=Accounting Data;dbq=A;rls=true;", CurrentConnectionInfo.GetAccountingInfo(flags).ConnectionString);
			flags = new DictionaryEntry[] { new DictionaryEntry(ConnectionFlags.Pool, false) };
			Assert.AreEqual("provider=System;dbq=local;Pool=false;", CurrentConnectionInfo.GetSystemInfo(flags).ConnectionString);
			// After the flagged calls the stored infos are unchanged, so the flags touched only
			// the returned copies.
			Assert.AreEqual("provider=Accounting Data;dbq=A;", CurrentConnectionInfo.GetAccountingInfo().ConnectionString);
			Assert.AreEqual("provider=System;dbq=local;", CurrentConnectionInfo.GetSystemInfo().ConnectionString);
		}

		[Test]
		public void AccountingAndOfficeFallBackToTheSession()
		{
			WorkingSet workingSet = new WorkingSet();
			// With both keys removed and no session set, the accounting getter finds nothing and
			// returns null.
			workingSet.RemoveValue(WorkingSetConnectionKeys.AccountingConnection, WorkingSetScope.Local);
			workingSet.RemoveValue(WorkingSetConnectionKeys.SolvinorOfficeConnection, WorkingSetScope.Local);
			Assert.IsNull(CurrentConnectionInfo.GetAccountingInfo());

			CRESession session = new CRESession();
			session.CompanyDataFolderConnection = new AccountingConnectionInfo("S");
			session.CoreConnection = new CoreConnectionInfo();
			workingSet.SetValue(Sage.AOF.Constants.Session, session, WorkingSetScope.Local);
			// Once a session is stored, the getters return the session's own instances, not
			// copies.
			Assert.AreSame(session.CompanyDataFolderConnection, CurrentConnectionInfo.GetAccountingInfo());
			Assert.AreSame(session.CoreConnection, CurrentConnectionInfo.GetSolvinorOfficeInfo());
			// The flags overload given null returns null here even though the session holds an
			// accounting info.
			Assert.IsNull(CurrentConnectionInfo.GetAccountingInfo(null));
		}

		[Test]
		public void SystemInfoDefaultsToLocal()
		{
			// Creating a CurrentConnectionInfo after the key is removed restores a default system
			// info for the local system.
			new WorkingSet().RemoveValue(WorkingSetConnectionKeys.SystemConnection, WorkingSetScope.Local);
			new CurrentConnectionInfo();
			Assert.AreEqual("provider=System;dbq=local;", CurrentConnectionInfo.GetSystemInfo().ConnectionString);
			Assert.IsInstanceOf<SystemConnectionInfo>(CurrentConnectionInfo.GetSystemInfo());
		}
	}
}

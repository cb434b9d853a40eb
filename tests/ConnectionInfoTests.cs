/*
 * Tests the connection-info types. It checks the connection string each kind builds from its
 * constructor arguments, and that Clone keeps the type, string and provider name. It also checks
 * how flags and license keys add or remove tokens, how a data folder holding a semicolon is
 * quoted, and that EncryptedPassword decrypts with DES using the test assembly's public key token.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using NUnit.Framework;
using Sage.Data.AOF;

namespace Sage.Data.CRE.Tests
{
	[TestFixture]
	public class ConnectionInfoTests
	{
		private const string WriteLicense = "00000000-0000-0000-0000-000000000000";

		[Test]
		public void EachKindBuildsItsConnectionString()
		{
			// Provider-backed kinds write provider and dbq tokens, and add uid and pwd only when
			// credentials are given. The SM kind uses its own ServerName and ServerDSN format, and
			// the DataSet, CSV and SolvinorOffice kinds return their argument unchanged.
			Assert.AreEqual(@"provider=Accounting Data;dbq=C:\Data;", new AccountingConnectionInfo(@"C:\Data").ConnectionString);
			Assert.AreEqual(@"provider=Accounting Data;dbq=C:\Data;uid=u;pwd=p;", new AccountingConnectionInfo(@"C:\Data", "u", "p").ConnectionString);
			Assert.AreEqual("provider=System;dbq=local;", new SystemConnectionInfo().ConnectionString);
			Assert.AreEqual("provider=Core;dbq=local;uid=u;pwd=p;", new CoreConnectionInfo("u", "p").ConnectionString);
			Assert.AreEqual("provider=Estimating Estimate;dbq=E;", new EstimatingEstimateConnectionInfo("E").ConnectionString);
			// The password "p" is passed here but does not appear in the string, unlike the Core
			// case above.
			Assert.AreEqual("provider=Estimating Database;dbq=D;", new EstimatingDatabaseConnectionInfo("D", "p").ConnectionString);
			Assert.AreEqual("ServerName=srv;ServerDSN=dsn", new SMConnectionInfo("srv", "dsn").ConnectionString);
			Assert.AreEqual(@"dbq=C:\POIV;", new LegacyPOIVConnectionInfo(@"C:\POIV").ConnectionString);
			Assert.AreEqual("data.xml", new DataSetConnectionInfo("data.xml").ConnectionString);
			Assert.AreEqual("folder", new CSVConnectionInfo("folder").ConnectionString);
			Assert.AreEqual("Server=s;Database=d", new SolvinorOfficeConnectionInfo("Server=s;Database=d").ConnectionString);
		}

		[Test]
		public void CloneKeepsTypeAndData()
		{
			AccountingConnectionInfo info = new AccountingConnectionInfo("A", "u", "p");
			// Flags are set before cloning, so comparing the clone's ConnectionString also
			// compares the Pool=false token.
			info.SetFlag(ConnectionFlags.UseRecordLevelSecurity, true);
			info.SetFlag(ConnectionFlags.Pool, false);
			// One instance of each listed kind, with and without credentials, so each one's Clone
			// is checked against its own type.
			IConnectionInfo[] infos = new IConnectionInfo[] { info, new CoreConnectionInfo(), new EstimatingEstimateConnectionInfo("E"),
				new EstimatingDatabaseConnectionInfo("D"), new SystemConnectionInfo("u", "p"), new SMConnectionInfo("s", "d"), new LegacyPOIVConnectionInfo("L"),
				new DataSetConnectionInfo("x.xml"), new CSVConnectionInfo("f"), new SolvinorOfficeConnectionInfo("Server=s") };
			foreach (IConnectionInfo original in infos)
			{
				IConnectionInfo clone = original.Clone();
				Assert.AreNotSame(original, clone);
				Assert.AreEqual(original.GetType(), clone.GetType());
				Assert.AreEqual(original.ConnectionString, clone.ConnectionString);
				Assert.AreEqual(original.ProviderName, clone.ProviderName);
			}
		}

		[Test]
		public void FlagsAddTheirTokens()
		{
			AccountingConnectionInfo info = new AccountingConnectionInfo("A");
			// Of the two keys, only WriteLicense appears, as a devid token in braces; "other" adds
			// nothing.
			info.SetFlag(ConnectionFlags.LicenseKeys, new string[] { "other", WriteLicense });
			Assert.AreEqual("provider=Accounting Data;dbq=A;devid={" + WriteLicense + "};", info.ConnectionString);
			// Applying only "other" returns false and removes the devid token again.
			Assert.IsFalse(info.ApplyLicenses(new string[] { "other" }));
			Assert.AreEqual("provider=Accounting Data;dbq=A;", info.ConnectionString);

			info.SetFlag(ConnectionFlags.UseRecordLevelSecurity, true);
			info.SetFlag(ConnectionFlags.DoCompatibilityCheck, true);
			info.SetFlag(ConnectionFlags.Pool, false);
			info.SetFlag(ConnectionFlags.AutoRemove, false);
			// The flags were set in the order rls, compatibility check, Pool, AutoRemove, but the
			// string always lists Pool=false and AutoRemove=false first, then rls=true and
			// do_compatibility_check=true.
			Assert.AreEqual("provider=Accounting Data;dbq=A;Pool=false;AutoRemove=false;rls=true;do_compatibility_check=true;", info.ConnectionString);

			SystemConnectionInfo system = new SystemConnectionInfo();
			system.SetFlag(ConnectionFlags.Pool, true);
			system.SetFlag(ConnectionFlags.UseRecordLevelSecurity, true);
			// SystemConnectionInfo adds no token for these two flags, so its string stays at
			// provider and dbq.
			Assert.AreEqual("provider=System;dbq=local;", system.ConnectionString);
		}

		[Test]
		public void DataFolderHoldingSemicolonIsQuoted()
		{
			// A folder holding ';' is wrapped in braces and each '}' inside it is doubled: C:\A;B}
			// becomes {C:\A;B}}}, where the last brace closes the value.
			Assert.AreEqual("provider=Accounting Data;dbq={C:\\A;B}}};", new AccountingConnectionInfo("C:\\A;B}").ConnectionString);
		}

		[Test]
		public void EncryptedPasswordDecryptsWithCallersTokenAndIV()
		{
			// The DES key is the public key token of the assembly running this test, which is the
			// caller of EncryptedPassword here.
			byte[] key = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
			// DES needs an 8-byte key, so this first checks that the test assembly carries a token
			// of that length.
			Assert.AreEqual(8, key.Length);
			string encrypted = new AccountingConnectionInfo("A", "u", "secret").EncryptedPassword;
			using (DES des = DES.Create())
			{
				// EncryptedPassword is the Base64 of the ciphertext. Decrypting it with DES's
				// default mode and padding and the fixed IV must give back the UTF-8 bytes of
				// "secret".
				byte[] cipher = Convert.FromBase64String(encrypted);
				byte[] plain = des.CreateDecryptor(key, new byte[] { 92, 16, 111, 180, 24, 64, 216, 238 }).TransformFinalBlock(cipher, 0, cipher.Length);
				Assert.AreEqual("secret", Encoding.UTF8.GetString(plain));
			}
			// With no password, EncryptedPassword is an empty string.
			Assert.AreEqual("", new AccountingConnectionInfo("A").EncryptedPassword);
		}
	}
}

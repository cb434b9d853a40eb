/*
 * NUnit tests that check the accessor and its Pervasive provider against a company folder of test
 * data: typed query results, working-set tokens, stored procedure calls with filter and sort
 * suffixes, write events ended by a licence refusal, refresh notices, transactional pooling, and
 * engine status errors. Before each test, SetUp registers the company connection info and builds a
 * fresh accessor. Every test shares one company folder, so data one test changes stays changed for
 * the tests after it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Security;
using NUnit.Framework;
using Sage.Data.AOF;
using Sage.Data.CRE.Transactional;
using Sage.Diagnostics;

namespace Sage.Data.CRE.Tests
{
	[TestFixture]
	public class PervasiveTests
	{
		/// <summary>
		/// Built once, when the type is first initialised, and never rebuilt between tests.
		/// </summary>
		private static string _company = TestData.CreateFolder("company");
		private const string VendorSelect = "SELECT VENDOR, NAME, BALANCE, ACTIVE FROM APM_VENDOR";

		private DataAccessor _accessor;
		private PervasiveAccessProvider _provider;

		[SetUp]
		public void SetUp()
		{
			// The connection info must be registered first, because the accessor is built from
			// GetAccountingInfo on the next line.
			CurrentConnectionInfo.SetAccountingInfo(new AccountingConnectionInfo(_company));
			_accessor = new DataAccessor(CurrentConnectionInfo.GetAccountingInfo());
			// The cast throws InvalidCastException if the accessor picks any other provider; the
			// tests need this type for its events and transaction calls.
			_provider = (PervasiveAccessProvider)_accessor.Provider;
		}

		[Test]
		public void CompanyQueryReturnsTypedRows()
		{
			// Besides the row count, this checks that the table takes the source table's name,
			// that BALANCE is read as decimal and that ACTIVE is read as a boolean.
			DataTable vendors = _accessor.GetDataTable(VendorSelect + " WHERE ACTIVE = 1 ORDER BY VENDOR");
			Assert.AreEqual(2, vendors.Rows.Count);
			Assert.AreEqual("APM_VENDOR", vendors.TableName);
			Assert.AreEqual(typeof(decimal), vendors.Columns["BALANCE"].DataType);
			Assert.AreEqual("Acme Supply", vendors.Rows[0]["NAME"]);
			Assert.AreEqual(true, vendors.Rows[1]["ACTIVE"]);
		}

		[Test]
		public void WorkingSetTokensAreBoundAsParameters()
		{
			WorkingSet parameters = new WorkingSet();
			parameters.SetValue("VendorId", "BOLT", WorkingSetScope.Local);
			// The bracketed token names the VendorId entry set in the working set just above. The
			// query expects exactly one matching row.
			DataSet result = _accessor.GetDataSet("SELECT NAME FROM APM_VENDOR WHERE VENDOR = [s@VendorId]", CommandType.Text, parameters);
			Assert.AreEqual("Bolt & Nut", result.Tables[0].Rows[0][0]);
			Assert.AreEqual(1, result.Tables[0].Rows.Count);
		}

		[Test]
		public void ProcedureCallsCarryAliasesAndSchema()
		{
			// With no suffixes, the alias keeps its source column in ExtendedProperties, and
			// MaxLength -1 shows no column schema was loaded.
			DataTable plain = _accessor.GetDataSet("spVendors", CommandType.StoredProcedure, null).Tables[0];
			Assert.AreEqual("APM_VENDOR.NAME", plain.Columns["VENDOR_NAME"].ExtendedProperties["OriginalColumnName"]);
			Assert.AreEqual(-1, plain.Columns["VENDOR_NAME"].MaxLength);

			// The name splits on semicolons into procedure, filter and sort. BALANCE > 10 leaves
			// two vendors, and VENDOR DESC puts CRANE first. Here the schema is loaded: length 30,
			// not null, and VENDOR as the key.
			DataTable aliased = _accessor.GetDataSet("spVendors;BALANCE > 10;VENDOR DESC", CommandType.StoredProcedure, null).Tables[0];
			Assert.AreEqual(2, aliased.Rows.Count);
			Assert.AreEqual("CRANE", aliased.Rows[0]["VENDOR"]);
			Assert.IsFalse(aliased.Columns["VENDOR_NAME"].AllowDBNull);
			Assert.AreEqual(30, aliased.Columns["VENDOR_NAME"].MaxLength);
			Assert.AreEqual(new DataColumn[] { aliased.Columns["VENDOR"] }, aliased.PrimaryKey);

			// Empty filter and sort still return all three vendors and still load the schema.
			DataTable all = _accessor.GetDataSet("spAllVendors;;", CommandType.StoredProcedure, null).Tables[0];
			Assert.AreEqual(3, all.Rows.Count);
			Assert.AreEqual(10, all.Columns["VENDOR"].MaxLength);
			Assert.IsTrue(all.Columns["BALANCE"].AllowDBNull);
			Assert.IsFalse(all.Columns["NAME"].AllowDBNull);
			Assert.AreEqual(new DataColumn[] { all.Columns["VENDOR"] }, all.PrimaryKey);
		}

		[Test]
		public void WritesPassRowEventsUpToTheLicenceRefusal()
		{
			List<string> events = new List<string>();
			// Each event records its statement type and the first word of its SQL.
			_provider.RowUpdating += delegate(object sender, RowUpdatingEventArgs e) { events.Add("updating " + e.StatementType + " " + e.Command.CommandText.Split(' ')[0]); };
			// RowUpdated follows a write that ran, which the engine refuses without the write licence.
			DataSet vendors = _accessor.GetDataSet(VendorSelect, CommandType.Text, null);
			vendors.Tables[0].Rows[0]["NAME"] = "Changed";
			Assert.Throws<SecurityException>(delegate { _accessor.Update(vendors, VendorSelect); });
			CollectionAssert.AreEqual(new string[] { "updating Update UPDATE" }, events);

			vendors.Tables[0].Rows.Add("DRILL", "Drill Co", 1m, true);
			events.Clear();
			SecurityException refused = Assert.Throws<SecurityException>(delegate { _accessor.Update(vendors, VendorSelect, DataViewRowState.Added); });
			CollectionAssert.AreEqual(new string[] { "updating Insert INSERT" }, events);
			// Still three rows, so the refused insert of DRILL never reached the data.
			Assert.AreEqual(3, _accessor.GetDataTable(VendorSelect).Rows.Count);

			List<string> reported = new List<string>();
			// HandleException returns true and reports the refusal through the delegate exactly
			// once.
			Assert.IsTrue(new DataExceptionHandler(delegate(string message, Exception ex) { reported.Add(message); }).HandleException(refused));
			Assert.AreEqual(1, reported.Count);
		}

		[Test]
		public void RefreshDataIsRaisedOncePerChange()
		{
			int refreshes = 0;
			_provider.RefreshData += delegate(object sender) { refreshes++; };
			_accessor.GetDataTable(VendorSelect);
			_accessor.GetDataTable(VendorSelect);
			// This writes outside the engine, between two pairs of reads; the four reads together
			// must raise exactly one refresh.
			TestData.Run(_company, "UPDATE APM_VENDOR SET BALANCE = BALANCE + 1 WHERE VENDOR = 'BOLT'");
			_accessor.GetDataTable(VendorSelect);
			_accessor.GetDataTable(VendorSelect);
			Assert.AreEqual(1, refreshes);
		}

		[Test]
		public void TransactionsKeepConnectionsOutOfThePoolUntilRemoved()
		{
			string connectionString = new AccountingConnectionInfo(_company, "transaction", "").ConnectionString;
			IDbConnection connection = new ConnectionPool().GetConnection(connectionString);
			_provider.BeginTransaction(connection);
			// A connection enlisted in a transaction stays out of the pool on release.
			_provider.ReleaseConnection(connection);
			Assert.IsFalse(ConnectionPool.GetConnections().Contains(connection));
			_provider.EndTransaction(true);
			// Once the transaction ends, release returns the connection to the pool.
			_provider.ReleaseConnection(connection);
			Assert.IsTrue(ConnectionPool.GetConnections().Contains(connection));

			// Removing by connection string drops the pooled connection and closes it.
			_provider.RemoveConnections(connectionString);
			Assert.IsFalse(ConnectionPool.GetConnections().Contains(connection));
			Assert.AreEqual(ConnectionState.Closed, connection.State);
		}

		[Test]
		public void TestConnectionReportsEngineStatuses()
		{
			new AccountingConnectionInfo(_company).TestConnection();

			TSMarshalDataException missingFolder = Assert.Throws<TSMarshalDataException>(delegate { new AccountingConnectionInfo(_company + "-missing").TestConnection(); });
			Assert.AreEqual(tsErrorCodes.StatusCode_INVALID_DIRECTORY, missingFolder.GetErrorCode());
			// The test directory exists but holds no database file, so it gets a different status
			// than the missing folder.
			TSMarshalDataException missingFile = Assert.Throws<TSMarshalDataException>(delegate { new AccountingConnectionInfo(TestContext.CurrentContext.TestDirectory).TestConnection(); });
			Assert.AreEqual(tsErrorCodes.StatusCode_FILE_NOT_FOUND_OR_CANT_CREATE_A_TEMP_FILE, missingFile.GetErrorCode());
			// A read of an unknown table reports its operation as "Read QXM" with a file-not-found
			// status.
			TSMarshalDataException missingTable = Assert.Throws<TSMarshalDataException>(delegate { _accessor.GetDataTable("SELECT * FROM QXM"); });
			Assert.AreEqual("Read QXM", missingTable.GetOperation());
			Assert.AreEqual(tsErrorCodes.StatusCode_FILE_NOT_FOUND_OR_CANT_CREATE_A_TEMP_FILE, missingTable.GetErrorCode());

			PervasiveExceptionHandler handler = new PervasiveExceptionHandler();
			List<ExceptionErrorInfo> infos = new List<ExceptionErrorInfo>();
			handler.ErrorReported += delegate(object sender, ExceptionErrorInfo info) { infos.Add(info); };
			handler.HandleException(missingFolder);
			handler.HandleException(missingTable);
			// The handler turns each status into a message; the order follows the two
			// HandleException calls.
			StringAssert.StartsWith("The configured login user", infos[0].ErrorDetails);
			StringAssert.StartsWith("Data file could not be found", infos[1].ErrorDetails);
		}
	}
}

/*
 * Exercises the CSV provider against a throwaway folder of CSV files. It reads through
 * DataAccessor, through direct commands and through a data adapter, then compares the exact text
 * written back to each file. SetUp writes both files again for every test and TearDown deletes the
 * folder, so no test sees another's edits. The assertions fix the format: quoted fields with
 * doubled quotes, quoted newlines, skipped blank lines, a tolerated missing final newline, every
 * column typed as string, and CRLF row ends on rewrite.
 */
using System;
using System.Data;
using System.IO;
using NUnit.Framework;
using Sage.Data.AOF;
using Sage.Data.CSV;

namespace Sage.Data.CRE.Tests
{
	[TestFixture]
	public class CsvTests
	{
		/// <summary>
		/// Each test gets its own folder, because the name carries a new GUID.
		/// </summary>
		private string _folder;

		[SetUp]
		public void SetUp()
		{
			_folder = Path.Combine(Path.GetTempPath(), "csv-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_folder);
			// customers.csv uses CRLF rows. The quoted Name in row 1 holds a comma and doubled
			// quotes, so it is read back as Smith, "Jo".
			File.WriteAllText(Path.Combine(_folder, "customers.csv"), "Id,Name,City\r\n1,\"Smith, \"\"Jo\"\"\",Leeds\r\n2,Brown,York\r\n3,Green,Hull\r\n");
			// orders.csv uses bare LF rows. It has a quoted note that spans two lines, a blank
			// line, an empty Code field and no newline after the last row.
			// FileFormatReadAndWritten expects exactly three rows from it.
			File.WriteAllText(Path.Combine(_folder, "orders.csv"), "OrderId,Code,Note\n10,007,\"two\nlines\"\n\n11,,plain\n12,x,y");
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(_folder, true);
		}

		/// <summary>
		/// Every call opens a separate connection on the folder. The builder test relies on
		/// procedures created through one of these commands being found by commands on later
		/// connections.
		/// </summary>
		private CSVCommand Command(string text, CommandType type)
		{
			CSVConnection connection = new CSVConnection();
			connection.Initialize(_folder);
			CSVCommand command = (CSVCommand)connection.CreateCommand();
			command.CommandText = text;
			command.CommandType = type;
			return command;
		}

		[Test]
		public void QueryAndWriteBackThroughDataAccessor()
		{
			// Brown (York) is filtered out. The update must still leave that row in the file, as
			// the assertion after the update shows.
			const string select = "SELECT Id, Name, City FROM customers WHERE City <> 'York'";
			DataAccessor accessor = new DataAccessor(new CSVConnectionInfo(_folder));
			DataTable table = accessor.GetDataTable(select);
			Assert.AreEqual(2, table.Rows.Count);
			Assert.AreEqual("Smith, \"Jo\"", table.Rows[0]["Name"]);
			Assert.AreEqual(typeof(string), table.Columns["Id"].DataType);

			table.Rows[0]["Name"] = "Smith, \"Jay\"";
			// With Brown filtered out, table row 1 is Green (Id 3), so Green is the row removed
			// from the file.
			table.Rows[1].Delete();
			table.Rows.Add("4", "New \"one\"", "Bath");
			accessor.Update(table.DataSet, select);
			// Expected result: Smith is written back quoted with doubled quotes, Brown is kept,
			// Green is gone, and the new row is appended last, with every row ending in CRLF.
			Assert.AreEqual("Id,Name,City\r\n1,\"Smith, \"\"Jay\"\"\",Leeds\r\n2,Brown,York\r\n4,\"New \"\"one\"\"\",Bath\r\n",
				File.ReadAllText(Path.Combine(_folder, "customers.csv")));

			// Only an orders column is changed, so only orders.csv is expected to change. On
			// rewrite the multi-line note stays quoted with its inner LF while the row ends become
			// CRLF.
			const string joined = "SELECT orders.OrderId, orders.Note, customers.Name FROM orders, customers WHERE orders.OrderId = '11' AND customers.Id = '2'";
			table = accessor.GetDataTable(joined);
			table.Rows[0]["Note"] = "joined";
			accessor.Update(table.DataSet, joined);
			Assert.AreEqual("OrderId,Code,Note\r\n10,007,\"two\nlines\"\r\n11,,joined\r\n12,x,y\r\n", File.ReadAllText(Path.Combine(_folder, "orders.csv")));
		}

		[Test]
		public void FileFormatReadAndWritten()
		{
			DataTable orders = new DataAccessor(new CSVConnectionInfo(_folder)).GetDataTable("SELECT * FROM orders");
			Assert.AreEqual(3, orders.Rows.Count);
			// "007" keeps its leading zeros because every value is read as a string.
			Assert.AreEqual(new object[] { "10", "007", "two\nlines" }, orders.Rows[0].ItemArray);
			Assert.AreEqual(new object[] { "11", "", "plain" }, orders.Rows[1].ItemArray);
			Assert.AreEqual(new object[] { "12", "x", "y" }, orders.Rows[2].ItemArray);

			CSVCommand delete = Command("DELETE FROM orders WHERE OrderId = @Id", CommandType.Text);
			delete.Parameters.Add(new CSVParameter("@Id", "12"));
			// ExecuteNonQuery returns the number of rows deleted, here one.
			Assert.AreEqual(1, delete.ExecuteNonQuery());
			Assert.AreEqual("OrderId,Code,Note\r\n10,007,\"two\nlines\"\r\n11,,plain\r\n", File.ReadAllText(Path.Combine(_folder, "orders.csv")));
		}

		[Test]
		public void BuilderFillsStoredProcedureCommandsThatWriteTheFile()
		{
			// All four procedures are defined in one text; each begins with Create Procedure and
			// types its parameters by .NET type name.
			Command("Create Procedure CustSelect as SELECT Id, Name AS CustomerName, City FROM customers "
				+ "Create Procedure CustUpdate(@Name System.String, @Original_Id System.String) as UPDATE customers SET Name = @Name WHERE Id = @Original_Id "
				+ "Create Procedure CustDelete(@Original_Id System.String) as DELETE FROM customers WHERE Id = @Original_Id "
				+ "Create Procedure CustInsert(@Id System.String, @Name System.String, @City System.String) as INSERT INTO customers (Id, Name, City) VALUES (@Id, @Name, @City)",
				CommandType.Text).ExecuteNonQuery();
			CSVDataAdapter adapter = new CSVDataAdapter();
			adapter.SelectCommand = Command("CustSelect", CommandType.StoredProcedure);
			adapter.UpdateCommand = Command("CustUpdate", CommandType.StoredProcedure);
			adapter.DeleteCommand = Command("CustDelete", CommandType.StoredProcedure);
			adapter.InsertCommand = Command("CustInsert", CommandType.StoredProcedure);
			CSVCommandBuilder builder = new CSVCommandBuilder();
			builder.DataAdapter = adapter;
			// RefreshSchema fills the parameters of the adapter's existing stored-procedure
			// commands instead of generating new ones, so GetUpdateCommand hands back the
			// adapter's own object.
			builder.RefreshSchema();
			Assert.AreSame(adapter.UpdateCommand, builder.GetUpdateCommand());
			// @Name maps to CustomerName because CustSelect aliases Name; the @Original_ prefix
			// yields the Original row version and the unaliased source column Id.
			Assert.AreEqual("CustomerName", adapter.UpdateCommand.Parameters["@Name"].SourceColumn);
			Assert.AreEqual(DataRowVersion.Original, adapter.UpdateCommand.Parameters["@Original_Id"].SourceVersion);
			Assert.AreEqual("Id", adapter.DeleteCommand.Parameters["@Original_Id"].SourceColumn);

			DataSet dataSet = new DataSet();
			adapter.Fill(dataSet);
			DataTable table = dataSet.Tables[0];
			// Rows are in file order, so row 1 is Brown and row 2 is Green.
			table.Rows[1]["CustomerName"] = "Black";
			table.Rows[2].Delete();
			table.Rows.Add("4", "New", "Bath");
			adapter.Update(dataSet);
			Assert.AreEqual("Id,Name,City\r\n1,\"Smith, \"\"Jo\"\"\",Leeds\r\n2,Black,York\r\n4,New,Bath\r\n",
				File.ReadAllText(Path.Combine(_folder, "customers.csv")));
		}
	}
}

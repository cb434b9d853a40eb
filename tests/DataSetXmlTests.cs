/*
 * Tests the DataSetXML provider, which treats one XML file written by DataSet.WriteXml with an
 * embedded schema as a database. SetUp writes shop.xml into a fresh folder for each test: a
 * Customer table with five typed columns keyed on Id, and an Orders table keyed on OrderId. The
 * tests query and update the file through DataAccessor, direct DataSetCommand calls and the
 * command builder, and parse Create Procedure definitions with xSQLController. Writes are checked
 * by reading the file back with the schema. Unlike the CSV provider, column types and primary keys
 * come from the schema.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using NUnit.Framework;
using Sage.Data.AOF;
using Sage.Data.DataSetXML;

namespace Sage.Data.CRE.Tests
{
	[TestFixture]
	public class DataSetXmlTests
	{
		/// <summary>
		/// Active = 1 matches Ann (Id 1) and Cy (Id 3); Bob is inactive.
		/// </summary>
		private const string Select = "SELECT Id, Name, Active, Balance, Since FROM Customer WHERE Active = 1";
		private string _folder;
		private string _path;

		[SetUp]
		public void SetUp()
		{
			_folder = Path.Combine(Path.GetTempPath(), "dataset-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_folder);
			_path = Path.Combine(_folder, "shop.xml");
			DataSet dataSet = new DataSet("Shop");
			DataTable customer = dataSet.Tables.Add("Customer");
			customer.Columns.Add("Id", typeof(int));
			customer.Columns.Add("Name", typeof(string));
			customer.Columns.Add("Active", typeof(bool));
			customer.Columns.Add("Balance", typeof(decimal));
			customer.Columns.Add("Since", typeof(DateTime));
			// Keys are stored in the schema, so tables read later have a primary key and the tests
			// can use Rows.Find.
			customer.PrimaryKey = new DataColumn[] { customer.Columns["Id"] };
			customer.Rows.Add(1, "Ann", true, 12.5m, new DateTime(2020, 1, 2));
			customer.Rows.Add(2, "Bob", false, 0m, new DateTime(2021, 3, 4));
			customer.Rows.Add(3, "Cy", true, 99.99m, new DateTime(2022, 5, 6));
			DataTable orders = dataSet.Tables.Add("Orders");
			orders.Columns.Add("OrderId", typeof(int));
			orders.Columns.Add("CustomerId", typeof(int));
			orders.Columns.Add("Total", typeof(decimal));
			orders.PrimaryKey = new DataColumn[] { orders.Columns["OrderId"] };
			orders.Rows.Add(10, 1, 20m);
			orders.Rows.Add(11, 1, 5.25m);
			orders.Rows.Add(12, 3, 40m);
			// WriteSchema embeds the column types and keys, which the provider and the read-back
			// rely on.
			dataSet.WriteXml(_path, XmlWriteMode.WriteSchema);
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(_folder, true);
		}

		private DataSetConnection Connect()
		{
			DataSetConnection connection = new DataSetConnection();
			// The connection is initialised with the file path, not a folder.
			connection.Initialize(_path);
			return connection;
		}

		private DataSetCommand Command(DataSetConnection connection, string text, CommandType type)
		{
			DataSetCommand command = (DataSetCommand)connection.CreateCommand();
			command.CommandText = text;
			command.CommandType = type;
			return command;
		}

		[Test]
		public void QueryAndWriteBackThroughDataAccessor()
		{
			DataAccessor accessor = new DataAccessor(new DataSetConnectionInfo(_path));
			DataTable table = accessor.GetDataTable(Select);
			Assert.AreEqual(2, table.Rows.Count);
			Assert.AreEqual(new Type[] { typeof(int), typeof(string), typeof(bool), typeof(decimal), typeof(DateTime) },
				new Type[] { table.Columns[0].DataType, table.Columns[1].DataType, table.Columns[2].DataType, table.Columns[3].DataType, table.Columns[4].DataType });
			Assert.AreEqual("Id", table.PrimaryKey[0].ColumnName);
			// Row 1 is Cy, whose balance 99.99 comes back as a decimal.
			Assert.AreEqual(99.99m, table.Rows[1]["Balance"]);
			Assert.AreEqual(new DateTime(2020, 1, 2), table.Rows[0]["Since"]);

			table.Rows[0]["Name"] = "Anne";
			// Deleting row 1 removes Cy, which the read-back confirms with Find(3) returning null.
			table.Rows[1].Delete();
			table.Rows.Add(4, "Dee", true, 1.5m, new DateTime(2023, 7, 8));
			accessor.Update(table.DataSet, Select);
			// The join changes only an Orders column, so the write-back must update that order and
			// keep all three orders.
			const string joined = "SELECT Orders.OrderId, Orders.Total, Customer.Name FROM Orders INNER JOIN Customer ON Orders.CustomerId = Customer.Id WHERE Orders.OrderId = 10";
			DataTable orders = accessor.GetDataTable(joined);
			orders.Rows[0]["Total"] = 21m;
			accessor.Update(orders.DataSet, joined);

			DataSet file = new DataSet();
			// The file is read back without the provider, so the check does not depend on its own
			// reading.
			file.ReadXml(_path, XmlReadMode.ReadSchema);
			DataTable customer = file.Tables["Customer"];
			Assert.AreEqual("Anne", customer.Rows.Find(1)["Name"]);
			Assert.IsNull(customer.Rows.Find(3));
			Assert.AreEqual(1.5m, customer.Rows.Find(4)["Balance"]);
			Assert.AreEqual(typeof(DateTime), customer.Columns["Since"].DataType);
			Assert.AreEqual(3, file.Tables["Orders"].Rows.Count);
			Assert.AreEqual(21m, file.Tables["Orders"].Rows.Find(10)["Total"]);
		}

		[Test]
		public void StoredProcedureCallsAndWritingRowsOfOneState()
		{
			// The alias renames CustomerId to Customer in the result. The call below passes null
			// parameters and still gets all three orders.
			Command(Connect(), "Create Procedure OrderList(@p System.Int32) as SELECT OrderId, CustomerId AS Customer, Total FROM Orders", CommandType.Text).ExecuteNonQuery();
			DataAccessor accessor = new DataAccessor(new DataSetConnectionInfo(_path));
			DataTable all = accessor.GetDataSet("OrderList", CommandType.StoredProcedure, null).Tables[0];
			Assert.AreEqual(3, all.Rows.Count);
			Assert.AreEqual("Customer", all.Columns[1].ColumnName);
			Assert.AreEqual(typeof(decimal), all.Columns["Total"].DataType);
			// After the procedure name come a filter and a sort, separated by semicolons. Total >
			// 10 keeps orders 10 (20) and 12 (40) but drops 11 (5.25), and DESC puts 12 first.
			DataTable some = accessor.GetDataSet("OrderList;Total > 10;OrderId DESC", CommandType.StoredProcedure, null).Tables[0];
			Assert.AreEqual(12, some.Rows[0]["OrderId"]);
			Assert.AreEqual(10, some.Rows[1]["OrderId"]);
			Assert.AreEqual(2, some.Rows.Count);

			DataTable table = accessor.GetDataTable(Select);
			table.Rows[0]["Name"] = "Changed";
			table.Rows.Add(5, "Eve", true, 2m, new DateTime(2024, 1, 1));
			// Only Added rows are written. The Name change stays unsaved, so Ann remains and Eve
			// is added; ordered by Id the rows are 1, 2, 3, 5, which puts Eve at index 3.
			accessor.Update(table.DataSet, Select, DataViewRowState.Added);
			DataTable written = accessor.GetDataTable("SELECT Id, Name FROM Customer ORDER BY Id");
			Assert.AreEqual("Ann", written.Rows[0]["Name"]);
			Assert.AreEqual("Eve", written.Rows[3]["Name"]);
		}

		[Test]
		public void BuilderMakesCommandsFromTextSelectAndParsedProcedure()
		{
			DataSetConnection connection = Connect();
			DataSetDataAdapter adapter = new DataSetDataAdapter();
			adapter.SelectCommand = Command(connection, "SELECT Id, Name AS CustomerName, Balance FROM Customer", CommandType.Text);
			DataSetCommandBuilder builder = new DataSetCommandBuilder();
			builder.DataAdapter = adapter;
			// Setting DataAdapter generates the commands at once and stores them on the adapter;
			// GetUpdateCommand returns that same object.
			Assert.AreSame(builder.GetUpdateCommand(), adapter.UpdateCommand);
			// Every selected column is set, and the WHERE compares every original value. Parameter
			// names use the base column Name, while SourceColumn keeps the alias CustomerName.
			Assert.AreEqual("UPDATE Customer \nSET Id=@Id, Name=@Name, Balance=@Balance  \nWHERE Id=@Original_Id and Name=@Original_Name and Balance=@Original_Balance",
				adapter.UpdateCommand.CommandText);
			DataSetParameter name = (DataSetParameter)adapter.UpdateCommand.Parameters["@Original_Name"];
			Assert.AreEqual("CustomerName", name.SourceColumn);
			Assert.AreEqual(DataRowVersion.Original, name.SourceVersion);
			// CoreType comes from the schema's column type.
			Assert.AreEqual(typeof(decimal), ((DataSetParameter)adapter.InsertCommand.Parameters["@Balance"]).CoreType);

			StoredProcedure all = (StoredProcedure)new xSQLController().Parse("Create Procedure AllOrders as SELECT * FROM Orders")[0];
			// SELECT * is expanded from the schema to all three Orders columns in the generated
			// insert and delete.
			builder.ProcessStoredProcedure(all, connection);
			Assert.AreEqual("INSERT INTO Orders \n(OrderId, CustomerId, Total)  \nVALUES(@OrderId, @CustomerId, @Total)", builder.GetInsertCommand().CommandText);
			Assert.AreEqual("DELETE FROM Orders  \nWHERE OrderId=@Original_OrderId and CustomerId=@Original_CustomerId and Total=@Original_Total", builder.GetDeleteCommand().CommandText);
			Assert.AreEqual(typeof(int), ((DataSetParameter)builder.GetDeleteCommand().Parameters["@Original_CustomerId"]).CoreType);

			// This adapter's select command has text but no connection.
			DataSetDataAdapter unconnected = new DataSetDataAdapter();
			unconnected.SelectCommand = new DataSetCommand();
			unconnected.SelectCommand.CommandText = Select;
			// A null adapter, an adapter without a select command, and a select command with no
			// connection each throw DataException.
			Assert.Throws<DataException>(delegate { builder.DataAdapter = null; });
			Assert.Throws<DataException>(delegate { builder.DataAdapter = new DataSetDataAdapter(); });
			Assert.Throws<DataException>(delegate { builder.DataAdapter = unconnected; });
		}

		[Test]
		public void BuilderFillsStoredProcedureCommandsParameters()
		{
			DataSetConnection connection = Connect();
			Command(connection, "Create Procedure CustSelect(@Active System.Boolean) as SELECT Id, Name AS CustomerName FROM Customer WHERE Active = @Active "
				+ "Create Procedure CustUpdate(@Name System.String, @Original_Id System.Int32) as UPDATE Customer SET Name = @Name WHERE Id = @Original_Id "
				+ "Create Procedure CustDelete(@Original_Id System.Int32) as DELETE FROM Customer WHERE Id = @Original_Id "
				+ "Create Procedure CustInsert(@Id System.Int32, @Name System.String) as INSERT INTO Customer (Id, Name) VALUES (@Id, @Name)", CommandType.Text).ExecuteNonQuery();
			DataSetDataAdapter adapter = new DataSetDataAdapter();
			adapter.SelectCommand = Command(connection, "CustSelect", CommandType.StoredProcedure);
			adapter.UpdateCommand = Command(connection, "CustUpdate", CommandType.StoredProcedure);
			adapter.DeleteCommand = Command(connection, "CustDelete", CommandType.StoredProcedure);
			adapter.InsertCommand = Command(connection, "CustInsert", CommandType.StoredProcedure);
			DataSetCommandBuilder builder = new DataSetCommandBuilder();
			builder.DataAdapter = adapter;
			// RefreshSchema fills in the parameter metadata of the existing procedure commands.
			builder.RefreshSchema();

			DataSetParameter active = (DataSetParameter)adapter.SelectCommand.Parameters["@Active"];
			// @Active takes its source column from the column it is compared with in the WHERE,
			// and its type from the declared System.Boolean.
			Assert.AreEqual("Active", active.SourceColumn);
			Assert.AreEqual(typeof(bool), active.CoreType);
			DataSetParameter name = (DataSetParameter)adapter.UpdateCommand.Parameters["@Name"];
			Assert.AreEqual("CustomerName", name.SourceColumn);
			// A parameter without the @Original_ prefix is bound to the Current row version.
			Assert.AreEqual(DataRowVersion.Current, name.SourceVersion);
			DataSetParameter id = (DataSetParameter)adapter.UpdateCommand.Parameters["@Original_Id"];
			Assert.AreEqual("Id", id.SourceColumn);
			Assert.AreEqual(DataRowVersion.Original, id.SourceVersion);
			Assert.AreEqual(typeof(int), id.CoreType);
			Assert.AreEqual(DataRowVersion.Original, adapter.DeleteCommand.Parameters[0].SourceVersion);
			Assert.AreSame(adapter.InsertCommand, builder.GetInsertCommand());
			Assert.AreEqual("CustomerName", adapter.InsertCommand.Parameters["@Name"].SourceColumn);
			// Only the declared parameters are present; none are added for other Customer columns.
			Assert.AreEqual(2, adapter.InsertCommand.Parameters.Count);
		}

		[Test]
		public void XSqlParsesDefinitions()
		{
			ArrayList procedures = new xSQLController().Parse("Create Procedure Listing(@Id System.Int32, @Name System.String) as "
				+ "SELECT o.OrderId AS Number, c.Name FROM Orders o JOIN Customer c ON o.CustomerId = c.Id WHERE c.Id = @Id "
				+ "Create Procedure Purge as DELETE FROM Orders");
			Assert.AreEqual(2, procedures.Count);
			StoredProcedure listing = (StoredProcedure)procedures[0];
			Assert.AreEqual("Listing", listing.Name);
			Assert.AreEqual(new DictionaryEntry("@Name", "System.String"), listing.Parameters[1]);
			// TableNames holds the real table names rather than the aliases o and c.
			Assert.AreEqual(new string[] { "Orders", "Customer" }, listing.TableNames.ToArray());
			// SelectFields keep the alias prefixes and drop the AS part.
			Assert.AreEqual(new string[] { "o.OrderId", "c.Name" }, new ArrayList(listing.SelectFields).ToArray());
			Hashtable aliases = new Hashtable();
			listing.GetReverseFieldAliasHash(aliases);
			// Only aliased fields appear in the reverse hash, keyed by field with the alias as
			// value.
			Assert.AreEqual(1, aliases.Count);
			Assert.AreEqual("Number", aliases["o.OrderId"]);
			StoredProcedure purge = (StoredProcedure)procedures[1];
			Assert.AreEqual("Purge", purge.Name);
			// Statement is the text after "as"; a procedure without a parameter list has no
			// parameters.
			Assert.AreEqual("DELETE FROM Orders", purge.Statement);
			Assert.AreEqual(0, purge.Parameters.Count);
		}

		[Test]
		public void XSqlRunsPlainSqlProceduresAndSystemProcedures()
		{
			DataSetConnection connection = Connect();
			connection.Open();
			int rows;
			// Column types may be given as SQL types or as a quoted .NET type name;
			// sp_getFieldDefinitions below reports each one as a .NET type.
			Command(connection, "CREATE TABLE Item (Id INT PRIMARY KEY, Done BIT, Label VARCHAR(20), Price \"System.Decimal\")", CommandType.Text).ExecuteNonQuery();
			// A non-query returns null from Execute and sets rows to the affected count, here 2
			// for a two-row VALUES list.
			Assert.IsNull(Command(connection, "INSERT INTO Item VALUES (1, 0, 'a', 2.5), (2, 1, 'b', 3)", CommandType.Text).Execute(out rows));
			Assert.AreEqual(2, rows);
			Command(connection, "Create Procedure Items(@Label System.String) as SELECT Id, Label AS Name, Done, Price FROM Item WHERE Label = @Label", CommandType.Text).ExecuteNonQuery();
			DataSetCommand call = Command(connection, "Items", CommandType.StoredProcedure);
			call.Parameters.Add(new DataSetParameter("@Label", "b"));
			// A procedure call returns a DataSet whose table is named after the source table and
			// keeps its primary key.
			DataTable items = ((DataSet)call.Execute(out rows)).Tables[0];
			Assert.AreEqual(1, rows);
			Assert.AreEqual("Item", items.TableName);
			Assert.AreEqual("Id", items.PrimaryKey[0].ColumnName);
			// The stored 1 for Done reads back as true, and Price comes back as a decimal.
			Assert.AreEqual(new object[] { 2, "b", true, 3m }, items.Rows[0].ItemArray);

			// For system procedures, the first parameter's value supplies the table or procedure
			// name, even though the parameter is still named @Label.
			call.CommandText = "sp_getFieldDefinitions";
			call.Parameters[0].Value = "Item";
			DataTable fields = ((DataSet)call.Execute(out rows)).Tables[0];
			Assert.AreEqual(new object[] { "Id", "System.Int32" }, fields.Rows[0].ItemArray);
			Assert.AreEqual(new object[] { "Done", "System.Boolean" }, fields.Rows[1].ItemArray);
			Assert.AreEqual(new object[] { "Label", "System.String" }, fields.Rows[2].ItemArray);
			Assert.AreEqual(new object[] { "Price", "System.Decimal" }, fields.Rows[3].ItemArray);
			call.CommandText = "sp_getStoredProcedureParameters";
			call.Parameters[0].Value = "Items";
			Assert.AreEqual(new object[] { "@Label", "System.String" }, ((DataSet)call.Execute(out rows)).Tables[0].Rows[0].ItemArray);
			call.CommandText = "sp_getOriginalQuery";
			// sp_getOriginalQuery returns the full definition text as a scalar.
			Assert.AreEqual("Create Procedure Items(@Label System.String) as SELECT Id, Label AS Name, Done, Price FROM Item WHERE Label = @Label", call.ExecuteScalar());
			call.CommandText = "sp_getColumnAliasMappings";
			DataTable mappings = ((DataSet)call.Execute(out rows)).Tables[0];
			// Each mapping row holds alias, table and base column; the PrimaryKeyTable extended
			// property names the table.
			Assert.AreEqual(new object[] { "Name", "Item", "Label" }, mappings.Rows[0].ItemArray);
			Assert.AreEqual("Item", mappings.ExtendedProperties["PrimaryKeyTable"]);
			call.CommandText = "Missing";
			// An unknown procedure name throws DataException.
			Assert.Throws<DataException>(delegate { call.Execute(out rows); });
			connection.Close();
		}
	}
}

/*
 * Derives the insert, update and delete commands of a DataSetDataAdapter from its select command.
 * Setting DataAdapter or calling RefreshSchema calls GenerateCommands, which for a text select
 * turns the text into a procedure declaration, parses it with xSQLController and sends the result
 * through ProcessSelectCommand and CreateCommands to produce parameterized SQL commands placed on
 * the adapter. For a stored-procedure select it keeps the adapter's commands and reloads their
 * parameter lists from the server in AddParameters, mapping names through aliases of the select's
 * original query. _connection has to be set before any server lookup, and every run replaces the
 * commands handed out by the Get methods.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.ComponentModel;

using Sage.Data;
using Sage.Data.AOF;

using Sage.Data.CRE;

#endregion

namespace Sage.Data.DataSetXML
{
	[System.ComponentModel.ToolboxItem(false)]
	public class DataSetCommandBuilder : System.ComponentModel.Component
	{
		/// <summary>
		/// The adapter being served; assigned only through the property, whose setter regenerates
		/// immediately.
		/// </summary>
		private DataSetDataAdapter _dataAdapter = null;
		private DataSetCommand _selectCommand = new DataSetCommand();
		/// <summary>
		/// Empty instances returned by the getters until the first generation; later replaced by
		/// newly built commands or by the adapter's own.
		/// </summary>
		private DataSetCommand _insertCommand = new DataSetCommand();
		private DataSetCommand _deleteCommand = new DataSetCommand();
		private DataSetCommand _updateCommand = new DataSetCommand();

		/// <summary>
		/// Passed to each parameter built in CreateCommands; null under the parameterless
		/// constructor.
		/// </summary>
		private System.ComponentModel.IContainer _parentContainer = null;
		/// <summary>
		/// Connection for server lookups, taken from the adapter command being processed in
		/// GenerateCommands or from the caller in ProcessStoredProcedure.
		/// </summary>
		private System.Data.IDbConnection _connection = null;

		/// <summary>
		/// Column names shared by the server's field and parameter results and the local
		/// field-definition table.
		/// </summary>
		private const string NAME = "Name";
		private const string DATATYPE = "DataType";
		private const string DOT_REPLACEMENT = "_DOT_REPLADCFEMENT_";
		/// <summary>
		/// Trimmed field names that receive a current-value parameter only, with no Original_
		/// parameter and no WHERE term.
		/// </summary>
		private const string NOTES = "__NOTES__";
		private const string LINKS = "__LINKS__";


		/// <summary>
		/// The container holds this component and is also given to each generated parameter.
		/// </summary>
		public DataSetCommandBuilder(System.ComponentModel.IContainer container)
		{
			_parentContainer = container;
			container.Add(this);
			InitializeComponent();
		}

		/// <summary>
		/// A null adapter, or one lacking a select command, makes the setter throw DataException
		/// after the field has already been changed.
		/// </summary>
		public DataSetDataAdapter DataAdapter
		{
			get
			{
				return _dataAdapter;
			}
			set
			{
				_dataAdapter = value;
				GenerateCommands();
			}
		}

		/// <summary>
		/// Gives back the command from the most recent generation; call it only after DataAdapter
		/// is set or RefreshSchema has run.
		/// </summary>
		public DataSetCommand GetDeleteCommand()
		{
			return _deleteCommand;
		}

		public DataSetCommand GetInsertCommand()
		{
			return _insertCommand;
		}

		public DataSetCommand GetUpdateCommand()
		{
			return _updateCommand;
		}

		/// <summary>
		/// Runs generation again for the current adapter, replacing the commands built before.
		/// </summary>
		public void RefreshSchema()
		{
			GenerateCommands();
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Parameters generated through this instance get a null container.
		/// </summary>
		public DataSetCommandBuilder()
		{
			InitializeComponent();
		}

		#endregion

		/// <summary>
		/// Generates the three commands for an already parsed procedure on the given connection,
		/// with no adapter involved; read them back through the Get methods.
		/// </summary>
		public void ProcessStoredProcedure(Sage.Data.CRE.StoredProcedure proc, System.Data.IDbConnection connection)
		{
			_connection = connection;
			ProcessSelectCommand(proc);
		}

		/// <summary>
		/// The adapter and its select command must exist or DataException is thrown; a select that
		/// is neither text nor stored procedure falls through to the checks on the update, delete
		/// and insert commands.
		/// </summary>
		protected void GenerateCommands()
		{
			if(_dataAdapter == null || _dataAdapter.SelectCommand == null)
			{
				throw new DataException("DataAdapterNotSet");
			}

			if(_dataAdapter.SelectCommand.CommandType == CommandType.Text)
			{
				_connection = _dataAdapter.SelectCommand.Connection;

				Sage.Data.CRE.xSQLController xSQLController = new Sage.Data.CRE.xSQLController();
				// The select's parameters are declared in front of its text so the parser sees a
				// complete procedure.
				ArrayList sps = xSQLController.Parse(GenerateStoredProcedureText((DataSetCommand)_dataAdapter.SelectCommand));
				// Anything but a single parsed procedure throws.
				if(sps.Count != 1)
				{
					throw new Exception("UnexpectedParseFailure");
				}
				ProcessSelectCommand((Sage.Data.CRE.StoredProcedure)sps[0]);

				// The adapter receives new commands only on this text path.
				_dataAdapter.InsertCommand = _insertCommand;
				_dataAdapter.UpdateCommand = _updateCommand;
				_dataAdapter.DeleteCommand = _deleteCommand;
			}
			else
			{
				// Stored-procedure commands keep their text and connection; their parameter
				// collections are all that change.
				if(_dataAdapter.SelectCommand != null && _dataAdapter.SelectCommand.CommandType == CommandType.StoredProcedure)
				{
					_connection = _dataAdapter.SelectCommand.Connection;
					AddParameters((DataSetCommand) _dataAdapter.SelectCommand, null);
				}

				if(_dataAdapter.UpdateCommand != null && _dataAdapter.UpdateCommand.CommandType == CommandType.StoredProcedure)
				{
					_connection = _dataAdapter.UpdateCommand.Connection;
					// Update, delete and insert look up aliases in the select's original query;
					// the select is given null, so its names stay unmapped.
					AddParameters((DataSetCommand) _dataAdapter.UpdateCommand, GetSelectProcedure());
					// From here the getters hand out the adapter's own command.
					_updateCommand = (DataSetCommand) _dataAdapter.UpdateCommand;
				}
                
				if(_dataAdapter.DeleteCommand != null && _dataAdapter.DeleteCommand.CommandType == CommandType.StoredProcedure)
				{
					_connection = _dataAdapter.DeleteCommand.Connection;
					AddParameters((DataSetCommand) _dataAdapter.DeleteCommand, GetSelectProcedure());
					_deleteCommand = (DataSetCommand) _dataAdapter.DeleteCommand;
				}

				if(_dataAdapter.InsertCommand != null && _dataAdapter.InsertCommand.CommandType == CommandType.StoredProcedure)
				{
					_connection = _dataAdapter.InsertCommand.Connection;
					AddParameters((DataSetCommand) _dataAdapter.InsertCommand, GetSelectProcedure());
					_insertCommand = (DataSetCommand) _dataAdapter.InsertCommand;
				}
			}
		}

		protected string GenerateStoredProcedureText(DataSetCommand command)
		{
			List<string> parameters = new List<string>();
			foreach(DataSetParameter param in command.Parameters)
			{
				parameters.Add(string.Format("{0} {1}", param.ParameterName, param.CoreType.ToString()));

			}

			return string.Format("Create Procedure sp332({0}) as {1}", string.Join(", " , parameters.ToArray()), command.CommandText);

		}

		/// <summary>
		/// Merges the field definitions of every table the procedure reads into one Name and
		/// DataType table for CreateCommands; a null result for any table throws DataException.
		/// </summary>
		protected void ProcessSelectCommand(Sage.Data.CRE.StoredProcedure sp)
		{
			if(_connection == null)
			{
				throw new System.Data.DataException("InvalidDataConnection");
			}

			System.Data.DataTable fieldDefinitions = new System.Data.DataTable();
			fieldDefinitions.Columns.Add(NAME);
			fieldDefinitions.Columns.Add(DATATYPE);


			foreach(string tablename in sp.TableNames)
			{
				DataSetCommand dataCommand =  (DataSetCommand)_connection.CreateCommand();
				dataCommand.CommandText = "sp_getFieldDefinitions";
				dataCommand.CommandType = CommandType.StoredProcedure;



				dataCommand.Parameters.Add(new DataSetParameter("@TableName", tablename));

				int result;
				DataSet fieldDefinitionSet = (DataSet) dataCommand.Execute(out result);


				if(fieldDefinitionSet == null) 
				{
					throw new DataException("UnableToRetrieveFieldDefinitions");
				}

				foreach(DataRow row in fieldDefinitionSet.Tables[0].Rows)
				{
					// Joins qualify names as "table.field" to match qualified select fields: field
					// Id of Orders becomes "Orders.Id" when two tables are read, but stays "Id"
					// for one.
					fieldDefinitions.Rows.Add(new object[] {
															   (sp.TableNames.Count > 1) ? string.Format("{0}.{1}", tablename, row[NAME]) : row[NAME],
															   row[DATATYPE]
						});
				}
			}

			CreateCommands(sp, fieldDefinitions);
		}

		/// <summary>
		/// Produces text INSERT, UPDATE and DELETE statements on the first table, one parameter per
		/// select field, with updates and deletes keyed on the original values of the row.
		/// </summary>
		protected void CreateCommands(Sage.Data.CRE.StoredProcedure sp, System.Data.DataTable fieldDefinitions)
		{

			// A select list of only "*" becomes the first table's column names.
			StringCollection fields = RetrieveSelectFields(sp);

			// New commands are created each run, so no parameters carry over from before.
			_insertCommand = (DataSetCommand) _connection.CreateCommand();
			_insertCommand.CommandType = CommandType.Text;

			_updateCommand = (DataSetCommand) _connection.CreateCommand();
			_updateCommand.CommandType = CommandType.Text;

			_deleteCommand = (DataSetCommand) _connection.CreateCommand();
			_deleteCommand.CommandType = CommandType.Text;


			// Only the first table is written; with several tables, the fields of the others are
			// left out.
			string table = (string) sp.TableNames[0];
			string insert = string.Format("INSERT INTO {0} \n(", table);
			string update = string.Format("UPDATE {0} \nSET ", table);
			string delete = string.Format("DELETE FROM {0}", table);
			string values = " \nVALUES(";
			string theWhere = " \nWHERE ";

			List<string> insertFields = new List<string>();
			List<string> updateFields = new List<string>();
			List<string> whereFields = new List<string>();
			List<string> paramFields = new List<string>();

			foreach(string field in fields)
			{

			    // NOTES and LINKS fields, with or without surrounding spaces, get no Original_
			    // parameters.
			    bool generateOriginalParameters = field.Trim() != LINKS && field.Trim() != NOTES;

				string f = field.Trim();
				// A field qualified by a different table is ignored: for table Orders,
				// "Customers.Name" is skipped, while "ORDERS.Id" (case ignored) and the bare
				// "Total" are kept.
				if(f.IndexOf('.') >= 0 && !f.StartsWith(table + ".", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				// A qualified field is read from, and written to, its column by its own name.
				string column = f.Substring(f.IndexOf('.') + 1);
				// Looked up by the full field name; string when the definitions hold no match.
				Type fieldType = GetFieldType(f, fieldDefinitions);
				// "Orders.Id" yields @Orders_DOT_REPLADCFEMENT_Id and
				// @Original_Orders_DOT_REPLADCFEMENT_Id; "Total" yields @Total and
				// @Original_Total.
				string paramName = "@" + f.Replace(".", DOT_REPLACEMENT);
				string originalParamName = "@Original_" + f.Replace(".", DOT_REPLACEMENT);
				// The row column the parameter reads: the bare column, or the alias the
				// procedure's reverse alias table holds for the field, matched ignoring case.
				string parameterName = column;
				Hashtable aliases = new Hashtable(CaseInsensitiveHashCodeProvider.Default, CaseInsensitiveComparer.Default);
				sp.GetReverseFieldAliasHash(aliases);
				if(aliases.ContainsKey(f))
				{
					parameterName = aliases[f].ToString();
				}
				// Current values feed insert and update; the Original_ parameters added next
				// supply original values to find the row.
				_insertCommand.Parameters.Add(new DataSetParameter(_parentContainer, paramName, fieldType, 0, parameterName, ParameterDirection.Input, DataRowVersion.Current));
				_updateCommand.Parameters.Add(new DataSetParameter(_parentContainer, paramName, fieldType, 0, parameterName, ParameterDirection.Input, DataRowVersion.Current));

				if(generateOriginalParameters)
				{
					_updateCommand.Parameters.Add(new DataSetParameter(_parentContainer, originalParamName, fieldType, 0, parameterName, ParameterDirection.Input, DataRowVersion.Original));
					_deleteCommand.Parameters.Add(new DataSetParameter(_parentContainer, originalParamName, fieldType, 0, parameterName, ParameterDirection.Input, DataRowVersion.Original));
				}

				// Insert and SET lists name the bare column; WHERE terms keep the field as
				// written, qualified or not.
				insertFields.Add(column);
				updateFields.Add(string.Format("{0}={1}", column, paramName));
				paramFields.Add(paramName);
				if(generateOriginalParameters)
				{
					whereFields.Add(string.Format("{0}={1}", f, originalParamName));
				}

			}

			// If only NOTES or LINKS fields remain, the WHERE clause gets no terms.
			insert += string.Join(", ", insertFields.ToArray());
			update += string.Join(", ", updateFields.ToArray());
			values += string.Join(", ", paramFields.ToArray());
			theWhere += string.Join(" and ", whereFields.ToArray());

			// Customers with Id and Name yields "INSERT INTO Customers (Id, Name) VALUES(@Id,
			// @Name)" and "UPDATE Customers SET Id=@Id, Name=@Name WHERE Id=@Original_Id and
			// Name=@Original_Name", the DELETE sharing that WHERE, line breaks aside.
			_insertCommand.CommandText = string.Format("{0}) {1})", insert, values);
			_updateCommand.CommandText = string.Format("{0} {1}", update, theWhere);
			_deleteCommand.CommandText = string.Format("{0} {1}", delete, theWhere);

		}

		/// <summary>
		/// Replaces a stored-procedure command's parameters with those the server lists for the
		/// procedure named in its CommandText, turning each DataType text into a type with
		/// Type.GetType.
		/// </summary>
		private void AddParameters(DataSetCommand command, Sage.Data.CRE.StoredProcedure sp)
		{

			if(_connection == null)
			{
				throw new DataException("No valid database connection exists.");
			}

			// Queried on the command's own connection, the same one GenerateCommands has just
			// stored in _connection.
			DataSetCommand paramCommand = (DataSetCommand) command.Connection.CreateCommand();
			paramCommand.CommandText = "sp_getStoredProcedureParameters";
			paramCommand.CommandType = CommandType.StoredProcedure;
			paramCommand.Parameters.Add(new DataSetParameter("@StoredProcedureName", command.CommandText));

			int result;
			DataSet parameters = (DataSet) (paramCommand.Execute(out result));
			// Refilled on each call, so a refresh does not add the parameters twice.
			command.Parameters.Clear();
			foreach(DataRow row in parameters.Tables[0].Rows)
			{
				string parameterName = (string) row["ParameterName"];
				string typeName = (string) row[DATATYPE];

				//Strip the @ parameter marker and restore the . that cannot be used
				//in the object name.

				string originalParameterName = parameterName.Replace("@", "");
				originalParameterName = originalParameterName.Replace(DOT_REPLACEMENT, ".");

				//if it starts with "Original_" then it needs to be sourced from the Original Collection ;).

				DataRowVersion sourceDataVersion = DataRowVersion.Current;

				// Only names longer than the prefix are stripped:
				// "@Original_Orders_DOT_REPLADCFEMENT_Id" maps to Orders.Id read from the original
				// version, while "@Original_" alone stays current.
				if(originalParameterName.Length > "Original_".Length && originalParameterName.Substring(0, "Original_".Length) == "Original_")
				{
					originalParameterName = originalParameterName.Substring("Original_".Length, originalParameterName.Length - "Original_".Length);
					sourceDataVersion = DataRowVersion.Original;
				}
			
				// When a select procedure is supplied, a case-insensitive alias match replaces the
				// source column.
				string newParameterName = originalParameterName;
				if(sp != null)
				{
					Hashtable aliases = new Hashtable(CaseInsensitiveHashCodeProvider.Default, CaseInsensitiveComparer.Default);
					sp.GetReverseFieldAliasHash(aliases);
					if(aliases.ContainsKey(originalParameterName))
					{
						newParameterName = aliases[originalParameterName].ToString();
					}
				}
				// The server's parameter name is kept as is, @ and dot marker included; only the
				// source column changes.
				command.Parameters.Add(new DataSetParameter(parameterName, Type.GetType(typeName), 0, newParameterName, 
					ParameterDirection.Input, sourceDataVersion));


			}

		}

		/// <summary>
		/// Names must match exactly, including case; without a match the result is string.
		/// </summary>
		protected Type GetFieldType(string field, System.Data.DataTable fieldDefinitions)
		{
			Type retVal = typeof(string);
			foreach(DataRow row in fieldDefinitions.Rows)
			{
				if((string) row[NAME] == field)
				{
					retVal = System.Type.GetType((string) row[DATATYPE]);
					break;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Returns the parsed select list, or for a lone "*" the unqualified field names of the
		/// first table.
		/// </summary>
		protected StringCollection RetrieveSelectFields(Sage.Data.CRE.StoredProcedure sp)
		{
			if(sp.SelectFields.Count == 1 && sp.SelectFields[0] == "*")
			{
				DataSetCommand dataCommand =  (DataSetCommand)_connection.CreateCommand();
				dataCommand.CommandText = "sp_getFieldDefinitions";
				dataCommand.CommandType = CommandType.StoredProcedure;
				dataCommand.Parameters.Add(new DataSetParameter("@TableName", sp.TableNames[0]));

				int result;
				DataSet fields = (DataSet) dataCommand.Execute(out result);
				StringCollection selectFields = new StringCollection();
				foreach(DataRow row in fields.Tables[0].Rows)
				{
					selectFields.Add((string) row[NAME]);
				}
				return selectFields;
			}
			else
			{
				return sp.SelectFields;
			}

		}

		#region Helper Functions

		/// <summary>
		/// For a stored-procedure select, fetches the query text behind it, parses it and returns
		/// the first procedure; null when parsing yields nothing or the select is of another type.
		/// </summary>
		private Sage.Data.CRE.StoredProcedure GetSelectProcedure()
		{
		    Sage.Data.CRE.StoredProcedure retVal = null;
			if(_dataAdapter.SelectCommand != null && _dataAdapter.SelectCommand.CommandType == CommandType.StoredProcedure)
			{
				DataSetCommand spCommand = (DataSetCommand) _dataAdapter.SelectCommand.Connection.CreateCommand();
				spCommand.CommandText = "sp_getOriginalQuery";
				spCommand.CommandType = CommandType.StoredProcedure;
				spCommand.Parameters.Add(new DataSetParameter("@StoredProcedure", _dataAdapter.SelectCommand.CommandText));

				string query = (string) spCommand.ExecuteScalar();
				Sage.Data.CRE.xSQLController controller = new Sage.Data.CRE.xSQLController();
				ArrayList sps = controller.Parse(query);
				if(sps.Count > 0)
				{
					retVal =  (Sage.Data.CRE.StoredProcedure) sps[0];
					
				}
				
			}
			return retVal;
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		protected void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion

	}
}

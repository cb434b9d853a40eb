using System;
using System.Data;
using System.IO;

using Sage.Data.AOF;
using Sage.Data.CRE;

namespace Sage.Data.CRE.Example
{
	/// <summary>
	/// Reads the first CSV file of a folder through DataAccessor, changes one row, writes it back
	/// and reads it again. Usage: Example [folder]; without a folder a small one is made.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Runs the example.
		/// </summary>
		public static void Main(string[] args)
		{
			string folder = (args.Length > 0) ? args[0] : Path.Combine(Path.GetTempPath(), "cre-example-" + Guid.NewGuid().ToString("N"));
			if (args.Length == 0)
			{
				Directory.CreateDirectory(folder);
				File.WriteAllText(Path.Combine(folder, "people.csv"), "Id,Name,City\r\n1,\"Smith, Jo\",Leeds\r\n2,Bob,York\r\n3,Cy,Hull\r\n");
			}
			string[] files = Directory.GetFiles(folder, "*.csv");
			Array.Sort(files);
			string select = "SELECT * FROM \"" + Path.GetFileNameWithoutExtension(files[0]) + "\"";

			DataAccessor accessor = new DataAccessor(new CSVConnectionInfo(folder));
			DataTable table = accessor.GetDataTable(select);
			Print("Before", files[0], table);

			int last = table.Columns.Count - 1;
			table.Rows[0][last] = table.Rows[0][last] + " (changed)";
			accessor.Update(table.DataSet, select);
			Print("After", files[0], accessor.GetDataTable(select));

			if (args.Length == 0)
			{
				Directory.Delete(folder, true);
			}
		}

		private static void Print(string title, string file, DataTable table)
		{
			Console.WriteLine(title + ": " + file);
			foreach (DataRow row in table.Rows)
			{
				Console.WriteLine("  " + string.Join(" | ", Array.ConvertAll(row.ItemArray, Convert.ToString)));
			}
		}
	}
}

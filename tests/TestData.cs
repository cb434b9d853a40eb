using System;
using System.IO;
using Microsoft.Data.Sqlite;
using NUnit.Framework;

namespace Sage.Data.CRE.Tests
{
	/// <summary>
	/// Loads TestData.sql into data folders of the engine stand-in; the first is the local folder.
	/// </summary>
	[SetUpFixture]
	public class TestData
	{
		private static string _root = Path.Combine(Path.GetTempPath(), "cre-tests-" + Guid.NewGuid().ToString("N"));

		[OneTimeSetUp]
		public void LoadLocalData()
		{
			Environment.SetEnvironmentVariable("CRE_LOCAL_DATA", CreateFolder("local"));
		}

		[OneTimeTearDown]
		public void RemoveFolders()
		{
			Directory.Delete(_root, true);
		}

		/// <summary>
		/// Makes a data folder holding the test data.
		/// </summary>
		public static string CreateFolder(string name)
		{
			string folder = Path.Combine(_root, name);
			Directory.CreateDirectory(folder);
			Run(folder, File.ReadAllText(Path.Combine(TestContext.CurrentContext.TestDirectory, "TestData.sql")));
			return folder;
		}

		/// <summary>
		/// Runs SQL on the folder's database as another program would, outside the engine.
		/// </summary>
		public static void Run(string folder, string sql)
		{
			using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(folder, DataBridge.DatabaseFileName) + ";Pooling=False"))
			{
				connection.Open();
				SqliteCommand command = connection.CreateCommand();
				command.CommandText = sql;
				command.ExecuteNonQuery();
			}
		}
	}
}

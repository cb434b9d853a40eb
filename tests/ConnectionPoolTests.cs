/*
 * Tests ConnectionPool with tsDbConnection connections to folders made by TestData. It checks that
 * released connections are reused, that RemoveConnections closes idle connections at once and busy
 * ones when they are released, and that the private CleanPool sweep closes pooled connections to
 * folders that are no longer current. The static GetConnections list shows which connections are
 * in the pool; a connection handed out is not in it until it is released.
 */
using System.Data;
using System.Reflection;
using NUnit.Framework;

namespace Sage.Data.CRE.Tests
{
	[TestFixture]
	public class ConnectionPoolTests
	{
		/// <summary>
		/// _current is made the current folder in the sweep test, and _old is a folder that is not.
		/// </summary>
		private static string _current = TestData.CreateFolder("current");
		private static string _old = TestData.CreateFolder("old");
		private ConnectionPool _pool = new ConnectionPool();

		/// <summary>
		/// Gets a connection and releases it at once, so it is left idle in the pool when pooling
		/// is on.
		/// </summary>
		private IDbConnection Pooled(string connectionString)
		{
			IDbConnection connection = _pool.GetConnection(connectionString);
			_pool.ReleaseConnection(connection);
			return connection;
		}

		private static void CleanPool()
		{
			// CleanPool is private and static, so reflection calls it with one null argument to
			// run a sweep on demand.
			typeof(ConnectionPool).GetMethod("CleanPool", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { null });
		}

		[Test]
		public void ReleasedConnectionsAreReused()
		{
			// Each test uses its own uid, so its connection string differs from the other tests'
			// strings and their pooled connections are not handed out here.
			string connectionString = "provider=Accounting Data;dbq=" + _current + ";uid=reuse;pwd=p;";
			IDbConnection connection = _pool.GetConnection(connectionString);
			Assert.IsInstanceOf<tsDbConnection>(connection);
			Assert.AreEqual(ConnectionState.Open, connection.State);
			// A connection that has been handed out is not listed; releasing it puts it back into
			// GetConnections.
			Assert.IsFalse(ConnectionPool.GetConnections().Contains(connection));
			_pool.ReleaseConnection(connection);
			Assert.AreSame(connection, _pool.GetConnection(connectionString));
			_pool.ReleaseConnection(connection);
			// The same connection was released twice, once after each checkout, but it is listed
			// only once.
			Assert.AreEqual(1, ConnectionPool.GetConnections().FindAll(delegate(IDbConnection c) { return c == connection; }).Count);

			// With Pool=false, releasing the connection closes it and never adds it to the pool.
			IDbConnection unpooled = Pooled("provider=Accounting Data;dbq=" + _current + ";Pool=false;");
			Assert.AreEqual(ConnectionState.Closed, unpooled.State);
			Assert.IsFalse(ConnectionPool.GetConnections().Contains(unpooled));
		}

		[Test]
		public void RemoveConnectionsClosesIdleNowAndBusyOnRelease()
		{
			string connectionString = "provider=Accounting Data;dbq=" + _current + ";uid=remove;pwd=p;";
			IDbConnection first = _pool.GetConnection(connectionString);
			IDbConnection second = _pool.GetConnection(connectionString);
			_pool.ReleaseConnection(first);
			_pool.ReleaseConnection(second);
			// Both connections were released, so one of them is handed out again. Which one is not
			// fixed, so the other is taken as the idle one.
			IDbConnection busy = _pool.GetConnection(connectionString);
			IDbConnection idle = (busy == first) ? second : first;

			_pool.RemoveConnections(connectionString);
			Assert.AreEqual(ConnectionState.Closed, idle.State);
			Assert.AreEqual(ConnectionState.Open, busy.State);
			// The busy connection stays open until it is released; RemoveConnections marked it, so
			// release closes it instead of pooling it.
			_pool.ReleaseConnection(busy);
			Assert.AreEqual(ConnectionState.Closed, busy.State);
			Assert.IsFalse(ConnectionPool.GetConnections().Contains(busy));
		}

		[Test]
		public void SweepClosesConnectionsToFoldersNoLongerCurrent()
		{
			// Both the accounting and the estimating-database infos point at _current, so the
			// sweep keeps connections to _current and closes those to _old.
			CurrentConnectionInfo.SetAccountingInfo(new AccountingConnectionInfo(_current));
			CurrentConnectionInfo.SetEstimatingDatabaseInfo(new EstimatingDatabaseConnectionInfo(_current));
			IDbConnection current = Pooled("provider=Accounting Data;dbq=" + _current + ";");
			IDbConnection old = Pooled("provider=Accounting Data;dbq=" + _old + ";");
			IDbConnection oldEstimating = Pooled("provider=Estimating Database;dbq=" + _old + ";");
			// AutoRemove=false keeps this connection to _old in the pool and open through the
			// sweep.
			IDbConnection kept = Pooled("provider=Accounting Data;dbq=" + _old + ";AutoRemove=false;");
			// This System connection does not name _old but is closed while pooled, so the sweep
			// drops it.
			IDbConnection closed = Pooled("provider=System;dbq=local;uid=closed;pwd=p;");
			closed.Close();

			CleanPool();
			Assert.IsTrue(ConnectionPool.GetConnections().Contains(current));
			Assert.IsTrue(ConnectionPool.GetConnections().Contains(kept));
			Assert.IsFalse(ConnectionPool.GetConnections().Contains(old));
			Assert.IsFalse(ConnectionPool.GetConnections().Contains(oldEstimating));
			Assert.IsFalse(ConnectionPool.GetConnections().Contains(closed));
			Assert.AreEqual(ConnectionState.Closed, old.State);
			Assert.AreEqual(ConnectionState.Open, kept.State);
		}
	}
}

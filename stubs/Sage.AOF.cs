// Stand-in for the outside library Sage.AOF (the application session): only the members that
// Sage.Data.CRE calls, written from those calls.
using System.Collections;
using System.Net;
using System.Security;

namespace Sage.AOF
{
	/// <summary>
	/// Names of the values that applications keep in the working set and the session.
	/// </summary>
	public sealed class Constants
	{
		private Constants()
		{
		}

		/// <summary>
		/// The working-set key of the application's session.
		/// </summary>
		public static string Session
		{
			get { return "Session"; }
		}

		/// <summary>
		/// The session key of the suite name.
		/// </summary>
		public static string Suite
		{
			get { return "Suite"; }
		}
	}

	/// <summary>
	/// A session's values, read by name.
	/// </summary>
	public interface ISession
	{
		/// <summary>
		/// Gets the value kept under the name, or null.
		/// </summary>
		object GetObject(string name);
	}

	/// <summary>
	/// An application's session: named values, some of them kept secured.
	/// </summary>
	public class Session : ISession
	{
		private Hashtable _values = new Hashtable();

		/// <summary>
		/// Gets the value kept under the name, or null.
		/// </summary>
		public object GetObject(string name)
		{
			return _values[name];
		}

		/// <summary>
		/// Keeps a value under the name.
		/// </summary>
		public void SetObject(string name, object value)
		{
			_values[name] = value;
		}

		/// <summary>
		/// Gets the string kept under the name, or null.
		/// </summary>
		public string GetString(string name)
		{
			return (string)GetObject(name);
		}

		/// <summary>
		/// Keeps a string under the name.
		/// </summary>
		public void SetString(string name, string value)
		{
			SetObject(name, value);
		}

		/// <summary>
		/// Gets the string kept secured under the name, or null.
		/// </summary>
		public string GetSecuredString(string name)
		{
			SecureString secured = (SecureString)GetObject(name);
			if (secured == null)
				return null;
			return new NetworkCredential(string.Empty, secured).Password;
		}

		/// <summary>
		/// Keeps a string under the name as a SecureString, never as plain text.
		/// </summary>
		public void SetSecuredString(string name, string value)
		{
			SetObject(name, value == null ? null : new NetworkCredential(string.Empty, value).SecurePassword);
		}
	}
}

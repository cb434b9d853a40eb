// Stand-in for the outside library Sage.Diagnostics (exception handling and argument checks):
// only the members that Sage.Data.CRE calls, written from those calls.
using System;
using System.Collections;

namespace Sage.Diagnostics
{
	/// <summary>
	/// What an exception handler does with an exception.
	/// </summary>
	public enum Action
	{
		/// <summary>Not decided yet.</summary>
		Undecided,
		/// <summary>Nothing; the exception is left to the caller.</summary>
		NoAction,
		/// <summary>The custom handler takes it.</summary>
		Custom,
		/// <summary>The custom handler reports it and the caller goes on.</summary>
		ShowMessageAndContinue,
		/// <summary>The exception is thrown again as it is, stopping the caller.</summary>
		Interrupt,
		/// <summary>A new exception saying what was handled is thrown, the original inside.</summary>
		RethrowWithAdditionalInformation
	}

	/// <summary>
	/// Takes an exception that a handler chose to handle.
	/// </summary>
	public delegate void CustomHandler(Exception ex);

	/// <summary>
	/// Handles exceptions by type: each registered type has an action and a custom handler.
	/// </summary>
	public class ExceptionHandler
	{
		private Hashtable _handledExceptions = new Hashtable();
		private Action _unhandledAction = Action.NoAction;
		private CustomHandler _unhandledHandler;

		/// <summary>
		/// Registers the action and custom handler for exceptions of exactly this type.
		/// </summary>
		protected void AddHandledException(Type exceptionType, Action action, CustomHandler customHandler)
		{
			_handledExceptions[exceptionType] = new object[] { action, customHandler };
		}

		/// <summary>
		/// Sets what is done with exceptions of no registered type.
		/// </summary>
		protected void UnhandledExceptionAction(Action action, CustomHandler customHandler)
		{
			_unhandledAction = action;
			_unhandledHandler = customHandler;
		}

		/// <summary>
		/// Handles the exception; returns false when it is left to the caller. Interrupt and
		/// RethrowWithAdditionalInformation throw.
		/// </summary>
		public bool HandleException(Exception ex)
		{
			Action action = Action.Undecided;
			CustomHandler customHandler = null;
			if (!CanHandleException(ex, ref action, ref customHandler))
				return false;

			switch (action)
			{
				case Action.Interrupt:
					throw ex;
				case Action.RethrowWithAdditionalInformation:
					throw new ApplicationException(GetType().Name + " could not handle " + ex.GetType().FullName + ": " + ex.Message, ex);
				case Action.Custom:
				case Action.ShowMessageAndContinue:
					if (customHandler != null)
						customHandler(ex);
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Finds the action for the exception's type, else the unhandled action when one is set.
		/// </summary>
		protected virtual bool CanHandleException(Exception ex, ref Action action, ref CustomHandler customHandler)
		{
			object[] entry = (object[])_handledExceptions[ex.GetType()];
			if (entry != null)
			{
				action = (Action)entry[0];
				customHandler = (CustomHandler)entry[1];
				return true;
			}
			action = _unhandledAction;
			customHandler = _unhandledHandler;
			return action != Action.NoAction;
		}
	}

	/// <summary>
	/// The text that reports an error.
	/// </summary>
	public class ExceptionErrorInfo
	{
		/// <summary>The summary.</summary>
		public string ErrorSummary = string.Empty;
		/// <summary>The details.</summary>
		public string ErrorDetails = string.Empty;
		/// <summary>The footnote.</summary>
		public string ErrorFootnote = string.Empty;
	}

	/// <summary>
	/// Reports an error's text.
	/// </summary>
	public delegate void ErrorReportedHandler(object sender, ExceptionErrorInfo errorInfo);

	/// <summary>
	/// An exception handler whose ReportException turns the exception into error text and
	/// reports it through ErrorReported.
	/// </summary>
	[Serializable]
	public class ReportErrorExceptionHandler : ExceptionHandler
	{
		/// <summary>
		/// Raised with the text of each reported exception.
		/// </summary>
		public event ErrorReportedHandler ErrorReported;

		/// <summary>
		/// Translates the exception into error text and reports it.
		/// </summary>
		protected void ReportException(Exception ex)
		{
			ExceptionErrorInfo errorInfo = new ExceptionErrorInfo();
			TranslateExceptionToErrorInfo(ex, ref errorInfo);
			if (ErrorReported != null)
				ErrorReported(this, errorInfo);
		}

		/// <summary>
		/// Fills the error text; by default the summary is the message.
		/// </summary>
		protected virtual void TranslateExceptionToErrorInfo(Exception e, ref ExceptionErrorInfo errorInfo)
		{
			errorInfo.ErrorSummary = e.Message;
		}
	}

	/// <summary>
	/// Checks arguments.
	/// </summary>
	public sealed class ArgumentValidator
	{
		private ArgumentValidator()
		{
		}

		/// <summary>
		/// Throws ArgumentNullException when the value is null.
		/// </summary>
		public static void ValidateNonNullReference(object value, string name, string source)
		{
			if (value == null)
				throw new ArgumentNullException(name, source + ": " + name + " is null.");
		}

		/// <summary>
		/// Throws ArgumentException when the string is null or empty.
		/// </summary>
		public static void ValidateNonEmptyString(string value, string name, string source)
		{
			if (string.IsNullOrEmpty(value))
				throw new ArgumentException(source + ": " + name + " is null or empty.", name);
		}
	}
}

/*
 * Tests two exception handlers. DataExceptionHandler passes messages of data-related exceptions to
 * a callback. PervasiveExceptionHandler translates exceptions into an ExceptionErrorInfo that it
 * raises through ErrorReported. HandleException returns true when the exception is handled and
 * false when the caller must deal with it. TSMarshalDataException carries a status code, an
 * operation and a context, and the texts chosen depend on both the code and the operation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security;
using NUnit.Framework;
using Sage.Data.CRE.Transactional;
using Sage.Diagnostics;

namespace Sage.Data.CRE.Tests
{
	[TestFixture]
	public class ExceptionHandlerTests
	{
		private List<string> _messages = new List<string>();
		private ExceptionErrorInfo _info;

		private void Report(string message, Exception ex)
		{
			_messages.Add(message);
		}

		/// <summary>
		/// A new handler is created for each call, and the call asserts that the exception was
		/// handled before returning the captured info.
		/// </summary>
		private ExceptionErrorInfo Translate(Exception ex)
		{
			PervasiveExceptionHandler handler = new PervasiveExceptionHandler();
			_info = null;
			handler.ErrorReported += delegate(object sender, ExceptionErrorInfo info) { _info = info; };
			Assert.IsTrue(handler.HandleException(ex));
			return _info;
		}

		private static TSMarshalDataException Marshal(tsErrorCodes code, string operation, string context)
		{
			// The message embeds the numeric status code so the assertions can match it.
			return new TSMarshalDataException(code, operation, context, "status " + (int)code);
		}

		[Test]
		public void DataExceptionHandlerReportsDataErrors()
		{
			DataExceptionHandler handler = new DataExceptionHandler(Report);
			Assert.IsTrue(handler.HandleException(new DataException("data")));
			Assert.IsTrue(handler.HandleException(new ConstraintException("constraint")));
			Assert.IsTrue(handler.HandleException(new SecurityException("security")));
			Assert.IsTrue(handler.HandleException(Marshal(tsErrorCodes.StatusCode_INVALID_DIRECTORY, "Open", "C:\\Co")));
			Assert.IsTrue(handler.HandleException(Marshal(tsErrorCodes.StatusCode_DUPLICATE_KEY, "Insert APM", "")));
			// A marshal exception with a context is reported as context, ". " and message; with an
			// empty context only the message is reported. Other exceptions report their own
			// message.
			CollectionAssert.AreEqual(new string[] { "data", "constraint", "security", "C:\\Co. status 35", "status 5" }, _messages);
		}

		[Test]
		public void DataExceptionHandlerLeavesDeadlocksInterruptsAndRethrows()
		{
			DataExceptionHandler handler = new DataExceptionHandler(Report);
			// These two statuses return false and report nothing.
			Assert.IsFalse(handler.HandleException(Marshal(tsErrorCodes.KEY_MARKED_FOR_DELETION, "Read", "")));
			Assert.IsFalse(handler.HandleException(Marshal(tsErrorCodes.BTRV_INTERFACE_ERROR, "Read", "")));
			// OutOfMemoryException passes through unwrapped, while an unrecognised exception is
			// rethrown inside an ApplicationException whose inner exception is the original.
			Assert.Throws<OutOfMemoryException>(delegate { handler.HandleException(new OutOfMemoryException()); });
			InvalidOperationException unknown = new InvalidOperationException("unknown");
			ApplicationException rethrown = Assert.Throws<ApplicationException>(delegate { handler.HandleException(unknown); });
			Assert.AreSame(unknown, rethrown.InnerException);
			Assert.IsEmpty(_messages);
		}

		[Test]
		public void PervasiveHandlerTranslatesConflictsAndStatuses()
		{
			ExceptionErrorInfo info = Translate(new Sage.Data.DataConflictException("changed"));
			Assert.AreEqual("Data conflict", info.ErrorSummary);
			Assert.AreEqual("Please ensure that all other users have closed their connection and try again.", info.ErrorDetails);
			StringAssert.StartsWith("Failing to close connection", info.ErrorFootnote);

			// The summary is the exception message, and the details are chosen by status code.
			info = Translate(Marshal(tsErrorCodes.StatusCode_FILE_ALREADY_OPENED, "Read APM", ""));
			Assert.AreEqual("status 85", info.ErrorSummary);
			StringAssert.StartsWith("This database file is currently open", info.ErrorDetails);
			StringAssert.StartsWith("Data file could not be found", Translate(Marshal(tsErrorCodes.StatusCode_FILE_NOT_FOUND_OR_CANT_CREATE_A_TEMP_FILE, "Read APM", "")).ErrorDetails);
			StringAssert.StartsWith("The configured login user", Translate(Marshal(tsErrorCodes.StatusCode_INVALID_DIRECTORY, "Open", "")).ErrorDetails);

			// The footnote depends on the operation: "Read APM" gets one, while "Read QXM" gets an
			// empty string.
			info = Translate(Marshal(tsErrorCodes.StatusCode_INVALID_BTRIEVE_INDEX, "Read APM", ""));
			StringAssert.StartsWith("File could be damaged", info.ErrorDetails);
			StringAssert.StartsWith("If the database is not running", info.ErrorFootnote);
			Assert.AreEqual("", Translate(Marshal(tsErrorCodes.StatusCode_INVALID_BTRIEVE_INDEX, "Read QXM", "")).ErrorFootnote);

			info = Translate(Marshal(tsErrorCodes.StatusCode_FILE_IS_NOT_THE_CORRECT_FORMAT, "Read APM", ""));
			StringAssert.Contains("DBMGR4N.exe for 64bit", info.ErrorDetails);
			Assert.AreEqual("The database file format does not match the database manager.", info.ErrorFootnote);

			// For this status the details are the operation plus ". ". An operation of "read qlm"
			// gets the dictionary text, and an empty operation gives empty details.
			Assert.AreEqual("Read APM. ", Translate(Marshal(tsErrorCodes.StatusCode_INVALID_OPERATION, "Read APM", "")).ErrorDetails);
			StringAssert.StartsWith("We were unable to connect to the dictionary file.", Translate(Marshal(tsErrorCodes.StatusCode_INVALID_OPERATION, "read qlm", "")).ErrorDetails);
			Assert.AreEqual("", Translate(Marshal(tsErrorCodes.StatusCode_INVALID_OPERATION, "", "")).ErrorDetails);
		}

		[Test]
		public void PervasiveHandlerFollowsInnerExceptionsAndLeavesKeyStatuses()
		{
			// A marshal exception wrapped as an inner exception is translated as if thrown
			// directly.
			ExceptionErrorInfo info = Translate(new Exception("outer", Marshal(tsErrorCodes.StatusCode_FILE_ALREADY_OPENED, "Read APM", "")));
			Assert.AreEqual("status 85", info.ErrorSummary);
			Assert.AreEqual("security", Translate(new SecurityException("security")).ErrorSummary);
			Assert.IsNotNull(Translate(new DataException("data", new InvalidOperationException("inner"))));

			PervasiveExceptionHandler handler = new PervasiveExceptionHandler();
			// These key statuses and an unknown exception return false here, whereas
			// DataExceptionHandler rethrows unknown exceptions.
			Assert.IsFalse(handler.HandleException(Marshal(tsErrorCodes.StatusCode_UNIQUE_KEYVALUE_NOT_FOUND, "Read", "")));
			Assert.IsFalse(handler.HandleException(Marshal(tsErrorCodes.StatusCode_DUPLICATE_KEY, "Insert", "")));
			Assert.IsFalse(handler.HandleException(new InvalidOperationException("unknown")));
		}
	}
}

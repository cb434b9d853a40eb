/*
 * Routes data-layer exceptions to a caller-supplied reporting callback, to an interrupt, or to a
 * rethrow. The constructor registers an action for each exception type. CanHandleException looks
 * at TSMarshalDataException first and sends every error code but two to ReportError. Other
 * exceptions go to the base class's registered table. ReportError builds the text passed to the
 * callback.
 */
using System;

using Sage.Data.CRE.Internal;
using Sage.Diagnostics;

namespace Sage.Data.CRE
{
	/// <summary>
	/// Exception handler that reports data related exceptions.
	/// </summary>
	public class DataExceptionHandler : ExceptionHandler
	{
		public delegate void ReportErrorHandler(string message, Exception ex);

		/// <summary>
		/// May be null; ReportError then reports nothing.
		/// </summary>
		private ReportErrorHandler _reportError;

		public DataExceptionHandler(ReportErrorHandler reportError) 
		{
			_reportError = reportError;

			// Out-of-memory interrupts instead of reporting, so no custom handler is attached.
			this.AddHandledException(typeof(OutOfMemoryException), Action.Interrupt, null);

			this.AddHandledException(typeof(System.Data.DataException), Action.ShowMessageAndContinue, new CustomHandler(this.ReportError));
			this.AddHandledException(typeof(System.Data.ConstraintException), Action.ShowMessageAndContinue, new CustomHandler(this.ReportError));
            this.AddHandledException(typeof(System.Security.SecurityException), Action.ShowMessageAndContinue, new CustomHandler(this.ReportError));
            
			// Any exception type not registered above is rethrown with added information.
			this.UnhandledExceptionAction(Action.RethrowWithAdditionalInformation, null);
		}


		public void ReportError(Exception ex)
		{
			if (_reportError != null)
			{
				string message = ex.Message;
				// A marshal exception's text becomes its context, then ". ", then its message. For
				// example, context "Saving" and message "Failed" give "Saving. Failed". An empty
				// context gives only the message.
				if (ex is Sage.Data.CRE.Transactional.TSMarshalDataException)
				{
					Sage.Data.CRE.Transactional.TSMarshalDataException tsException = (Sage.Data.CRE.Transactional.TSMarshalDataException)ex;
					message = tsException.GetContext();
					if (message != String.Empty)
						message += ". ";
					message += tsException.Message;
				}

				_reportError(message, ex);
			}
		}


		#region IExceptionHandlerActions Members

		protected override bool CanHandleException(Exception ex, ref Action action, ref CustomHandler customHandler)
		{
			bool ret = false;
			// Both ref outputs are reset first, so a declined exception never carries a stale
			// action or handler back to the caller.
			action = Action.Undecided;
			customHandler = null;
			if (ex is Sage.Data.CRE.Transactional.TSMarshalDataException)
			{
				Sage.Data.CRE.Transactional.TSMarshalDataException tsException = (Sage.Data.CRE.Transactional.TSMarshalDataException)ex;
				if (tsException != null)
				{
					// These two codes fall through with ret false and action Undecided, so the
					// handler declines them rather than reporting them.
					const tsErrorCodes deadlock = tsErrorCodes.KEY_MARKED_FOR_DELETION;
					const tsErrorCodes deadlock2 = tsErrorCodes.BTRV_INTERFACE_ERROR;
					switch(tsException.GetErrorCode())
					{
						case deadlock:
						case deadlock2:
							break;

						default:
							ret = true;
							action = Action.ShowMessageAndContinue;
							customHandler = new CustomHandler(this.ReportError);
							break;
					}
				}
			}
			else
			{
				ret = base.CanHandleException(ex, ref action, ref customHandler);
			}
				
			return ret;
		}

		#endregion
	}
}

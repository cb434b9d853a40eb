using System;
using System.Data;
using System.Globalization;
using System.Security;

using Sage.AOF;
using Sage.Data;
using Sage.Data.CRE.Internal;
using Sage.Diagnostics;
using Sage.Data.CRE.Transactional;
using Constants = Sage.Data.CRE.Internal.Constants;

namespace Sage.Data.CRE
{
    /// <summary>
    /// Provides the relevant error hadling capabilities for the Pervasive data provider.
    /// </summary>
    [Serializable]
    public class PervasiveExceptionHandler : ReportErrorExceptionHandler
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PervasiveExceptionHandler"/> class.
        /// </summary>
        public PervasiveExceptionHandler() 
        {
            // Add relevant handled exception types to the collection of handled exception types

            // Ado.NET specific errors
            AddHandledException(typeof(DataException), Action.Custom, ReportException);
            // Handlers are registered by exact type.
            AddHandledException(typeof(ConstraintException), Action.Custom, ReportException);

            // Pervasive specific errors
            AddHandledException(typeof(SecurityException), Action.Custom, ReportException);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Protected virtual method that checks to see if any errors 
        /// can be handled by this error handler class.
        /// </summary>
        /// <param name="ex">
        /// The exception to examine.
        /// </param>
        /// <param name="action">
        /// The type of action to handle this exception with.
        /// </param>
        /// <param name="customHandler">
        /// The custom handler to actually handle this exception.
        /// </param>
        /// <returns>
        /// A value indicating whether the error can be handled or not.
        /// </returns>
        /// <remarks>
        /// This method gets called for each exception in the inner exception chain of exceptions 
        /// until an exception is found that this error handler can handle.  Once an exception is 
        /// found that can be handled, the action and customHandler are extracted out and returned.
        /// </remarks>
        protected override bool CanHandleException(System.Exception ex, ref Action action, ref CustomHandler customHandler)
        {
            bool returnValue = false;

            // Both out values are reset first, so a "false" result never carries a handler from an
            // earlier call.
            action = Action.NoAction;
            customHandler = null;

            if (ex is DataConflictException)
            {
                returnValue = true;
                action = Action.Custom;
                customHandler = new CustomHandler(ReportException);
            }
            else if (ex is Sage.Data.CRE.Transactional.TSMarshalDataException)
            {
                TSMarshalDataException tsMarshalEx = (TSMarshalDataException)ex;

                // This check is always true after the type test above; the cast throws rather than
                // returning null.
                if (tsMarshalEx != null)
                {
                    switch (tsMarshalEx.GetErrorCode())
                    {
                        // Missing-key and duplicate-key statuses are not claimed here, so the
                        // caller can treat them as normal results.
                        case tsErrorCodes.StatusCode_UNIQUE_KEYVALUE_NOT_FOUND:
                        case tsErrorCodes.StatusCode_DUPLICATE_KEY:
                            // Returning false here also stops the search; inner exceptions of
                            // these two codes are never examined.
                            break;

                        default:
                            returnValue = true;
                            action = Action.Custom;
                            customHandler = new CustomHandler(ReportException);
                            break;
                    }
                }
            }
            else if (ex.InnerException != null)
            {
                // Keep descending the exception chain until a handled exception is found or
                // until our potential inner exception is null.
                returnValue = CanHandleException(ex.InnerException, 
                    ref action, 
                    ref customHandler);
                // When nothing below is handled, this exception's own type is checked in
                // HandledExceptions.
                if (!returnValue)
                    returnValue = base.CanHandleException(ex, ref action, ref customHandler);
            }
            else
            {
                // Last try - see if it's in the HandledExceptions collection
                returnValue = base.CanHandleException(ex, ref action, ref customHandler);
            }

            return returnValue;
        }

        /// <summary>
        /// Protected virtual method that translates the exception into an ExceptionErrorInfo 
        /// object.  This gets called when the custom delegate to handle the error 
        /// is configured and can be overridden to provide custom error translation.
        /// </summary>
        /// <param name="e">
        /// The exception to examine.
        /// </param>
        /// <param name="errorInfo">
        /// The error info object to populate.
        /// </param>
        protected override void TranslateExceptionToErrorInfo(System.Exception e, ref ExceptionErrorInfo errorInfo)
        {
            DataConflictException dataConflictEx = e as DataConflictException;
            TSMarshalDataException marshalEx = e as TSMarshalDataException;

            // The checks run in the same order as in CanHandleException, so the text matches the
            // handler that was chosen.
            if (dataConflictEx != null)
            {
                // Create a summary, details and footnote for this error.
                errorInfo.ErrorSummary = "Data conflict";
                errorInfo.ErrorDetails = string.Format(
                    CultureInfo.CurrentCulture,
                    Constants.PervasiveExceptionHandler_DataConflict_Details);
                errorInfo.ErrorFootnote = Constants.PervasiveExceptionHandler_DataConflict_Footnote;
            }
            else if (marshalEx != null)
            {
                tsErrorCodes pervasiveErrorCode = marshalEx.GetErrorCode();
                string errorOperation = marshalEx.GetOperation();

                // Global files are named in messages by a shared label instead of the raw
                // operation text.
                bool isOperationOnGlobalFile = _ExceptionOperationIsOnGlobalFiles(errorOperation);

                if (isOperationOnGlobalFile)
                {
                    errorOperation = Constants.PervasiveExceptionHandler_GlobalFile_Operation;
                }

                switch (pervasiveErrorCode)
                {
                    case tsErrorCodes.StatusCode_FILE_ALREADY_OPENED:
                        errorInfo.ErrorSummary = marshalEx.Message;
                        errorInfo.ErrorDetails = string.Format(
                            CultureInfo.CurrentCulture,
                            Constants.PervasiveExceptionHandler_FileInUse_Details,
                            errorOperation);
                        break;
                    case tsErrorCodes.StatusCode_FILE_NOT_FOUND_OR_CANT_CREATE_A_TEMP_FILE:
                        errorInfo.ErrorSummary = marshalEx.Message;
                        errorInfo.ErrorDetails = string.Format(
                            CultureInfo.CurrentCulture,
                            Constants.PervasiveExceptionHandler_FileNotFound_Details,
                            errorOperation);
                        break;
                    case tsErrorCodes.StatusCode_INVALID_BTRIEVE_INDEX:
                        errorInfo.ErrorSummary = marshalEx.Message;
                        errorInfo.ErrorDetails = string.Format(
                            CultureInfo.CurrentCulture,
                            Constants.PervasiveExceptionHandler_CorruptData_Details,
                            errorOperation);
                        // The corrupt-data footnote is shown only for company files, not global
                        // ones.
                        if (!isOperationOnGlobalFile)
                            errorInfo.ErrorFootnote = Constants.PervasiveExceptionHandler_CorruptData_Footnote;
                        break;
                    case tsErrorCodes.StatusCode_FILE_IS_NOT_THE_CORRECT_FORMAT:
                        errorInfo.ErrorSummary = marshalEx.Message;
                        errorInfo.ErrorDetails = string.Format(
                            CultureInfo.CurrentCulture,
                            Constants.PervasiveExceptionHandler_IncompatibleFile_Details,
                            errorOperation);
                        if (!isOperationOnGlobalFile)
                            errorInfo.ErrorFootnote = Constants.PervasiveExceptionHandler_IncompatibleFiles_Footnote;
                        break;
                    case tsErrorCodes.StatusCode_INVALID_DIRECTORY:
                        errorInfo.ErrorSummary = marshalEx.Message;
                        errorInfo.ErrorDetails = string.Format(
                            CultureInfo.CurrentCulture,
                            Constants.PervasiveExceptionHandler_SecurityError_Details,
                            errorOperation);
                        break;
                    default:
                        errorInfo.ErrorSummary = marshalEx.Message;
                        // Unknown codes show the operation text as details, with ". " added when
                        // it is not empty, for example "Read QXM. ".
                        errorInfo.ErrorDetails = errorOperation;  // We'll use this to store the operation we were performing
                        if (errorInfo.ErrorDetails != string.Empty)
                            errorInfo.ErrorDetails += ". "; // Add padding when pervasive doesn't return a blank message
                        break;
                }
            }
            else if (e.InnerException != null)
            {
                // Descends to the first inner exception this method recognises, as
                // CanHandleException does.
                TranslateExceptionToErrorInfo(e.InnerException, ref errorInfo);
            }
            else
            {
                errorInfo.ErrorSummary = e.Message;
            }
        }

        /// <summary>
        /// Returns true if one of the tables being operated
        /// on was a global table, the only know ones we have
        /// are the following: QXM{,L,R},QYM{,L,R},QLM{,L,R}
        /// </summary>
        /// <param name="sExceptionOperation"></param>
        /// <returns></returns>
        private bool _ExceptionOperationIsOnGlobalFiles(string sExceptionOperation)
        {
            bool foundOnGlobalFiles = false;

            if (!string.IsNullOrEmpty(sExceptionOperation))
            {
                // A substring match after upper-casing, so "read qxml" matches "QXM" anywhere in
                // the text.
                string compareString = sExceptionOperation.ToUpper();

                string[] globalFilePrefixes = new string[]{
                    "QXM",
                    "QYM",
                    "QLM"
                };

                for (int i = 0; i < globalFilePrefixes.Length; i++)
                {
                    if (compareString.Contains(globalFilePrefixes[i]))
                    {
                        foundOnGlobalFiles = true;
                        break; //Break out of for loop we found a match.
                    }
                }
            }

            return foundOnGlobalFiles;
        }
        #endregion
    }
}

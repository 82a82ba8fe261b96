/*
 * Holds the outcome of one sync operation: a status that starts as NotStarted, plus an optional
 * failure message and exception, and renders that state as short text for display.
 */
using System;

namespace belravo.Mobile.RAPISync.Core
{
    public class OperationResult
    {
        public enum ResultStatus
        {
            NotStarted,
            Success,
            Failed,
            Canceled,
            Ignored
        }
        ResultStatus m_Status;

        public ResultStatus Status
        {
            get { return m_Status; }
            set { m_Status = value; }
        }
        public string ReasonFailed
        {
            get { return m_ReasonFailed; }
            set { m_ReasonFailed = value; }
        }
        private string m_ReasonFailed = string.Empty;
        private Exception m_LastException;
        public Exception LastException
        {
            get { return m_LastException; }
            // Setting an exception is enough to record a failure: the status becomes Failed and
            // ReasonFailed takes the exception's message, replacing any earlier reason.
            set
            {
                m_LastException = value;
                this.Status = ResultStatus.Failed;
                ReasonFailed = value.Message;
            }
        }

        public OperationResult()
        {
            Status = ResultStatus.NotStarted;
        }

        public override string ToString()
        {
            switch (Status)
            {
                case ResultStatus.Canceled:
                    return "Canceled";
                // ReasonFailed starts empty, so a status set to Failed by hand with no reason
                // prints just the prefix.
                case ResultStatus.Failed:
                    return "Failed! Reason: " + ReasonFailed;
                case ResultStatus.NotStarted:
                    return "Waiting to Start";
                case ResultStatus.Success:
                    return "Success";
                case ResultStatus.Ignored:
                    return "Ignored";
                default:
                    return "Unknown";
            }
        }
    }
}

using System;
using System.Collections.Generic;

namespace LauncherBase
{
    /// <summary>
    /// An exception sent to Sentry. Code limits how often one kind is sent, and extraMsg goes with
    /// the report as extra data.
    /// </summary>
    public class CustomSentryException : Exception
    {
        public int Code { get; }
        public Dictionary<string, string> extraMsg;

        public CustomSentryException(int code, Exception inner, Dictionary<string, string> extra)
            : base(inner.Message, inner)
        {
            Code = code;
            extraMsg = extra;
        }
    }

    public class AnotherException : CustomSentryException
    {
        public AnotherException(int code, Exception e, Dictionary<string, string> extra)
            : base(code, e, extra)
        {
        }

        /// <summary>
        /// where names the place the exception was caught, sent as the "where" extra.
        /// </summary>
        public AnotherException(int code, Exception e, string where, Dictionary<string, string> extra)
            : base(code, e, extra != null ? new Dictionary<string, string>(extra) : new Dictionary<string, string>())
        {
            if (where != null)
                extraMsg["where"] = where;
        }
    }
}

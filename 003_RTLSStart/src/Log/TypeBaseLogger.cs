/*
 * Gives derived classes one NLog logger named after the type they pass in.
 */
using NLog;
using System;

namespace RTLSStart.Log
{
    public class TypeBaseLogger
    {
        protected Logger Log { get; }

        protected TypeBaseLogger(Type declaringType)
        {
            Log = LogManager.GetLogger(declaringType.FullName);
        }
    }
}

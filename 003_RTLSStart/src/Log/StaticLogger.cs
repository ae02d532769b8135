/*
 * Static helpers that write one message or exception to an NLog logger at a chosen level without
 * holding any logger instance. Each call resolves the logger from NLog's LogManager, either by a
 * given name or by the full name of a given type, so the caller picks the log category on every
 * call. The enum-driven Log method and the per-level methods end in the same NLog calls. The
 * per-level methods also accept a Type, and the Error and Fatal ones also accept an Exception.
 */
using System;

namespace RTLSStart.Log
{
    public static class StaticLogger
    {
        public enum EnumLogLevel
        {
            Trace,
            Debug,
            Info,
            Warn,
            Error,
            Fatal
        }

        /// <summary>
        /// Maps the level enum onto the matching NLog call through a switch. A value cast from
        /// outside the six defined members matches no case, so nothing is written.
        /// </summary>
        public static void Log(EnumLogLevel logLevel, string name, string message)
        {
            switch (logLevel)
            {
                case EnumLogLevel.Trace:
                    NLog.LogManager.GetLogger(name).Trace(message);
                    break;

                case EnumLogLevel.Debug:
                    NLog.LogManager.GetLogger(name).Debug(message);
                    break;

                case EnumLogLevel.Info:
                    NLog.LogManager.GetLogger(name).Info(message);
                    break;

                case EnumLogLevel.Warn:
                    NLog.LogManager.GetLogger(name).Warn(message);
                    break;

                case EnumLogLevel.Error:
                    NLog.LogManager.GetLogger(name).Error(message);
                    break;

                case EnumLogLevel.Fatal:
                    NLog.LogManager.GetLogger(name).Fatal(message);
                    break;
            }
        }

        /// <summary>
        /// The Type overloads use declaringType.FullName as the logger name, so a type in
        /// RTLSStart.Log logs under a name starting with RTLSStart.Log. A null type throws
        /// NullReferenceException before anything is written.
        /// </summary>
        public static void LogTrace(Type declaringType, string message)
        {
            NLog.LogManager.GetLogger(declaringType.FullName).Trace(message);
        }

        public static void LogTrace(string name, string message)
        {
            NLog.LogManager.GetLogger(name).Trace(message);
        }

        public static void LogDebug(Type declaringType, string message)
        {
            NLog.LogManager.GetLogger(declaringType.FullName).Debug(message);
        }

        public static void LogDebug(string name, string message)
        {
            NLog.LogManager.GetLogger(name).Debug(message);
        }

        public static void LogInfo(Type declaringType, string message)
        {
            NLog.LogManager.GetLogger(declaringType.FullName).Info(message);
        }

        public static void LogInfo(string name, string message)
        {
            NLog.LogManager.GetLogger(name).Info(message);
        }

        public static void LogWarn(Type declaringType, string message)
        {
            NLog.LogManager.GetLogger(declaringType.FullName).Warn(message);
        }

        public static void LogWarn(string name, string message)
        {
            NLog.LogManager.GetLogger(name).Warn(message);
        }

        public static void LogError(Type declaringType, string message)
        {
            NLog.LogManager.GetLogger(declaringType.FullName).Error(message);
        }

        public static void LogError(string name, string message)
        {
            NLog.LogManager.GetLogger(name).Error(message);
        }

        /// <summary>
        /// The Exception overloads hand the exception itself to NLog with no separate message text,
        /// so how it appears depends entirely on the configured NLog layout.
        /// </summary>
        public static void LogError(Type declaringType, Exception exception)
        {
            NLog.LogManager.GetLogger(declaringType.FullName).Error(exception);
        }

        public static void LogError(string name, Exception exception)
        {
            NLog.LogManager.GetLogger(name).Error(exception);
        }

        public static void LogFatal(Type declaringType, string message)
        {
            NLog.LogManager.GetLogger(declaringType.FullName).Fatal(message);
        }

        public static void LogFatal(string name, string message)
        {
            NLog.LogManager.GetLogger(name).Fatal(message);
        }

        public static void LogFatal(Type declaringType, Exception exception)
        {
            NLog.LogManager.GetLogger(declaringType.FullName).Fatal(exception);
        }

        public static void LogFatal(string name, Exception exception)
        {
            NLog.LogManager.GetLogger(name).Fatal(exception);
        }
    }
}

/*
 * Logging contract with four severity levels, Verbose, Info, Warn and Error. Each level offers the
 * same four overloads: a plain message, a message with extra arguments, a message with an
 * exception, and a message with both an exception and extra arguments.
 */
using System;

namespace Lantevex.QuataTor.SmartExtension.Interface
{
    public interface ILogger
    {
        void Verbose(string message);
        void Verbose(string message, params object[] args);
        void Verbose(string message, Exception ex);
        void Verbose(string message, Exception ex, params object[] args);

        void Info(string message);
        void Info(string message, params object[] args);
        void Info(string message, Exception ex);
        void Info(string message, Exception ex, params object[] args);

        void Warn(string message);
        void Warn(string message, params object[] args);
        void Warn(string message, Exception ex);
        void Warn(string message, Exception ex, params object[] args);

        void Error(string message);
        void Error(string message, params object[] args);
        void Error(string message, Exception ex);
        void Error(string message, Exception ex, params object[] args);
    }
}

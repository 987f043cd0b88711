/*
 * Declares the sink that code writes categorized messages to. Out and DOut take a category and an
 * optional timestamp, exception, stack trace and thread. Info, Warning and Error and their D forms
 * take just a message. Source file and line default through caller attributes, so callers normally
 * leave them out.
 */
#region

using System;
using System.Runtime.CompilerServices;
using System.Threading;

#endregion

namespace Velletra.Base.ProcessSys
{
    /// <summary>
    /// Takes messages by category; the D members are for debug messages.
    /// </summary>
    public interface IMessageWriter
    {
        /// <summary>
        /// Passing srcFile or srcLine explicitly replaces the caller's file and line, which the
        /// compiler would otherwise fill in.
        /// </summary>
        void Out(string cat, string msg, DateTime? timestampOverride = null, Exception originatingException = null, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1, string trace = null, Thread threadSource = null);
        void DOut(string cat, string msg, DateTime? timestampOverride = null, Exception originatingException = null, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1, string trace = null, Thread threadSource = null);
        void Info(string msg, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1);
        void DInfo(string msg, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1);
        void Warning(string msg, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1);
        void DWarning(string msg, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1);
        void Error(string msg, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1);
        /// <summary>
        /// Unlike the other overloads, this Error records no caller file or line.
        /// </summary>
        void Error(string msg, Exception e);
        void DError(string msg, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1);
        void DError(string msg, Exception e, [CallerFilePath] string srcFile = "", [CallerLineNumber] int srcLine = -1);
    }
}

/*
 * Checks that a message report records category, text and the caller's file and line. Binding
 * another report as writer passes it the earlier messages and those written while bound. An error
 * with an exception records where it was thrown, and debug output setup forwards old and new
 * messages with a prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Velletra.Base.Core;
using Velletra.Base.ProcessSys;
using Xunit;

namespace Velletra.Base.Tests.ProcessSys
{
    [Collection(GlobalHooks.Name)]
    public class MessagesReportTests
    {
        /// <summary>
        /// Yields "file:line" of its caller, the form sourceLocation is compared against.
        /// </summary>
        static string Here([CallerFilePath] string f = "", [CallerLineNumber] int l = 0) => $"{f}:{l}";

        [Fact]
        public void BoundWriterGetsMessagesWithTheirSource()
        {
            var a = new MessagesReport();
            var b = new MessagesReport();
            // Here sits on the same line as Info, so both capture the same line number.
            a.Info("x"); var infoAt = Here();
            a.Warning("w");
            using (a.BindWriterTo(b))
            {
                a.Warning("y");
            }
            // Written after the binding was disposed, so b does not get it.
            a.Error("not forwarded");
            Assert.Equal(new[] { ("info", "x"), ("warning", "w"), ("warning", "y") }, b.Messages.Select(m => (m.category, m.message)));
            Assert.Equal(infoAt, a.Messages[0].sourceLocation);
            Assert.Equal(infoAt, b.Messages[0].sourceLocation);
        }

        [Fact]
        public void ErrorWithExceptionRecordsThrowSite()
        {
            var a = new MessagesReport();
            string thrownAt = null;
            try { thrownAt = Here(); throw new InvalidOperationException("boom"); }
            catch (Exception e) { a.Error("failed", e); }
            var m = a.Messages[0];
            // The exception's message is appended after ": ".
            Assert.Equal(("error", "failed: boom"), (m.category, m.message));
            Assert.Equal(thrownAt, m.sourceLocation);
            Assert.IsType<InvalidOperationException>(m.originatingException);
        }

        [Fact]
        public void DebugOutputGetsOldAndNewMessages()
        {
            var lines = new List<string>();
            DebugOutput.MessageEventDelegate listen = (c, m) => lines.Add(c + "|" + m);
            var a = new MessagesReport();
            a.Info("old");
            DebugOutput.MessageEvent += listen;
            try
            {
                MessagesToDebugOutput.Setup(a, "pre:");
                a.Error("new");
            }
            finally
            {
                DebugOutput.MessageEvent -= listen;
            }
            Assert.Equal(2, lines.Count);
            Assert.StartsWith("info|", lines[0]);
            // Each forwarded line ends with a tab, the prefix and the message.
            Assert.EndsWith("\tpre:old", lines[0]);
            Assert.EndsWith("\tpre:new", lines[1]);
        }
    }
}

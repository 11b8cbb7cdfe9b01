/*
 * Each test sets the ThrottleToday item's "enabled" value to 7, queues an answer for the program's
 * dialog and runs the ThrottleTodayRestart.exe entry point in this process. The value is then read
 * back: after "Yes" it must be 1, and after "No" it must still be 7.
 */
using System;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>ThrottleTodayRestart's Main as a user starts it, answering its question.</summary>
    public class ThrottleTodayRestartTests : IDisposable
    {
        const string Item = @"HKEY_LOCAL_MACHINE\Software\Microsoft\Today\Items\ThrottleToday";
        readonly KeptKey kept = new KeptKey(@"Software\Microsoft\Today\Items\ThrottleToday");

        public void Dispose()
        {
            kept.Dispose();
        }

        static void StartAndAnswer(string answer)
        {
            // 7 is distinct from 1, so a run that writes nothing can be told apart from one that
            // enables the item.
            Registry.SetValue(Item, "enabled", 7);
            Dialogs.Answer(answer);
            // Main takes a string array, so Invoke gets a one-element object array that wraps an
            // empty string array.
            Assembly.LoadFrom(Path.Combine(Harness.Bin, "ThrottleTodayRestart.exe")).EntryPoint.Invoke(null, new object[] { new string[0] });
        }

        [Fact]
        public void YesReloadsThePluginAndLeavesItEnabled()
        {
            StartAndAnswer("Yes");
            Assert.Equal(1, Registry.GetValue(Item, "enabled", null));
        }

        [Fact]
        public void NoChangesNothing()
        {
            StartAndAnswer("No");
            Assert.Equal(7, Registry.GetValue(Item, "enabled", null));
        }
    }
}

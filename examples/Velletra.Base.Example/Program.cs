using System;
using Velletra.Base.Collections;
using Velletra.Base.Settings;

namespace Velletra.Base.Example
{
    public static class Program
    {
        public static void Main()
        {
            // Parse a call-like string into its function name and arguments.
            string[] args = Parse.SplitArgs("move(1.5, f(2, 3), up)", out string func);
            Console.WriteLine($"call {func} with {args.Length} args: {string.Join(" | ", args)}");

            // An observable value: print each change.
            var volume = new Setting<int>(1);
            volume.ChangedEvent += (now, before) => Console.WriteLine($"volume {before} -> {now}");
            volume.Value = 5;
            volume.Value = 7;
        }
    }
}

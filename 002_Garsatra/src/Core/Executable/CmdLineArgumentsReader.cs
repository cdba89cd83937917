/*
 * Turns slash-prefixed arguments into a key/value dictionary, where a key takes the next argument
 * as its value only if that one has no slash.
 */
using System.Collections.Generic;

namespace Core.Executable
{
    public static class CmdLineArgumentsReader
    {
        public static Dictionary<string, string> ParseCommandLineArguments(string[] args)
        {
            var result = new Dictionary<string, string>();
            for (var index = 0; index < args.Length; index++)
            {
                if (!args[index].StartsWith("/"))
                {
                    continue;
                }

                var key = args[index].Substring(1);
                var value = string.Empty;
                if (index + 1 < args.Length && !args[index + 1].StartsWith("/"))
                {
                    value = args[index + 1];
                    index++;
                }

                // A repeated key keeps its last value instead of throwing.
                result[key] = value;
            }
            return result;
        }
    }
}

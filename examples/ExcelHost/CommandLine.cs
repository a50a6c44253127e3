using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ExcelHost
{
    /// <summary>
    /// Reads the typed commands of a host; double quotes keep spaces in a word.
    /// </summary>
    public static class CommandLine
    {
        /// <summary>
        /// Reads and runs commands until the input ends or says quit; a line starting with # is a
        /// comment. An error ends the command, not the run.
        /// </summary>
        public static void Run(TextReader input, TextWriter output, Action<IList<string>> execute)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                List<string> words = Split(line);
                if (words.Count == 0 || words[0].StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                output.WriteLine("> " + line);
                if (string.Equals(words[0], "quit", StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }

                try
                {
                    execute(words);
                }
                catch (Exception exception)
                {
                    output.WriteLine("error: {0}: {1}", exception.GetType().Name, exception.Message);
                }
            }
        }

        public static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false;
            bool any = false;
            foreach (char c in line ?? string.Empty)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any)
                    {
                        words.Add(word.ToString());
                        word.Clear();
                        any = false;
                    }
                }
                else
                {
                    word.Append(c);
                    any = true;
                }
            }

            if (any)
            {
                words.Add(word.ToString());
            }

            return words;
        }
    }
}

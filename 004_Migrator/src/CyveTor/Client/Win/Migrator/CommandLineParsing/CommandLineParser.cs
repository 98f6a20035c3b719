/*
 * Turns raw program arguments into a command name plus a map of recognised options. Parse takes
 * the first argument as the command and walks the rest with a ParseState cursor, matching each
 * item against the given options and skipping items that match none. A value option consumes the
 * following item, a flag records an empty string, and each result is keyed by the option's
 * declared name, so "--datadir x" is stored under "--DataDir".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveTor.Client.Win.Migrator.CommandLineParsing
{
    public class CommandLineParser
    {
        public static CommandLineParserResult Parse(string[] args, params CommandLineParameter[] commandLineParameters)
        {
            ArgumentBuffer buffer = new ArgumentBuffer();
            buffer.Items = args;
            // With no arguments at all the result is null rather than an empty result, so callers
            // must check for null.
            if (buffer.Items.Length < 1)
            {
                return null;
            }
            string commandName = buffer.Items[0];
            ParseState state = new ParseState();
            state.Index = 1;
            state.Arguments = buffer;
            // Case-insensitive keys let a lookup such as "--datadir" find "--DataDir".
            Dictionary<string, string> parameterValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            while (state.Index < state.Arguments.Items.Length)
            {
                CommandLineParameter commandLineParameter = commandLineParameters.FirstOrDefault(state.MatchesName);
                if (commandLineParameter != null)
                {
                    string value = null;
                    if (commandLineParameter.HasValue)
                    {
                        // The following item becomes the value even if it looks like another
                        // option name.
                        state.Index++;
                        // A value option given last has no value; value stays null and the option
                        // is left out.
                        if (state.Arguments.Items.Length > state.Index)
                        {
                            value = state.Arguments.Items[state.Index];
                        }
                    }
                    else
                    {
                        value = string.Empty;
                    }
                    if (value != null)
                    {
                        // When an option repeats, the first value is kept and later ones are
                        // consumed but ignored.
                        if (!parameterValues.ContainsKey(commandLineParameter.Name))
                        {
                            parameterValues.Add(commandLineParameter.Name, value);
                        }
                    }
                }
                // Moves past the current item, and for a value option also past the value just
                // read.
                state.Index++;
            }
            return new CommandLineParserResult(commandName, parameterValues);
        }

        internal sealed class ArgumentBuffer
        {
            public string[] Items;
        }

        internal sealed class ParseState
        {
            public int Index;
            public ArgumentBuffer Arguments;

            internal bool MatchesName(CommandLineParameter parameter)
            {
                return string.Equals(parameter.Name, Arguments.Items[Index], StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}

/*
 * Holds what the parser produced: the command name from the first argument and the option values
 * keyed by option name, with keys that ignore case when the parser builds them.
 */
using System.Collections.Generic;

namespace CyveTor.Client.Win.Migrator.CommandLineParsing
{
    public class CommandLineParserResult
    {
        private readonly string _command;
        private readonly IReadOnlyDictionary<string, string> _parameters;
        public string Command => _command;
        public IReadOnlyDictionary<string, string> Parameters => _parameters;

        public CommandLineParserResult(string command, IReadOnlyDictionary<string, string> parameters)
        {
            _command = command;
            _parameters = parameters;
        }
    }
}

/*
 * Describes one option the migrator accepts: its literal switch name and whether the argument
 * after it is read as its value.
 */
namespace CyveTor.Client.Win.Migrator.CommandLineParsing
{
    public class CommandLineParameter
    {
        private readonly string _name;
        private readonly bool _hasValue;
        public string Name => _name;
        public bool HasValue => _hasValue;

        public CommandLineParameter(string name, bool hasValue)
        {
            _name = name;
            _hasValue = hasValue;
        }
    }
}

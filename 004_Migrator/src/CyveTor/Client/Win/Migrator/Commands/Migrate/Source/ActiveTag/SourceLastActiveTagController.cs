/*
 * Plain mutable holder for a single controller name string, read from migration source data.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    public class SourceLastActiveTagController
    {
        private string _controllerName;
        public string ControllerName
        {
            get { return _controllerName; }
            set { _controllerName = value; }
        }
    }
}

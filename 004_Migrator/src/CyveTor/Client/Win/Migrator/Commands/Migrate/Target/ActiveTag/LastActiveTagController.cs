/*
 * Holds the controller name of the last active tag; it cannot change after construction.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastActiveTagController
    {
        public string ControllerName { get; }

        public LastActiveTagController(string controllerName)
        {
            ControllerName = controllerName;
        }
    }
}

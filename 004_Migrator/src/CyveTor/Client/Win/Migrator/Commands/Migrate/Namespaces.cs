// Namespaces that files name in using directives but that hold no type this program needs.
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Commands
{
}

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Tags
{
}

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets.Tags
{
}

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag.Tag
{
}

/*
 * Holds one timeline entry of a server's settings as two strings, a schema name and a home value.
 * Both are set through properties after the parameterless constructor creates the object.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server
{
    public class SettingsServerTimelineDto
    {
        private string schemaName;
        private string home;
        public string SchemaName
        {
            get
            {
                return schemaName;
            }

            set
            {
                schemaName = value;
            }
        }

        public string Home
        {
            get
            {
                return home;
            }

            set
            {
                home = value;
            }
        }

        public SettingsServerTimelineDto()
        {
        }
    }
}

/*
 * Parses the stored text of a Moves timeline and copies its category and activity into a two-entry
 * target property dictionary.
 */
using System.Collections.Generic;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.Moves
{
    public static class MovesHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var movesTextData = new MovesTextData(textData);

            {
                properties = new Dictionary<string, object>
                    {
                        { "MovesCategory", movesTextData.Category },
                        { "MovesActivity", movesTextData.Activity }
                    };
            }
            // Once parsing returns there is no failure path, so the result is always true.
            return true;
        }
    }
}

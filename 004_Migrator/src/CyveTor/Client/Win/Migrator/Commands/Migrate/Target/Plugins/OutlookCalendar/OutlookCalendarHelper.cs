/*
 * Parses the stored text of an Outlook calendar timeline and carries its folder id and folder
 * filter over as target properties, always reporting success.
 */
using System.Collections.Generic;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.OutlookCalendar
{
    public static class OutlookCalendarHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var outlookCalendarTextData = new OutlookCalendarTextData(textData);

            {
                // Values are copied as parsed, so a null folder filter stays null in the
                // dictionary.
                properties = new Dictionary<string, object>
                {
                    { "FolderId", outlookCalendarTextData.FolderId },
                    { "FolderFilter", outlookCalendarTextData.FolderFilter },
                };
            }
            return true;
        }
    }
}

/*
 * Describes one migrated server's settings as plain properties. A static map, shared by all
 * instances, pairs strings with source ApproveServerTagsType values. The static constructor builds
 * that map once, before the type is first used.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server
{
    public class SettingsServerDto
    {
        /// <summary>
        /// The field is readonly, so its reference cannot be replaced after the static constructor
        /// sets it, though the map's contents are not fixed by that.
        /// </summary>
        public static readonly Oblatix.CyveTor.Shared.BiDictionary<string, CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server.ApproveServerTagsType> ApproveServerTagsTypeMap;
        public string Id { get; set; }
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string AccessToken { get; set; }
        /// <summary>
        /// Because this is nullable, a server can have no sync interval.
        /// </summary>
        public System.Nullable<int> SyncInterval { get; set; }
        public bool IsSyncPaused { get; set; }
        public string ApproveTagsType { get; set; }
        public System.Collections.Generic.KeyValuePair<string, string>[] DefaultRequestHeaders { get; set; }
        public SettingsServerTimelineDto[] Timelines { get; set; }
        public string Key { get; set; }
        public object Value { get; set; }
        public SettingsServerDto()
        {
        }

        static SettingsServerDto()
        {
            // The map is filled in a local variable and assigned to the field only after all three
            // entries are added.
            Oblatix.CyveTor.Shared.BiDictionary<string, CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server.ApproveServerTagsType> map = new Oblatix.CyveTor.Shared.BiDictionary<string, CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server.ApproveServerTagsType>();
            aic.fje(map, ResourceLoader.LookupString(17709), (CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server.ApproveServerTagsType)ConstantHelper.GetValue(0));
            aic.fje(map, ResourceLoader.LookupString(17686), (CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server.ApproveServerTagsType)ConstantHelper.GetValue(4));
            aic.fje(map, ResourceLoader.LookupString(17683), (CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server.ApproveServerTagsType)ConstantHelper.GetValue(3));
            ApproveServerTagsTypeMap = map;
        }
    }
}

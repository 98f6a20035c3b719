namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    /// <summary>
    /// A tag source instance; Id is given by the target store when the document is created.
    /// </summary>
    public class TagSourceInstanceDocument
    {
        public int Id { get; set; }
        public string ServiceProviderId { get; set; }
        public string Name { get; set; }
        public string[] StartingTags { get; set; }
        public bool IsApprovedTagSource { get; set; }
        public string SerializedSettings { get; set; }
    }
}

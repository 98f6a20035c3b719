namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    /// <summary>
    /// The tag and note combinations one tag source instance offers, under the instance's new id.
    /// </summary>
    public class TagCombinationListDto
    {
        public int TagSourceInstanceId { get; set; }
        public TagCombinationDto[] Combinations { get; set; }
    }

    public class TagCombinationDto
    {
        public string[] Tags { get; set; }
        public string Notes { get; set; }
    }
}

/*
 * Holds one source group list as an immutable record: its id, a delete-when-unused flag, an
 * optional color and the ids of the groups it contains.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceGroupList
    {
        private readonly int groupListId;

        private readonly bool deleteWhenNotUsed;

        private readonly int? color;

        /// <summary>
        /// The array passed in is kept by reference and returned as is, so changes made to its
        /// elements through GroupIds show up in this list.
        /// </summary>
        private readonly int[] groupIds;

        public int GroupListId
        {
            get
            {
                return groupListId;
            }
        }

        public bool DeleteWhenNotUsed
        {
            get
            {
                return deleteWhenNotUsed;
            }
        }

        /// <summary>
        /// Null when no color was given to the constructor.
        /// </summary>
        public int? Color
        {
            get
            {
                return color;
            }
        }

        public int[] GroupIds
        {
            get
            {
                return groupIds;
            }
        }

        public SourceGroupList(int groupListId, bool deleteWhenNotUsed, int? color, int[] groupIds)
        {
            this.groupListId = groupListId;
            this.deleteWhenNotUsed = deleteWhenNotUsed;
            this.color = color;
            this.groupIds = groupIds;
        }
    }
}

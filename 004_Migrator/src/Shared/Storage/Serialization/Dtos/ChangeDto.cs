/*
 * Flattens a Change for serialization, keeping its sequence only as a nullable long.
 */
using System.Collections.Generic;
using Shared.Storage.Timelines.ChangeLogs;

namespace Shared.Storage.Serialization.Dtos
{
    public class ChangeDto
    {
        public int Id { get; set; }
        public int EntityId { get; set; }
        public EntityType EntityType { get; set; }
        public long? Sequence { get; set; }
        public Dictionary<string, object> Values { get; set; }

        /// <summary>
        /// A change without a sequence gets a null Sequence.
        /// </summary>
        public static ChangeDto CreateFrom(Change change) => new ChangeDto
        {
            Id = change.Id,
            EntityId = change.EntityId,
            EntityType = change.EntityType,
            Sequence = change.Sequence?.Value,
            Values = change.Values
        };
    }
}

using System.Text;
using Newtonsoft.Json;
using Shared.Storage.Serialization.Dtos;

namespace Shared.Storage.Serialization
{
    /// <summary>
    /// Writes changes as UTF-8 JSON, the content of a change log's content rows.
    /// </summary>
    public static class Serializer
    {
        public static byte[] Serialize(ChangeDto[] changes) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(changes));
    }
}

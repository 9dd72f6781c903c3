/*
 * Simple id and description pair; the parameterless constructor leaves both unset, and the
 * two-argument constructor sets both.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net.Http.Json;

namespace QuadaLix
{
    public class PickerRecord
    {
        public string Id { get; set; }
        public string Description { get; set; }

        public PickerRecord() { }

        public PickerRecord(string id, string desc)
        {
            Id = id;
            Description = desc;
        }
    }
}

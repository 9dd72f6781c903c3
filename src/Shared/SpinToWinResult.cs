/*
 * Holds a winner flag and a message, both kept as strings.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace QuadaLix
{
    public class SpinToWinResult
    {
        public string IsWinner { get; set; }
        public string Message { get; set; }
    }
}

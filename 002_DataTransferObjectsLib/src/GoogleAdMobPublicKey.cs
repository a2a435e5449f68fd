/*
 * Maps a JSON list of keys through Newtonsoft.Json, where the JsonProperty attributes bind the
 * lowercase JSON names keys, keyId, pem and base64.
 */
using Newtonsoft.Json;

namespace DataTransferObjectsLib
{
  public class GoogleAdMobPublicKey
    {
        [JsonProperty("keys")]
        public Key[] Keys { get; set; }
    }

   public class Key
    {
        [JsonProperty("keyId")]
        public long KeyId { get; set; }

        [JsonProperty("pem")]
        public string Pem { get; set; }

        [JsonProperty("base64")]
        public string Base64 { get; set; }
    }
}

/*
 * Describes one action in a manifest. Description and category may be left out; the other
 * properties must be present and non-null in JSON.
 */
using Newtonsoft.Json;

namespace KeyLink.Protocol.Manifest
{
    public sealed class KeyLinkManifestAction
    {
        [JsonProperty("id", Required = Required.Always)]
        public string Id { get; set; }

        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        /// <summary>
        /// Json.NET only requires a value here; KeyLinkManifestValidator limits it to "Global" or
        /// "Local".
        /// </summary>
        [JsonProperty("scope", Required = Required.Always)]
        public string Scope { get; set; }

        [JsonProperty("defaultGesture", Required = Required.Always)]
        public KeyLinkManifestGesture DefaultGesture { get; set; }

        /// <summary>
        /// The true default only applies in code, since JSON must give this value.
        /// </summary>
        [JsonProperty("enabledByDefault", Required = Required.Always)]
        public bool EnabledByDefault { get; set; } = true;
    }
}

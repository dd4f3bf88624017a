/*
 * Defines the root of a manifest: schema version, application identity and version, and its
 * actions. Each property is Required.Always, so Json.NET throws on JSON that lacks a property or
 * sets it to null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace KeyLink.Protocol.Manifest
{
    public sealed class KeyLinkManifest
    {
        /// <summary>
        /// Because the property is required in JSON, the default of 1 only applies to manifests
        /// built in code.
        /// </summary>
        [JsonProperty("schemaVersion", Required = Required.Always)]
        public int SchemaVersion { get; set; } = 1;

        [JsonProperty("applicationId", Required = Required.Always)]
        public string ApplicationId { get; set; }

        [JsonProperty("applicationName", Required = Required.Always)]
        public string ApplicationName { get; set; }

        [JsonProperty("applicationVersion", Required = Required.Always)]
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// The empty-list default helps code-built manifests; JSON must still contain an actions
        /// array, though it may be empty.
        /// </summary>
        [JsonProperty("actions", Required = Required.Always)]
        public List<KeyLinkManifestAction> Actions { get; set; } = new List<KeyLinkManifestAction>();
    }
}

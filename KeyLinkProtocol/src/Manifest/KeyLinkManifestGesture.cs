/*
 * Describes a default gesture as a key code plus modifier names; the validator checks the range
 * and the allowed modifiers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace KeyLink.Protocol.Manifest
{
    public sealed class KeyLinkManifestGesture
    {
        [JsonProperty("virtualKeyCode", Required = Required.Always)]
        public int VirtualKeyCode { get; set; }

        [JsonProperty("modifiers", Required = Required.Always)]
        public List<string> Modifiers { get; set; } = new List<string>();
    }
}

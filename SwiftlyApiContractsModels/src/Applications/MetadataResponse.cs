/*
 * Response shapes for an application's metadata (developer, version, compatibility, size in bytes
 * and last update time) and for one function tool's name and description.
 */
using System;

namespace Swiftly.Api.Contracts.Applications.Models
{
    public class MetadataResponse
    {
        public string Developer { get; set; }
        public string Version { get; set; }
        public string Compatibility { get; set; }

        /// <summary>
        /// Package size in bytes.
        /// </summary>
        public long Size { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class FunctionToolResponse
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }
}

using System.Collections.Generic;

namespace Swiftly.Api.Contracts.Applications.Models.ApplicationDetails
{
    /// <summary>
    /// An application with the details its store and library pages show.
    /// </summary>
    public class ApplicationDetailedResponse<T> : ApplicationResponse<T>
    {
        public SystemRequirementsResponse SystemRequirements { get; set; } = new SystemRequirementsResponse();
        public MetadataResponse Metadata { get; set; } = new MetadataResponse();
        public List<string> Tags { get; set; } = new List<string>();
        public List<FunctionToolResponse> FunctionTools { get; set; } = new List<FunctionToolResponse>();
    }
}

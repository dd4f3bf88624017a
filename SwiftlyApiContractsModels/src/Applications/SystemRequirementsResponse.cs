/*
 * Minimum and recommended system requirements of an application, each giving the OS, processor,
 * memory and storage as free text.
 */
namespace Swiftly.Api.Contracts.Applications.Models
{
    public class SystemRequirementsResponse
    {
        public SystemConfigurationResponse Minimum { get; set; }
        public SystemConfigurationResponse Recommended { get; set; }
    }

    public class SystemConfigurationResponse
    {
        public string Os { get; set; }
        public string Processor { get; set; }
        public string Memory { get; set; }
        public string Storage { get; set; }
    }
}

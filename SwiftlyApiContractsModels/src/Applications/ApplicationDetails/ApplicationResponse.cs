namespace Swiftly.Api.Contracts.Applications.Models.ApplicationDetails
{
    /// <summary>
    /// One application as the store lists it. T is the type of its identifier.
    /// </summary>
    public class ApplicationResponse<T>
    {
        public T Guid { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string Poster { get; set; }
        public double Price { get; set; }

        /// <summary>
        /// True when the application is in the signed-in user's library.
        /// </summary>
        public bool IsHased { get; set; }
    }
}

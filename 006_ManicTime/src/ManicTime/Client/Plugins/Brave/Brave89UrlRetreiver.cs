using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;

namespace ManicTime.Client.Plugins.Brave
{
    /// <summary>
    /// Retreiver for retreiving data from the address bar in Brave 89 to 91. Implements <see cref="IDocumentRetreiver"/>.
    /// </summary>
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Enabled, CallOrder = 3)]
    public class Brave89UrlRetreiver : IDocumentRetreiver
    {
        private readonly ILogger<Brave89UrlRetreiver> _logger;
        private Brave88Automation _automation;

        public Brave89UrlRetreiver(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<Brave89UrlRetreiver>();
            _automation = new Brave88Automation(loggerFactory);

        }

        /// <summary>
        /// Gets the current document (url) in a Brave window in an application.
        /// </summary>
        /// <param name="application">The application we try to find a document.</param>
        /// <returns>Current url if it found one, else null.</returns>
        public DocumentInfo? GetDocument(ApplicationInfo application)
        {
            if (BraveHelpers.IsBraveProcess(application.ProcessName)
                    && application.ProductMajorPart >= 89 && application.ProductMajorPart <= 91)
            {
                try
                {
                    return _automation.GetDocumentFromProcess(application.WindowHandle);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error in Brave");
                }
            }

            return null;
        }

    }
}

using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;

namespace ManicTime.Client.Plugins.Brave
{
    /// <summary>
    /// Retreiver for retreiving data from the address bar in Brave. Implements <see cref="IDocumentRetreiver"/>.
    /// </summary>
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Enabled, CallOrder = 3)]
    public class Brave88UrlRetreiver : IDocumentRetreiver
    {
        private readonly ILogger<Brave88UrlRetreiver> _logger;
        private Brave88Automation _automation;

        public Brave88UrlRetreiver(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<Brave88UrlRetreiver>();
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
                    && application.ProductMajorPart <= 88)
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

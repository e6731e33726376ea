using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;

namespace Plugins.Brave
{
    /// <summary>
    /// Retreiver for retreiving data from the address bar in Brave 92 to 115. Implements <see cref="IDocumentRetreiver"/>.
    /// </summary>
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Enabled, CallOrder = 3)]
    public class Brave92UrlRetreiver : IDocumentRetreiver
    {
        private readonly ILogger<Brave92UrlRetreiver> _logger;
        private readonly Brave116Automation _automation;

        public Brave92UrlRetreiver(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<Brave92UrlRetreiver>();
            _automation = new Brave116Automation(loggerFactory);

        }

        /// <summary>
        /// Gets the current document (url) in a Brave window in an application.
        /// </summary>
        /// <param name="application">The application we try to find a document.</param>
        /// <returns>Current url if it found one, else null.</returns>
        public DocumentInfo? GetDocument(ApplicationInfo application)
        {
            if (BraveHelpers.IsBraveProcess(application.ProcessName)
                    && application.ProductMajorPart >= 92 && application.ProductMajorPart <= 115)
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

// Stand-in for the tracker host: the shared helpers that the plug-ins use.
using System.IO;
namespace Finkit.ManicTime.Shared.Helpers
{
    public static class StringExtensions
    {
        public static bool IsAnyOfIgnoringCase(this string value, params string[] candidates) =>
            candidates.Any(c => string.Equals(value, c, StringComparison.OrdinalIgnoreCase));
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class IOHelper
    {
        /// <summary>Runs a file action, trying again a few times while the file is in use.</summary>
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < 5)
                {
                    Thread.Sleep(50);
                }
            }
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ColorHelper
    {
        /// <summary>A color as 0xRRGGBB.</summary>
        public static int RgbValuesToColor(int red, int green, int blue) => (red << 16) | (green << 8) | blue;
    }

    public static class RandomColorGenerator
    {
        /// <summary>A light color that is always the same for the same text.</summary>
        public static int GetRandomColor(string text)
        {
            var hash = text.Aggregate(17, (h, c) => unchecked(h * 31 + c));
            return ColorHelper.RgbValuesToColor(128 + (hash & 127), 128 + ((hash >> 7) & 127), 128 + ((hash >> 14) & 127));
        }
    }

    public static class ThreadHelper
    {
        /// <summary>Runs the action on the thread pool; an exception it throws is logged.</summary>
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Logging.ApplicationLog.WriteError(e);
            }
        });
    }

    public static class EnumerableHelper
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(DateTimeOffset time) => time.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
    }
}

// Stand-in for the tracker host: its application log, written to the standard error stream.
namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteInfo(string message, params object[] args) =>
            Console.Error.WriteLine("info: " + message + (args.Length > 0 ? " " + string.Join(", ", args) : ""));

        public static void WriteError(string message) => Console.Error.WriteLine("error: " + message);

        public static void WriteError(Exception exception) => WriteError(exception.Message);

        public static void WriteError(string message, Exception exception) => WriteError(message + ": " + exception.Message);
    }
}

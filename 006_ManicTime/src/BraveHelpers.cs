using Finkit.ManicTime.Common.Win32;

internal static class BraveHelpers
{
    public static bool IsBraveProcess(string? processName)
    {
        return string.Equals(processName, "brave", StringComparison.OrdinalIgnoreCase);
    }

    public static Uri? ParseDocumentUri(string? value)
    {
        if (value == null)
            return null;

        Uri? tempURL;
        try
        {
            if (Uri.TryCreate(value, UriKind.Absolute, out tempURL))
            {
                if (!string.IsNullOrEmpty(tempURL.Host))
                {
                    return tempURL;
                }
            }

            if (value.Contains(".") || value.Contains("/") || value.Contains(":"))
            {
                if (Uri.TryCreate("https://" + value, UriKind.Absolute, out tempURL))
                {
                    return tempURL;
                }
            }
        }
        catch
        {
            return null;
        }

        return tempURL;
    }

    public static string? ReadWindowTitle(nint windowHandle)
    {
        var titleBuffer = new System.Text.StringBuilder(WindowsFunctions.GetWindowTextLength(windowHandle) + 1);
        if (WindowsFunctions.GetWindowText(windowHandle, titleBuffer, titleBuffer.Capacity) == 0)
        {
            return null;
        }

        return titleBuffer.ToString();
    }
}

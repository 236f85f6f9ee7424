using System;

public static class LocationContextExtensions
{
    /// <summary>
    /// The location of that value in DownloadManager's list, or null when it is not there.
    /// </summary>
    public static LocationContext getContext(this LocationContext.Location location)
    {
        return DownloadManager.instance.locations.Find(item => item.location == location);
    }

    /// <summary>
    /// The location's name, or a readable form of the enum ("HOT_SPRINGS" gives "Hot Springs")
    /// when no location of that value is known.
    /// </summary>
    public static string getDisplayName(this LocationContext.Location location)
    {
        LocationContext context = location.getContext();
        if (context != null && !string.IsNullOrEmpty(context.name))
        {
            return context.name;
        }

        string[] words = location.ToString().ToLowerInvariant().Split('_');
        for (int i = 0; i < words.Length; i++)
        {
            if (words[i].Length > 0)
            {
                words[i] = char.ToUpperInvariant(words[i][0]) + words[i].Substring(1);
            }
        }
        return string.Join(" ", words);
    }
}

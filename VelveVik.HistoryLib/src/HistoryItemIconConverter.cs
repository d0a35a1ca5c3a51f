/*
 * Maps a HistoryItem to an icon key string for one-way binding. Favorite items get the star before
 * their type is checked. Other items are matched on type, ignoring case, and a null or unknown
 * type gets the link icon.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace VelveVik.HistoryLib
{
    public sealed class HistoryItemIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is HistoryItem item))
            {
                // Anything that is not a HistoryItem, including null, gets the plain file icon.
                return "app/file";
            }

            if (item.Favorite)
            {
                return "app/star";
            }

            switch (item.Type?.ToLowerInvariant())
            {
                case "image":
                    return "app/image";
                case "text":
                    return "app/file-text";
                case "file":
                    return "app/file";
                default:
                    return "app/link";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

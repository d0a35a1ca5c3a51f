using System;
using VelveVik.PhotoEditor.Localization;

namespace VelveVik.PhotoEditor.UI;

/// <summary>
/// Localized names of enum members, read from the <c>Enum_&lt;Type&gt;_&lt;Member&gt;</c> strings.
/// </summary>
public static class EnumNames
{
    /// <summary>A member without a string shows its own name.</summary>
    public static string Get<T>(T value) where T : struct, Enum
        => Strings.ResourceManager.GetString($"Enum_{typeof(T).Name}_{value}", Strings.Culture) ?? value.ToString();
}

/*
 * Pairs a name and an extension string with an IndexerOutput value.
 */
namespace VelveVik.Tools;

/// <summary>
/// Record equality compares all three components.
/// </summary>
public sealed record IndexerOutputChoice(string Name, IndexerOutput Value, string Extension);

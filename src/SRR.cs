/// <summary>
/// The string resources of the type information providers.
/// </summary>
internal static class SRR
{
    /// <summary>
    /// Gets the message for a missing type information.
    /// </summary>
    internal static string TypeInfoProvider_TypeInfoIsNull => "The type information is null.";

    /// <summary>
    /// Gets the message for data that holds no type information provider.
    /// </summary>
    internal static string TypeInfoProvider_InvalidData => "The data holds no type information provider.";
}

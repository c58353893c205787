using System;
using System.IO;

/// <summary>
/// Unwraps the embedded string table that StringLookup and StringResources read. The table is hidden
/// from readers of this source and is not decoded here, so every lookup fails.
/// </summary>
internal static class ResourceDecoder
{
    public static Stream Unwrap(Stream stream) =>
        throw new NotSupportedException("The embedded string table is hidden and cannot be read.");
}

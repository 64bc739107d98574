/// <summary>
/// Save helper the tile-map files alias as ES; they call nothing on it yet.
/// </summary>
public static class ExtensionSaver
{
}

namespace ExtensionsMethods
{
}

namespace TileMap1
{
    /// <summary>
    /// Values index TileSet's three shared shaders.
    /// </summary>
    public enum MaterialType
    {
        MeshColor = 0,
        ShaderColor = 1,
        Texture = 2,
    }

    /// <summary>
    /// Outcome of saving a tile set; Overrided means an existing set was replaced.
    /// </summary>
    public enum TileSetResult
    {
        Success = 0,
        Overrided = 1,
    }
}

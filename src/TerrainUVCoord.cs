using UnityEngine;

/// <summary>
/// Tile rectangles of the terrain atlas, in pixels, with the layout TerrainUV uses: cells of the
/// tile size plus a gutter on each side (128 + 2 * 9 = 146), numbered row by row from the top left,
/// and y counted from the bottom of the atlas. Callers divide by the atlas size to get UVs.
/// </summary>
public class TerrainUVCoord
{
    public int mnAtlasWidth;
    public int mnAtlasHeight;

    private int mnTileWidth;
    private int mnTileHeight;
    private int mnGutter;
    private int mnTilesX;

    public TerrainUVCoord(int atlasWidth, int atlasHeight, int tileWidth = 128, int tileHeight = 128, int gutter = 9)
    {
        mnAtlasWidth = atlasWidth;
        mnAtlasHeight = atlasHeight;
        mnTileWidth = tileWidth;
        mnTileHeight = tileHeight;
        mnGutter = gutter;
        // A 2044 px wide atlas holds 14 cells of 146 px in a row.
        mnTilesX = atlasWidth / (tileWidth + 2 * gutter);
    }

    /// <summary>
    /// The tile without its gutter. For example tile 15 of a 2044 x 4088 atlas is column 1, row 1:
    /// x = 146 + 9 = 155, y = 4088 - (146 + 9 + 128) = 3805.
    /// </summary>
    public Rect GetSprite(int texId)
    {
        int column = texId % mnTilesX;
        int row = texId / mnTilesX;
        float x = column * (mnTileWidth + 2 * mnGutter) + mnGutter;
        float y = mnAtlasHeight - (row * (mnTileHeight + 2 * mnGutter) + mnGutter + mnTileHeight);
        return new Rect(x, y, mnTileWidth, mnTileHeight);
    }
}

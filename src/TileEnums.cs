/// <summary>
/// Tile kinds and pattern flags of the grass field. Grass.cs indexes its rotation tables with
/// (int)Edge and does arithmetic on Type, so the order of both is fixed.
/// </summary>
public static class TileEnums
{
    public enum Edge { None, TL_OUT, TR_OUT, DL_OUT, DR_OUT, TL_IN, TR_IN, DL_IN, DR_IN, TOP, LEFT, RIGHT, DOWN, DIAG_LEFT, DIAG_RIGHT, SPOT, WATER }

    // Ascending: Dirt is bare ground, Grass1 the thin (transition) grass, Grass2 the full grass.
    public enum Type { Dirt, Grass1, Grass2 }

    // ANY is 0, so an unset pattern cell matches anything.
    public enum PatternFlag { ANY, SAME, LOWER, HIGHER }

    public enum Team { Neutral }
}

/*
 * Builds and maintains a square grid of grass tiles: a 32 by 32 playfield wrapped in a one-tile
 * ring, each tile a GrassPatch spawned from a prefab, with a ring of border sprites around the
 * outside. Setup fills tile health from a layout texture or from saved data, and the border ring
 * copies health from its nearest playfield tile. _UpdateTiles then turns tile types into sprites
 * in four passes: each patch resets its type, Grass2 tiles next to much lower tiles drop one
 * level, and each tile is matched against 3x3 neighbour patterns. The matches are staged and
 * applied only after all tiles are checked, then sprites are refreshed through GetGrassTileSprite.
 * TouchTiles marks the grid dirty and FrameUpdate does the rebuild, and the same playfield data
 * can be encoded for saving and loaded back.
 */
using UnityEngine;
using System.Collections.Generic;

public class Grass : MonoBehaviour {

    /// <summary>
    /// Shared instance; Awake overwrites it with the scene component, so Instance returns that
    /// component once Awake has run.
    /// </summary>
    private static Grass instance = null;
    public Texture2D grass_layout_file;

    /// <summary>
    /// Sprite objects of the outer frame, owned here; _InitBorder and Clear destroy them before
    /// dropping the array.
    /// </summary>
    private GameObject[] border_tiles_;

    private GrassPatch[] grass_patches_;
    /// <summary>
    /// One staging slot per display tile, at the same index as grass_patches_, so a whole pass can
    /// be computed before any tile is changed.
    /// </summary>
    private UpdateGrassPatchResults[] updated_patches_;
    private TextureAtlas grass_texture_atlas;
    private SPathing _pathing;

    /// <summary>
    /// Set by TouchTiles and cleared after a rebuild, so many touches within one frame cost one
    /// _UpdateTiles call.
    /// </summary>
    private bool tiles_dirty_;

    /// <summary>
    /// Both tables have the shape [base pattern][rotation]; grass_patterns_ mirrors dirt_patterns_
    /// entry for entry.
    /// </summary>
    private TilePattern[][] dirt_patterns_;
    private TilePattern[][] grass_patterns_;

    /// <summary>
    /// A 3x3 neighbour rule, stored as rows from top to bottom and columns from left to right, with
    /// the centre being the tile under test. tileType is an offset added to the tile's type when it
    /// matches, and tileEdge is the edge the tile then takes.
    /// </summary>
    private class TilePattern {
        public TileEnums.PatternFlag[][] pattern;
        public int tileType;
        public TileEnums.Edge tileEdge;
        public bool rotates;

        public TilePattern(TileEnums.PatternFlag[][] p, int tt, TileEnums.Edge te, bool r) {
            this.pattern = p;
            this.tileType = tt;
            this.tileEdge = te;
            this.rotates = r;
        }

        /// <summary>
        /// Copies the cells into fresh arrays, so editing a clone never changes the pattern it came
        /// from.
        /// </summary>
        public TilePattern Clone() {
            TileEnums.PatternFlag[][] p = new TileEnums.PatternFlag[][] {
                new TileEnums.PatternFlag[3],
                new TileEnums.PatternFlag[3],
                new TileEnums.PatternFlag[3]
            };

            TilePattern clone = new TilePattern(p, this.tileType, this.tileEdge, this.rotates);
            for (int i = 0; i < 3; ++i) {
                for (int j = 0; j < 3; ++j)
                    clone.pattern[i][j] = this.pattern[i][j];
            }

            return clone;
        }

        /// <summary>
        /// Turns a dirt rule into the matching rule for Grass2 tiles by swapping HIGHER and LOWER,
        /// so a Grass2 tile matches where a lower neighbour borders it.
        /// </summary>
        public TilePattern GenerateGrassPattern() {
            TilePattern pattern = Clone();
            for (int i = 0; i < 3; ++i) {
                for (int j = 0; j < 3; ++j) {
                    switch (pattern.pattern[i][j]) {
                        case TileEnums.PatternFlag.HIGHER:
                            pattern.pattern[i][j] = TileEnums.PatternFlag.LOWER;
                            break;
                        case TileEnums.PatternFlag.LOWER:
                            pattern.pattern[i][j] = TileEnums.PatternFlag.HIGHER;
                            break;
                        default:
                            break;
                    }
                }
            }

            // Grass rules keep the tile's own type unless the edge is SPOT or WATER; those become
            // WATER with offset -1, which drops a Grass2 tile by one type level.
            pattern.tileType = 0;
            switch (pattern.tileEdge) {
                case TileEnums.Edge.SPOT:
                    pattern.tileEdge = TileEnums.Edge.WATER;
                    pattern.tileType = -1;
                    break;
                case TileEnums.Edge.WATER:
                    pattern.tileEdge = TileEnums.Edge.WATER;
                    pattern.tileType = -1;
                    break;
                default:
                    break;
            }

            return pattern;
        }

        /// <summary>
        /// Returns a copy turned by rot quarter turns; any value other than 1, 2 or 3 gives an
        /// unturned copy. The cells are read from this object's pattern, never from the clone being
        /// written.
        /// </summary>
        public TilePattern Rotate(int rot) {
            TilePattern rot_pattern = Clone();
            switch (rot) {
                case 0:
                    break;
                // Counter-clockwise quarter turn: the top-right cell moves to the top-left and the
                // top-left cell moves to the bottom-left.
                case 1: {
                        int i = 0, j = 0;
                        for (j = 0; j < 3; ++j) {
                            for (i = 0; i < 3; ++i)
                                rot_pattern.pattern[2 - i][j] = pattern[j][i];
                        }

                        // The edge is remapped by using its integer value as the index, so entry k
                        // is the edge that the edge with value k becomes after this turn, and the
                        // entries must follow the order of TileEnums.Edge values.
                        TileEnums.Edge[] edge_lut = new TileEnums.Edge[] {
                            TileEnums.Edge.None,
                            TileEnums.Edge.DL_OUT, TileEnums.Edge.TL_OUT, TileEnums.Edge.DR_OUT, TileEnums.Edge.TR_OUT,
                            TileEnums.Edge.DL_IN, TileEnums.Edge.TL_IN, TileEnums.Edge.DR_IN, TileEnums.Edge.TR_IN,
                            TileEnums.Edge.LEFT, TileEnums.Edge.DOWN, TileEnums.Edge.TOP, TileEnums.Edge.RIGHT,
                            TileEnums.Edge.DIAG_RIGHT, TileEnums.Edge.DIAG_LEFT,
                            TileEnums.Edge.SPOT, TileEnums.Edge.WATER
                        };
                        rot_pattern.tileEdge = edge_lut[(int)this.tileEdge];
                    } break;
                // Half turn: cell [i][j] moves to [2-i][2-j], so the top-left corner swaps with
                // the bottom-right.
                case 2: {
                        int i = 0, j = 0;
                        for (i = 0; i < 3; ++i) {
                            for (j = 0; j < 3; ++j)
                                rot_pattern.pattern[2 - i][2 - j] = pattern[i][j];
                        }

                        TileEnums.Edge[] edge_lut = new TileEnums.Edge[] {
                            TileEnums.Edge.None,
                            TileEnums.Edge.DR_OUT, TileEnums.Edge.DL_OUT, TileEnums.Edge.TR_OUT, TileEnums.Edge.TL_OUT,
                            TileEnums.Edge.DR_IN, TileEnums.Edge.DL_IN, TileEnums.Edge.TR_IN, TileEnums.Edge.TL_IN,
                            TileEnums.Edge.DOWN, TileEnums.Edge.RIGHT, TileEnums.Edge.LEFT, TileEnums.Edge.TOP,
                            TileEnums.Edge.DIAG_LEFT, TileEnums.Edge.DIAG_RIGHT,
                            TileEnums.Edge.SPOT, TileEnums.Edge.WATER
                        };
                        rot_pattern.tileEdge = edge_lut[(int)this.tileEdge];
                    } break;
                // Clockwise quarter turn: cell [i][j] moves to [j][2-i], so the top-left cell
                // moves to the top-right.
                case 3: {
                        int i = 0, j = 0;
                        for (i = 0; i < 3; ++i) {
                            for (j = 0; j < 3; ++j)
                                rot_pattern.pattern[j][2 - i] = pattern[i][j];
                        }

                        TileEnums.Edge[] edge_lut = new TileEnums.Edge[] {
                            TileEnums.Edge.None,
                            TileEnums.Edge.TR_OUT, TileEnums.Edge.DR_OUT, TileEnums.Edge.TL_OUT, TileEnums.Edge.DL_OUT,
                            TileEnums.Edge.TR_IN, TileEnums.Edge.DR_IN, TileEnums.Edge.TL_IN, TileEnums.Edge.DL_IN,
                            TileEnums.Edge.RIGHT, TileEnums.Edge.TOP, TileEnums.Edge.DOWN, TileEnums.Edge.LEFT,
                            TileEnums.Edge.DIAG_RIGHT, TileEnums.Edge.DIAG_LEFT, 
                            TileEnums.Edge.SPOT, TileEnums.Edge.WATER
                        };
                        rot_pattern.tileEdge = edge_lut[(int)this.tileEdge];
                    }
                    break;
                default:
                    break;
            }

            return rot_pattern;
        }
    }

    public const int NUM_PLAYFIELD_TILES = 32;
    /// <summary>
    /// The display grid is the playfield plus one tile on each side: 32 + 2 = 34.
    /// </summary>
    public const int NUM_DISPLAY_TILES = 34;
    public const int TILE_WIDTH = 64;
    /// <summary>
    /// Playfield width in world units: 32 tiles of 64 units each.
    /// </summary>
    public const float kWORLDSIZE = 2048f;
    public const int kWATER_NORMAL_BONUS = 35;
    public const int kWATER_RAIN_BONUS = 35;

    public static Grass Instance {
        get {
            if (null == instance)
                instance = new Grass();

            return instance;
        }
    }

    /// <summary>
    /// Builds the dirt rules with all their rotations, then derives a grass rule for every dirt
    /// rule at the same [i][j] position.
    /// </summary>
    public Grass() {
        this.dirt_patterns_ = _SetupDirtPatterns();
        this.grass_patterns_ = new TilePattern[dirt_patterns_.Length][];
        for (int i = 0; i < dirt_patterns_.Length; ++i) {
            this.grass_patterns_[i] = new TilePattern[dirt_patterns_[i].Length];
            for (int j = 0; j < dirt_patterns_[i].Length; ++j) {
                this.grass_patterns_[i][j] = this.dirt_patterns_[i][j].GenerateGrassPattern();
            }
        }
    }

    public Sprite[] borderSprites1;
    public Sprite[] borderSprites2;
    public Sprite[] borderSprites3;
    public Sprite[] borderSprites4;
    public Sprite[] grassSprites01;
    public Sprite[] grassSprites02;
    public Sprite[] ground01;

    /// <summary>
    /// Claims the shared instance before building the field, so code reached from Init that asks
    /// for Instance gets this component.
    /// </summary>
    void Awake() {
        instance = this;
        Init();
    }

    /// <summary>
    /// Order matters: the patches must exist before _UpdateTiles reads them, and pathing is set up
    /// only after tile types have settled. The dirty flag is cleared because the grid is now
    /// current.
    /// </summary>
    void Init(int borderType = 1) {
        _SetupGrassPatches(borderType);
        _UpdateTiles();
        _SetupPathing();

        this.tiles_dirty_ = false;
    }

    public SPathing pathing { get { return _pathing; } }

    /// <summary>
    /// Rebuilds the field with the chosen border, then refits the camera to the new renderers and
    /// places plants, which needs the pathing that Init has just set up.
    /// </summary>
    public void GenerateNewField(int borderType = 1) {
        Debug.Log("Generating new field");
        Init(borderType);
        _UpdateGrassBounds();

        GeneratePlants();
    }

    /// <summary>
    /// Requests a rebuild only; the tiles change the next time FrameUpdate runs.
    /// </summary>
    public void TouchTiles() {
        tiles_dirty_ = true;
    }

    public GrassPatch[] GetGrassPatches() {
        return grass_patches_;
    }

    /// <summary>
    /// Scans every display tile and returns the first whose centre lies within 32 units of pos on
    /// both axes, or null. A point on a shared tile edge is in range of two tiles, and the one with
    /// the lower index wins.
    /// </summary>
    public GrassPatch FindGrassPatchAt(Vector2 pos) {
        float tolerence = 32f;
        for (int i = 0; i < NUM_DISPLAY_TILES; ++i) {
            for (int j = 0; j < NUM_DISPLAY_TILES; ++j) {
                GrassPatch patch = grass_patches_[i * NUM_DISPLAY_TILES + j];
                Vector2 this_pos = new Vector2(patch.transform.position.x, patch.transform.position.y);
                Vector2 dist = this_pos - pos;
                if (Mathf.Abs(dist.x) <= tolerence && Mathf.Abs(dist.y) <= tolerence)
                    return patch;
            }
        }

        return null;
    }

    public GrassPatch GetGrassPatchAt(Vector2 pos) {
        // The lower-left corner of display patch (0,0), half a tile from its centre.
        Vector2 orig = _GetCoordinatesOfPatch(0, 0) - new Vector3(TILE_WIDTH / 2, TILE_WIDTH / 2, 0f);
        Vector2 d = pos - orig;

        // Divides by tile width from the grid's lower-left corner at (-64,-64). For pos (100,10),
        // d is (164,74), giving display tile (2,1), whose centre is at (96,32).
        int i = Mathf.FloorToInt(d.x / TILE_WIDTH);
        int j = Mathf.FloorToInt(d.y / TILE_WIDTH);

        GrassPatch patch = null;
        if (i < 0 || j < 0 || i >= NUM_DISPLAY_TILES || j >= NUM_DISPLAY_TILES)
            patch = null;
        else
            patch = GetPatchAtIndex(i, j);

        return patch;
    }

    /// <summary>
    /// Display index 1 is playfield tile 0, so display (1,1) is centred at (32,32) and display
    /// (0,0) at (-32,-32); the playfield covers 0 to 2048 on both axes.
    /// </summary>
    Vector3 _GetCoordinatesOfPatch(int x, int y) {
        return new Vector3((x - 1) * TILE_WIDTH + TILE_WIDTH / 2, (y - 1) * TILE_WIDTH + TILE_WIDTH / 2, 0f);
    }

    /// <summary>
    /// Clamps into the display grid, so out-of-range coordinates fall on the nearest edge tile.
    /// </summary>
    int _GetPatchIndex(int x, int y) {
        x = Mathf.Clamp(x, 0, 33);
        y = Mathf.Clamp(y, 0, 33);

        return x * NUM_DISPLAY_TILES + y;
    }

    /// <summary>
    /// Clamps playfield coordinates to 0..31 and shifts them past the border ring; for example,
    /// (-1,5) reads display (1,6), which is playfield (0,5).
    /// </summary>
    int _GetPatchPlayfieldIndex(int x, int y) {
        x = Mathf.Clamp(x, 0, 31) + 1;
        y = Mathf.Clamp(y, 0, 31) + 1;

        return x * NUM_DISPLAY_TILES + y;
    }

    public GrassPatch GetPatchAtPlayfieldIndex(int x, int y) {
        return grass_patches_[_GetPatchPlayfieldIndex(x, y)];
    }

    public GrassPatch GetPatchAtIndex(int x, int y) {
        return grass_patches_[x * NUM_DISPLAY_TILES + y];
    }

    /// <summary>
    /// Rules are tried in this order and the first match wins, so the all-SAME rule comes first and
    /// an interior tile gets no edge. Rules marked as rotating are expanded to all four turns.
    /// </summary>
    TilePattern[][] _SetupDirtPatterns() {
        TilePattern[] transition_patterns = new TilePattern[] {
            //grass
            new TilePattern(new TileEnums.PatternFlag[][] {
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
            }, 0, TileEnums.Edge.None, false),
            //spot
            new TilePattern(new TileEnums.PatternFlag[][]{
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.ANY, TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.ANY },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.HIGHER },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.ANY, TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.ANY },
            }, (int)TileEnums.Type.Grass2 - (int)TileEnums.Type.Grass1, TileEnums.Edge.SPOT, false),
            new TilePattern(new TileEnums.PatternFlag[][]{
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.ANY, TileEnums.PatternFlag.HIGHER },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.ANY, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.ANY },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.ANY, TileEnums.PatternFlag.HIGHER },
            }, (int)TileEnums.Type.Grass2 - (int)TileEnums.Type.Grass1, TileEnums.Edge.SPOT, false),
            //patches
            new TilePattern(new TileEnums.PatternFlag[][]{
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.ANY, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.ANY, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
            }, (int)TileEnums.Type.Grass2 - (int)TileEnums.Type.Grass1, TileEnums.Edge.RIGHT, true),
            new TilePattern(new TileEnums.PatternFlag[][]{
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
            }, (int)TileEnums.Type.Grass2 - (int)TileEnums.Type.Grass1, TileEnums.Edge.RIGHT, true),
            new TilePattern(new TileEnums.PatternFlag[][]{
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.ANY },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.ANY, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
            }, (int)TileEnums.Type.Grass2 - (int)TileEnums.Type.Grass1, TileEnums.Edge.DR_IN, true),
            new TilePattern(new TileEnums.PatternFlag[][]{
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.ANY, TileEnums.PatternFlag.HIGHER },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.ANY, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
            }, (int)TileEnums.Type.Grass2 - (int)TileEnums.Type.Grass1, TileEnums.Edge.DR_IN, true),
            new TilePattern(new TileEnums.PatternFlag[][]{
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.ANY },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.ANY, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
            }, (int)TileEnums.Type.Grass2 - (int)TileEnums.Type.Grass1, TileEnums.Edge.DR_IN, true),
            new TilePattern(new TileEnums.PatternFlag[][]{
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.ANY },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
            }, (int)TileEnums.Type.Grass2 - (int)TileEnums.Type.Grass1, TileEnums.Edge.DR_IN, true),
            new TilePattern(new TileEnums.PatternFlag[][]{
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.HIGHER },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
            }, (int)TileEnums.Type.Grass2 - (int)TileEnums.Type.Grass1, TileEnums.Edge.DIAG_LEFT, true),
            new TilePattern(new TileEnums.PatternFlag[][]{
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
            }, (int)TileEnums.Type.Grass2 - (int)TileEnums.Type.Grass1, TileEnums.Edge.TR_OUT, true),
            new TilePattern(new TileEnums.PatternFlag[][]{
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.ANY, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.ANY },
            }, (int)TileEnums.Type.Grass2 - (int)TileEnums.Type.Grass1, TileEnums.Edge.TR_IN, true),
            new TilePattern(new TileEnums.PatternFlag[][]{
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.ANY, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.ANY },
            }, (int)TileEnums.Type.Grass2 - (int)TileEnums.Type.Grass1, TileEnums.Edge.TR_IN, true),
            new TilePattern(new TileEnums.PatternFlag[][]{
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.HIGHER },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.SAME },
            }, (int)TileEnums.Type.Grass2 - (int)TileEnums.Type.Grass1, TileEnums.Edge.TL_IN, true),
            new TilePattern(new TileEnums.PatternFlag[][]{
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.HIGHER, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.HIGHER },
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.HIGHER },
            }, (int)TileEnums.Type.Grass2 - (int)TileEnums.Type.Grass1, TileEnums.Edge.DL_IN, true),
            new TilePattern(new TileEnums.PatternFlag[][]{
                new TileEnums.PatternFlag[3],
                new TileEnums.PatternFlag[] { TileEnums.PatternFlag.ANY, TileEnums.PatternFlag.SAME, TileEnums.PatternFlag.ANY },
                new TileEnums.PatternFlag[3]
            }, (int)TileEnums.Type.Grass2 - (int)TileEnums.Type.Grass1, TileEnums.Edge.SPOT, false)
        };

        TilePattern[][] patterns = new TilePattern[transition_patterns.Length][];
        for (int i = 0; i < transition_patterns.Length; ++i) {
            // A rotating rule yields turns 0..3 in that order; a fixed rule keeps only its
            // unturned form.
            int rots = transition_patterns[i].rotates ? 4 : 1;
            patterns[i] = new TilePattern[rots];
            for (int j = 0; j < rots; ++j)
                patterns[i][j] = transition_patterns[i].Rotate(j);
        }

        return patterns;
    }

    /// <summary>
    /// Destroys any existing grid, spawns a prefab for every display tile at its centre, then
    /// applies the layout texture, the border sprites and the border health copy.
    /// </summary>
    void _SetupGrassPatches(int borderType = 1) {
        Debug.Log("Setup grass patches");

        Clear();

        this.grass_patches_ = new GrassPatch[(NUM_DISPLAY_TILES) * (NUM_DISPLAY_TILES)];

        // Staging slots are reused by every later _UpdateTiles pass until the grid is rebuilt.
        updated_patches_ = new UpdateGrassPatchResults[grass_patches_.Length];
        for (int i = 0; i < updated_patches_.Length; ++i)
            updated_patches_[i] = new UpdateGrassPatchResults();

        for (int i = 0; i < NUM_DISPLAY_TILES; ++i) {
            for (int j = 0; j < NUM_DISPLAY_TILES; ++j) {
                Vector3 pos = _GetCoordinatesOfPatch(i, j);

                GameObject grass_obj = GameObject.Instantiate(this.grassPatchPrefab);
                grass_obj.transform.parent = this.gameObject.transform;
                grass_obj.transform.position = pos;
                
                GrassPatch grass_patch = grass_obj.GetComponent<GrassPatch>();
                grass_patch.position_ = pos;
                // GrassPatch picks the starting type and tile index; the layout texture below then
                // sets health.
                grass_patch.TileType = grass_patch.ChooseTileType();
                grass_patch.TileIndex = grass_patch.ChooseTileIndex();

                grass_patches_[i * NUM_DISPLAY_TILES + j] = grass_patch;
            }
        }

        // Pixel (i,j) maps to display tile (i+1, j+1), which is playfield tile (i,j). Health is
        // the red channel scaled to 0..100 and truncated, so r = 0.5 gives 50.
        for (int i = 0; i < grass_layout_file.width; i++) {
            for (int j = 0; j < grass_layout_file.height; j++) {
                Color c = grass_layout_file.GetPixel(i, j);
                int pi = i + 1;
                int pj = j + 1;
                GetPatchAtIndex(pi, pj).Health = (int)(c.r * 100);
            }
        }
        // The border ring copy must run after the layout pass so that it copies the loaded health.
        _InitBorder(borderType);
        _SetupBorderPatches();
    }

    /// <summary>
    /// Gives each tile in the outer ring the health of the nearest playfield tile. The clamping in
    /// GetPatchAtPlayfieldIndex covers the corners: display (0,0) asks for playfield (0,-1) and
    /// gets (0,0), and display (0,33) asks for (0,32) and gets (0,31).
    /// </summary>
    void _SetupBorderPatches() {
        for (int i = 0; i < NUM_DISPLAY_TILES; ++i) {
            // Left column: display (0,i) copies playfield (0,i-1).
            GrassPatch other = GetPatchAtPlayfieldIndex(0, i - 1);
            GrassPatch toSet = GetPatchAtIndex(0, i);
            toSet.Health = other.Health;
        }
        for (int i = 0; i < NUM_DISPLAY_TILES; ++i) {
            // Right column copies from the last playfield column.
            GrassPatch other = GetPatchAtPlayfieldIndex(NUM_PLAYFIELD_TILES-1, i - 1);
            GrassPatch toSet = GetPatchAtIndex(NUM_DISPLAY_TILES-1, i);
            toSet.Health = other.Health;
        }
        for (int i = 0; i < NUM_DISPLAY_TILES; ++i) {
            GrassPatch other = GetPatchAtPlayfieldIndex(i - 1, 0);
            GrassPatch toSet = GetPatchAtIndex(i, 0);
            toSet.Health = other.Health;
        }
        for (int i = 0; i < NUM_DISPLAY_TILES; ++i) {
            GrassPatch other = GetPatchAtPlayfieldIndex(i - 1, NUM_PLAYFIELD_TILES-1);
            GrassPatch toSet = GetPatchAtIndex(i, NUM_DISPLAY_TILES-1);
            toSet.Health = other.Health;
        }
    }

    /// <summary>
    /// Builds a frame of 256-unit sprites (four tiles wide) around the 2048-unit playfield: corners
    /// at -128 and 2176, and eight edge pieces per side centred from 128 to 1920. Slots: four sides
    /// of eight pieces plus four corners.
    /// </summary>
    void _InitBorder(int borderType) {
        if (border_tiles_ != null) {
            foreach (GameObject go in border_tiles_) {
                Destroy(go);
            }
            border_tiles_ = null;
        }
        int TILE_COUNT = 8;
        border_tiles_ = new GameObject[TILE_COUNT * 4 + 4];

        int i = 0;
        // Start at the corner centred two tiles outside the grid origin, at (-128,-128).
        Vector2 cur_pos = new Vector2(-TILE_WIDTH * 2, -TILE_WIDTH * 2);
        //top-left
        Sprite[] spritesToUse = borderSprites1;
        // Any borderType other than 1 to 4 keeps borderSprites1. The chosen set needs at least
        // eight sprites: 0 to 7 are used below.
        switch(borderType) {
            case 1:
                spritesToUse = borderSprites1;
                break;
            case 2:
                spritesToUse = borderSprites2;
                break;
            case 3:
                spritesToUse = borderSprites3;
                break;
            case 4:
                spritesToUse = borderSprites4;
                break;
        }

        // A corner whose sprite is missing is left out, and i is not advanced, so the later pieces
        // move up and the trailing slots stay null.
        Sprite select_png = spritesToUse[1];
        GameObject tileObject = CreateBorderSpriteWithSprite(select_png);
        if (tileObject != null) {
            tileObject.transform.position = new Vector3(cur_pos.x, cur_pos.y, 0);
            tileObject.transform.parent = this.gameObject.transform;
            border_tiles_[i++] = tileObject;
            
        }

        //  top-row
        cur_pos += new Vector2(TILE_WIDTH * 4, 0);
        select_png = spritesToUse[0];
        for (int j = 0; j < TILE_COUNT; ++j) {
            GameObject go = CreateBorderSpriteWithSprite(select_png);
            // This row alone is placed 5 units lower than its corners.
            go.transform.position = new Vector3(cur_pos.x, cur_pos.y - 5, 0);
            go.transform.parent = this.gameObject.transform;
            cur_pos += new Vector2(TILE_WIDTH * 4, 0);
            border_tiles_[i++] = go;
        }

        //top-right
        select_png = spritesToUse[2];
        tileObject = CreateBorderSpriteWithSprite(select_png);
        if (tileObject != null) {
            tileObject.transform.position = new Vector3(cur_pos.x, cur_pos.y, 0);
            tileObject.transform.parent = this.gameObject.transform;
            border_tiles_[i++] = tileObject;
        }

        //  right-column
        cur_pos += new Vector2(0, TILE_WIDTH * 4);
        // After the corner at (2176,-128), the side column starts one step up, at y = 128.
        select_png = spritesToUse[4];
        for (int j = 0; j < TILE_COUNT; ++j) {
            GameObject go = CreateBorderSpriteWithSprite(select_png);
            go.transform.position = new Vector3(cur_pos.x, cur_pos.y, 0);
            go.transform.parent = this.gameObject.transform;
            cur_pos += new Vector2(0, TILE_WIDTH * 4);
            border_tiles_[i++] = go;
        }

        //  left-column
        cur_pos = new Vector2(-TILE_WIDTH * 2, TILE_WIDTH * 2);
        // The column on the other side restarts at x = -128 and climbs the same 128..1920
        // positions, leaving cur_pos at y = 2176 for the next corner.
        select_png = spritesToUse[3];
        for (int j = 0; j < TILE_COUNT; ++j) {
            GameObject go = CreateBorderSpriteWithSprite(select_png);
            go.transform.position = new Vector3(cur_pos.x, cur_pos.y, 0);
            go.transform.parent = this.gameObject.transform;
            cur_pos += new Vector2(0, TILE_WIDTH * 4);
            border_tiles_[i++] = go;
        }

        //bottom-left
        select_png = spritesToUse[6];
        tileObject = CreateBorderSpriteWithSprite(select_png);
        if (tileObject != null) {
            tileObject.transform.position = new Vector3(cur_pos.x, cur_pos.y, 0);
            tileObject.transform.parent = this.gameObject.transform;
            border_tiles_[i++] = tileObject;
        }

        //  bottom-row
        cur_pos += new Vector2(TILE_WIDTH * 4, 0);
        // The last row runs along y = 2176 from x = 128 and ends at x = 2176 for the final corner.
        select_png = spritesToUse[5];
        for (int j = 0; j < TILE_COUNT; ++j) {
            GameObject go = CreateBorderSpriteWithSprite(select_png);
            go.transform.position = new Vector3(cur_pos.x, cur_pos.y, 0);
            go.transform.parent = this.gameObject.transform;
            cur_pos += new Vector2(TILE_WIDTH * 4, 0);
            border_tiles_[i++] = go;
        }

        //bottom-right
        select_png = spritesToUse[7];
        tileObject = CreateBorderSpriteWithSprite(select_png);
        if (tileObject != null) {
            tileObject.transform.position = new Vector3(cur_pos.x, cur_pos.y, 0);
            tileObject.transform.parent = this.gameObject.transform;
            border_tiles_[i++] = tileObject;
        }
    }

    /// <summary>
    /// Returns a new sprite object on the "grass" sorting layer, or null after logging when the
    /// sprite is missing.
    /// </summary>
    GameObject CreateBorderSpriteWithSprite(Sprite s) {
        if (s != null) {
            GameObject go = new GameObject();
            go.AddComponent<SpriteRenderer>();
            go.GetComponent<SpriteRenderer>().sprite = s;
            go.GetComponent<SpriteRenderer>().sortingLayerName = "grass";
            SpriteRenderer spriteRenderer = go.GetComponent<SpriteRenderer>();
            // A fresh SpriteRenderer starts at order 0, so border sprites draw at order 1 within
            // the layer.
            spriteRenderer.sortingOrder = spriteRenderer.sortingOrder + 1;
            return go;
        } else {
            Debug.Log("Error: can't load tile");
            return null;
        }
    }

    /// <summary>
    /// Tests the 3x3 block around display tile (i,j) against a rule and returns false at the first
    /// failing cell. Neighbours past the grid edge are clamped, so a tile in column 0 compares its
    /// missing left column with column 0 itself.
    /// </summary>
    bool _MatchesTilePattern(GrassPatch patch, TilePattern tile, int i, int j) {
        int current_tile_type = (int)patch.TileType;
        bool matched = true;
        for (int x = i - 1; x <= i + 1; ++x) {
            for (int y = j - 1; y <= j + 1; ++y) {
                int ci = Mathf.Clamp(x, 0, NUM_DISPLAY_TILES - 1);
                int cj = Mathf.Clamp(y, 0, NUM_DISPLAY_TILES - 1);
                GrassPatch curGrassPatch = grass_patches_[ci * NUM_DISPLAY_TILES + cj];

                // Converts grid offsets to pattern cells: x - (i-1) is the column, and the row is
                // flipped because row 0 of a pattern is the top, which is the higher y.
                int px = x - (i - 1);
                int py = 2 - (y - (j - 1));

                // SAME needs an equal type value, LOWER needs the neighbour's value to be below
                // the centre's, and HIGHER needs it to be above.
                switch (tile.pattern[py][px]) {
                    case TileEnums.PatternFlag.SAME:
                        matched = current_tile_type == (int)curGrassPatch.TileType;
                        break;
                    case TileEnums.PatternFlag.LOWER:
                        matched = current_tile_type > (int)curGrassPatch.TileType;
                        break;
                    case TileEnums.PatternFlag.HIGHER:
                        matched = current_tile_type < (int)curGrassPatch.TileType;
                        break;
                    // ANY leaves matched as it is, which is true here because any false result has
                    // already returned.
                    case TileEnums.PatternFlag.ANY:
                        break;
                }

                if (matched == false)
                    return matched;
            }
        }
        return matched;
    }

    /// <summary>
    /// Finds the type and edge display tile (x,y) should take and stages them without changing the
    /// tile, so the neighbour checks of later tiles in the same pass still see the old types. Dirt
    /// uses the dirt rules, Grass2 uses the grass rules, and any other type keeps its type with no
    /// edge.
    /// </summary>
    void _UpdateGrassPatch(int x, int y) {
        GrassPatch curPatch = GetPatchAtIndex(x, y);

        int tilet = (int)curPatch.TileType;
        TileEnums.Edge edget = TileEnums.Edge.None;
        if (curPatch.TileType == TileEnums.Type.Dirt) {
            bool found = false;
            for (int i = 0; i < dirt_patterns_.Length && found == false; ++i) {
                TilePattern[] rotations = dirt_patterns_[i];
                for (int j = 0; j < rotations.Length && found == false; ++j) {
                    // The first match in rule order, and within a rule in rotation order 0..3,
                    // wins; the loop conditions stop there. With no match, the tile keeps its type
                    // and gets Edge.None.
                    if (_MatchesTilePattern(curPatch, dirt_patterns_[i][j], x, y)) {
                        // Dirt shifts by its rule's offset, which is the distance from Grass1 to
                        // Grass2 or zero for the interior rule.
                        tilet += dirt_patterns_[i][j].tileType;
                        edget = dirt_patterns_[i][j].tileEdge;
                        found = true;
                    }
                }
            }
        } else if (curPatch.TileType == TileEnums.Type.Grass2) {
            bool found = false;
            for (int i = 0; i < dirt_patterns_.Length && found == false; ++i) {
                // Bounded by dirt_patterns_.Length, which equals grass_patterns_.Length because
                // the constructor builds one from the other.
                TilePattern[] rotations = grass_patterns_[i];
                for (int j = 0; j < rotations.Length && found == false; ++j) {
                    if (_MatchesTilePattern(curPatch, grass_patterns_[i][j], x, y)) {
                        tilet += grass_patterns_[i][j].tileType;
                        edget = grass_patterns_[i][j].tileEdge;
                        found = true;
                    }
                }
            }
        }

        int index = _GetPatchIndex(x, y);
        updated_patches_[index].tileEdge = edget;
        updated_patches_[index].tileType = (TileEnums.Type)tilet;
        updated_patches_[index].patch = curPatch;
    }

    /// <summary>
    /// Lowers a Grass2 tile by one type level if any of its up to eight in-grid neighbours is more
    /// than one level below it. The change is made in place, but a tile lowered this way sits
    /// exactly one level below Grass2 and so cannot trigger another drop; the sweep order therefore
    /// does not change the result.
    /// </summary>
    void _CheckDowngradePatch(GrassPatch patch, int i, int j) {
        if (patch.TileType == TileEnums.Type.Grass2) {
            for (int x = i - 1; x <= i + 1; ++x) {
                for (int y = j - 1; y <= j + 1; ++y) {
                    if (x >= 0 && x < NUM_DISPLAY_TILES && y >= 0 && y < NUM_DISPLAY_TILES && (x != i || y != j)) {
                        GrassPatch o = grass_patches_[x * NUM_DISPLAY_TILES + y];
                        if ((int)o.TileType < (int)patch.TileType - 1) {
                            patch.TileType = (TileEnums.Type)((int)patch.TileType - 1);
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds every tile's look in order: reset flags and type, downgrade Grass2 tiles next to
    /// much lower tiles, match patterns against the settled types, apply the staged results, then
    /// refresh the sprites.
    /// </summary>
    void _UpdateTiles() {
        for (int i = 0, I = grass_patches_.Length; i < I; ++i) {
            GrassPatch patch = grass_patches_[i];
            patch.Flags = 0;
            patch.UpdatePatchType();
        }

        for (int i = 0; i < NUM_DISPLAY_TILES; ++i) {
            for (int j = 0; j < NUM_DISPLAY_TILES; ++j) {
                GrassPatch patch = GetPatchAtIndex(i, j);
                _CheckDowngradePatch(patch, i, j);
            }
        }

        for (int i = 0; i < NUM_DISPLAY_TILES; ++i) {
            for (int j = 0; j < NUM_DISPLAY_TILES; ++j) {
                _UpdateGrassPatch(i, j);
            }
        }

        // Applied only after every tile has been matched; writing during matching would change
        // what neighbouring tiles compare against.
        for (int i = 0; i < updated_patches_.Length; ++i) {
            UpdateGrassPatchResults res = updated_patches_[i];
            res.patch.TileType = res.tileType;
            res.patch.TileEdge = res.tileEdge;
        }

        // Sprites are refreshed last, so each one sees its tile's final type and edge.
        RegenerateBuffers();
    }

    void RegenerateBuffers() {
        for(int i = 0, I = grass_patches_.Length; i < I; ++i) {
            grass_patches_[i].UpdateSprite();
        }
    }

    /// <summary>
    /// One staged result from _UpdateGrassPatch: the type and edge to give the patch once the pass
    /// ends.
    /// </summary>
    private class UpdateGrassPatchResults {
        public TileEnums.Type tileType;
        public TileEnums.Edge tileEdge;
        public GrassPatch patch;

        public UpdateGrassPatchResults() {
        }

        public UpdateGrassPatchResults(TileEnums.Type tt, TileEnums.Edge te, GrassPatch p) {
            tileType = tt;
            tileEdge = te;
            patch = p;
        }
    }

    private class DirtyPatchInfo
    {
        public GrassPatch patch;
        public int x;
        public int y;
        public DirtyPatchInfo(GrassPatch p, int i, int j)
        {
            patch = p;
            x = i;
            y = j;
        }
    }
    /// <summary>
    /// Takes the SPathing component on this same object and hands it this grid.
    /// </summary>
    void _SetupPathing() {
        this._pathing = this.GetComponent<SPathing>();
        this._pathing.Init(this);
    }

    /// <summary>
    /// Runs a queued rebuild at most once per call, then clears the request.
    /// </summary>
    public void FrameUpdate() {
        if (tiles_dirty_) {
            _UpdateTiles();
            tiles_dirty_ = false;
        }
    }

    /// <summary>
    /// Destroys every tile object and then the border sprites. When there are no tiles it returns
    /// at once and leaves the border array alone; _InitBorder clears that array itself.
    /// </summary>
    public void Clear() {
        if (grass_patches_ == null)
            return;

        foreach (GrassPatch patch in grass_patches_) {
            GameObject.Destroy(patch.gameObject);
        }
        grass_patches_ = null;

        if (border_tiles_ == null)
            return;

        foreach (GameObject border_tile in border_tiles_) {
            GameObject.Destroy(border_tile);
        }
        border_tiles_ = null;
    }

    /// <summary>
    /// Expects a 32x32 playfield in row-major order, entry i*32+j, each entry a dictionary with
    /// "fert", "health" and "ti" values. Values are parsed from their string form, so numbers and
    /// numeric strings both work. The grid is first rebuilt from the layout texture, then
    /// overwritten per playfield tile.
    /// </summary>
    public void LoadGrassPatches(List<object> patchesArray, int borderType) {
        Debug.Log("Loading grass patches");
        this.Clear();

        // _SetupGrassPatches calls Clear again, which does nothing then because the tiles are
        // already gone.
        _SetupGrassPatches(borderType);

        for (int i = 0; i < NUM_PLAYFIELD_TILES; ++i) {
            for (int j = 0; j < NUM_PLAYFIELD_TILES; ++j) {
                Dictionary<string, object> gp = (Dictionary<string, object>)patchesArray[i * NUM_PLAYFIELD_TILES + j];

                float fertilizer = float.Parse(gp["fert"].ToString());
                int health = int.Parse(gp["health"].ToString());
                int tile_index = int.Parse(gp["ti"].ToString());

                GrassPatch gpObj = GetPatchAtPlayfieldIndex(i, j);
                gpObj.TileIndex = tile_index;
                gpObj.fertilizer_amount_ = fertilizer;
                gpObj.Health = health;
            }
        }
        
        // Tile types, pathing and camera bounds are rebuilt only after all saved values are in
        // place.
        _UpdateTiles();
        _SetupPathing();
        _UpdateGrassBounds();
        Debug.Log("Grass Patches Updated");
    }

    public Bounds grassBounds { get { return _grassBounds; } }
    Bounds _grassBounds;
    /// <summary>
    /// Starts from a zero-size box at the origin, so the result always includes the origin. It then
    /// grows the box around every renderer under this object, except this object's own renderer,
    /// and passes the box to the main camera's CameraMovement.
    /// </summary>
    void _UpdateGrassBounds() {
        _grassBounds = new Bounds();
        Renderer[] renderers = this.gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer c in renderers) {
            if (c != this.gameObject.GetComponent<Renderer>()) {
                _grassBounds.Encapsulate(c.bounds);
            }
        }
        Camera.main.GetComponent<CameraMovement>().UpdateBounds(_grassBounds);
    }

    /// <summary>
    /// Writes the playfield, not the border ring, in the same i*32+j order and under the same keys
    /// that LoadGrassPatches reads.
    /// </summary>
    public List<object> CreateEncodedGrassPatches() {
        List<object> patchesArray = new List<object>();

        for (int i = 0; i < NUM_PLAYFIELD_TILES; ++i) {
            for (int j = 0; j < NUM_PLAYFIELD_TILES; ++j) {
                GrassPatch gp = GetPatchAtPlayfieldIndex(i, j);

                Dictionary<string, object> patch = new Dictionary<string, object>();
                patch.Add("fert", gp.FertilizerAmount);
                patch.Add("health", gp.Health);
                patch.Add("ti", gp.TileIndex);

                patchesArray.Add(patch);
            }
        }

        return patchesArray;
    }

    public SPathing Pathing { get { return _pathing; } }

    public GameObject grassPatchPrefab;

    /// <summary>
    /// Spawns 20 neutral units, each of a type drawn uniformly from this list.
    /// </summary>
    public void GeneratePlants() {
        int[] npc_types = new int[]{
            46, 47, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 58, 59, 60,
            2, 3, 4, 64, 65, 66, 67, 68, 69, 70, 97
        };
        int numTypes = npc_types.Length;
        for (int i = 0; i < 20; ++i) {
            NavGraphNode n = null;
            do {
                // Draws random world positions across the playfield until the nearest pathing node
                // has no occupier, then spawns there; an occupied node sets n to null so the loop
                // draws again.
                Vector2 randomPos = new Vector2(Random.Range(0f, kWORLDSIZE), Random.Range(0f, kWORLDSIZE));
                n = _pathing.FindNodeAt(randomPos);
                if (null == n.occupier) {
                    // The integer Random.Range excludes its upper bound, so the index runs from 0
                    // to numTypes - 1.
                    int selectedType = npc_types[Random.Range(0, numTypes)];
                    Game.Instance.SpawnUnit(selectedType, (int)(TileEnums.Team.Neutral), n.transform.position);
                } else n = null;
            } while (n == null);
        }
    }

    /// <summary>
    /// Picks a sprite from the set for the tile type; any type other than Dirt or Grass1 uses
    /// grassSprites02. Plain tiles and all Dirt tiles use the 1-based tile index, so ti = 1 selects
    /// element 0. Edged tiles use a fixed slot for each edge, apart from SPOT and WATER, which vary
    /// with the tile index.
    /// </summary>
    public Sprite GetGrassTileSprite(TileEnums.Type tile_type, TileEnums.Edge tile_edge, int tile_index_) {
        int ti = tile_index_;
        int tileImageX = 0;
        int tileImageY = 0;

        // Variant coordinates taken from the tile index: dirt uses X from 1 to 4, and other types
        // use X from 1 to 2 and Y from 1 to 4.
        switch (tile_type) {
            case TileEnums.Type.Dirt:
                tileImageX = 1 + ti % 4;
                break;
            default:
                tileImageX = 1 + ti % 2;
                tileImageY = 1 + ti % 4;
                break;
        }

        Sprite[] sprites = grassSprites02;
        if (tile_type == TileEnums.Type.Dirt) {
            sprites = ground01;
        } else if (tile_type == TileEnums.Type.Grass1) {
            sprites = grassSprites01;
        } else if (tile_type == TileEnums.Type.Grass2) {
            sprites = grassSprites02;
        }

        Sprite s = null;
        if (tile_edge == TileEnums.Edge.None || tile_type == TileEnums.Type.Dirt) {
            int index = ti - 1;
            s = sprites[index];
        } else {
            int index = 0;
            switch (tile_edge) {
                case TileEnums.Edge.TL_OUT:
                    index = 33;
                    break;
                case TileEnums.Edge.TR_OUT:
                    index = 36;
                    break;
                case TileEnums.Edge.DL_OUT:
                    index = 16;
                    break;
                case TileEnums.Edge.DR_OUT:
                    index = 19;
                    break;
                case TileEnums.Edge.TL_IN:
                    index = 32;
                    break;
                case TileEnums.Edge.TR_IN:
                    index = 35;
                    break;
                case TileEnums.Edge.DL_IN:
                    index = 15;
                    break;
                case TileEnums.Edge.DR_IN:
                    index = 18;
                    break;
                case TileEnums.Edge.TOP:
                    index = 34;
                    break;
                case TileEnums.Edge.LEFT:
                    index = 28;
                    break;
                case TileEnums.Edge.RIGHT:
                    index = 30;
                    break;
                case TileEnums.Edge.DOWN:
                    index = 17;
                    break;
                case TileEnums.Edge.DIAG_LEFT:
                    index = 29;
                    break;
                case TileEnums.Edge.DIAG_RIGHT:
                    index = 31;
                    break;
                case TileEnums.Edge.SPOT:
                    int spot_index = 20;
                    // SPOT variants fill slots 20 to 27; for example, ti = 5 gives X = 2 and Y =
                    // 2, so the slot is 20 + 4 + 1 = 25.
                    index = spot_index + (tileImageX - 1) * 4 + (tileImageY - 1);
                    break;
                case TileEnums.Edge.WATER:
                    // Reached only by non-dirt tiles, so X is 1 or 2 and the slot is 38 or 39.
                    int water_index = 37;
                    index = water_index + (tileImageX);
                    break;
                case TileEnums.Edge.None:
                    break;
            }

            s = sprites[index];
        }

        return s;
    }
}

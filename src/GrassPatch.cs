using UnityEngine;

/// <summary>
/// One 64x64 tile of the field, on grassPatchPrefab (with a SpriteRenderer and a collider, so a
/// tap with a tool finds it). Health 0..100 is the grass left: sheep eat it down, watering and
/// fertilizer bring it back. Its tile type follows the health: bare Dirt at 0, thin Grass1 below
/// half, full Grass2 above; Grass then picks the edge tiles against the neighbours.
/// </summary>
public class GrassPatch : GameEntity
{
    public const int kTHIN_GRASS_BELOW = 50;

    public Vector3 position_;
    public float fertilizer_amount_;
    public int Flags;

    private int _health;
    public int Health { get { return _health; } set { _health = Mathf.Clamp(value, 0, 100); } }

    public TileEnums.Type TileType { get; set; }
    public TileEnums.Edge TileEdge { get; set; }
    public int TileIndex { get; set; }
    public NavGraphNode Node { get; set; }

    /// <summary>
    /// Fertilizer left on the patch: eating spends it before the grass itself.
    /// </summary>
    public float FertilizerAmount { get { return fertilizer_amount_; } }

    /// <summary>
    /// The node standing for whatever occupies this patch, or null when it is free; the older
    /// search (GraphSearch.cs) asks it IsSheep.
    /// </summary>
    public NavGraphNode Occupier { get { return (null != Node && null != Node.occupier) ? Node : null; } }

    void Awake() {
        type = ObjectType.Object_Grass;
    }

    public TileEnums.Type ChooseTileType() {
        if (Health <= 0)
            return TileEnums.Type.Dirt;
        return Health < kTHIN_GRASS_BELOW ? TileEnums.Type.Grass1 : TileEnums.Type.Grass2;
    }

    /// <summary>
    /// Picks one of the 4 plain tile variants; sprite sheets hold them at 0..3 (TileIndex - 1).
    /// </summary>
    public int ChooseTileIndex() {
        return Random.Range(1, 5);
    }

    /// <summary>
    /// Resets the type from the health before Grass matches the edge patterns again.
    /// </summary>
    public void UpdatePatchType() {
        TileType = ChooseTileType();
        TileEdge = TileEnums.Edge.None;
    }

    public void UpdateSprite() {
        GetComponent<SpriteRenderer>().sprite = Grass.Instance.GetGrassTileSprite(TileType, TileEdge, TileIndex);
    }

    public void DecreaseHealth(int amount) {
        int fromFertilizer = (int)Mathf.Min(fertilizer_amount_, amount);
        fertilizer_amount_ -= fromFertilizer;
        Health -= amount - fromFertilizer;
    }

    public void Water(int amount) {
        Health += amount;
    }

    /// <summary>
    /// Full grass, and a reserve as large again that eating spends first.
    /// </summary>
    public void Fertilize() {
        Health = 100;
        fertilizer_amount_ = 100;
    }
}

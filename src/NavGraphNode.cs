using UnityEngine;

/// <summary>
/// A walk node at the centre of one playfield grass patch. It records what stands on it (a sheep,
/// dog, bale, item, decoration or building) and the uid of a mushroom growing there. Its object
/// carries a MeshRenderer with no mesh, so debug tints of a path show nothing.
/// </summary>
public class NavGraphNode : MonoBehaviour
{
    public GameObject occupier;
    public GrassPatch grassPatch;

    private ulong _mushroom;

    /// <summary>
    /// The uid of the mushroom decoration on this node, or 0. A mushroom picked or eaten is taken
    /// off the farm without telling pathing, so an id whose decoration is gone reads as 0.
    /// </summary>
    public ulong mushroom {
        get {
            if (_mushroom > 0 && null == Game.Instance.GetDecorationWithUID(_mushroom))
                _mushroom = 0;
            return _mushroom;
        }
        set { _mushroom = value; }
    }

    public GameEntity OccupierEntity {
        get { return null == occupier ? null : occupier.GetComponent<GameEntity>(); }
    }

    public bool IsSheep {
        get { return null != OccupierEntity && OccupierEntity.type == GameEntity.ObjectType.Object_Sheep; }
    }
}

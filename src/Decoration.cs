/*
 * Places a decoration at a saved or new position, picks its sprite, collider size and shadow from
 * the building definition for its typeID, and saves itself with Encode using the same keys
 * Init(dict) reads. Both Init overloads set the saved fields and then call _Init, which rebuilds
 * the visuals; Cut and the growth step in Update also call _Init after changing growStage. Only
 * rose bushes grow: Update compares lastGrownTimestamp plus the definition's "grow" interval with
 * the machine time. Each frame Update also sets the sorting order from screen height unless a
 * DraggingObject is attached.
 */
using UnityEngine;
using System.Collections.Generic;

public class Decoration : GameEntity {
    public SpriteRenderer shadow;
    public bool isTree;
	public int growStage;
	/// <summary>
	/// Machine time of the last stage change; together with the definition's "grow" interval it
	/// decides when Update advances a rose bush.
	/// </summary>
	public ulong lastGrownTimestamp;
	
    public void Init(Dictionary<string, object> dict) {
        uid = syUtils.GetAsLong(dict["uid"]);
        typeID = syUtils.GetAsInt(dict["typeid"]);
        float x = syUtils.GetAsFloat(dict["pos_x"]);
        float y = syUtils.GetAsFloat(dict["pos_y"]);
        gameObject.transform.position = new Vector3(x, y, 0.0f);
		
		// "stage" and "grow_t" are optional, so a dictionary without them leaves growStage and
		// lastGrownTimestamp as they were; the out value is ignored and the indexer reads the
		// entry again.
		object objectForGrowStage = null;
		if(dict.TryGetValue("stage", out objectForGrowStage))
		{
			growStage = syUtils.GetAsInt(dict["stage"]);
		}
	
	
		if(dict.TryGetValue("grow_t", out objectForGrowStage))
		{
        	lastGrownTimestamp = syUtils.GetAsLong(dict["grow_t"]);
		}
		
		// A rose bush with no saved timestamp starts its timer now; with 0 kept, 0 plus the grow
		// interval would already be past and it would grow on the first frame.
		if(IsRoseBush && lastGrownTimestamp == 0) {
			lastGrownTimestamp = Game.Instance.GetAbsoluteMachineTime();
		}
		
        _Init();
    }

    /// <summary>
    /// A fresh decoration starts at stage 0 with its growth timer started now; uid is 0 when not
    /// given.
    /// </summary>
    public void Init(int _typeID, ulong _uid = 0) {
        uid = _uid;
        typeID = _typeID;
		growStage = 0;
		lastGrownTimestamp = Game.Instance.GetAbsoluteMachineTime();
        _Init();
    }

    public Dictionary<string, object> Encode() {
        Dictionary<string, object> dict = new Dictionary<string, object>() {
            {"uid", uid},
            {"typeid", typeID},
            {"pos_x", gameObject.transform.position.x},
            {"pos_y", gameObject.transform.position.y},
			{"stage", growStage},
			{"grow_t", lastGrownTimestamp},
        };
        return dict;
    }

    private void _Init() {
        type = ObjectType.Object_Decoration;
        // With a "stages" entry, growStage is clamped to 0..stages-1 and the texture gets a
        // 1-based suffix: stages 3 and growStage 5 give stage 2 and "<texture>_3". Without the
        // entry the plain texture name is used.
        Dictionary<string, object> def = GameManager.Instance.GetBuildingDefinition(typeID);
        int totalStages = 0;
        if (def.ContainsKey("stages")) {
            totalStages = syUtils.GetAsInt(def["stages"]);
            growStage = Mathf.Clamp(growStage, 0, totalStages - 1);
        }
        string textureName;
        if (totalStages == 0) {
            textureName = def["texture"].ToString();
        } else {
            textureName = def["texture"] + "_" + (growStage + 1);
        }
        isTree = false;
        // Any texture name containing "tree" marks the decoration as a tree, which later moves its
        // shadow below the trunk.
        if (textureName.Contains("tree")) {
            isTree = true;
        }

        string path = "Textures/" + textureName;
        Sprite tx = Resources.Load(path, typeof(Sprite)) as Sprite;
        if (tx != null) {
            gameObject.GetComponent<SpriteRenderer>().sprite = tx;
            BoxCollider2D boxCollider = gameObject.GetComponent<BoxCollider2D>();
            // The collider is sized to the sprite's world bounds so clicks cover the whole image;
            // if loading fails the previous sprite and collider stay.
            boxCollider.size = new Vector2(tx.bounds.size.x, tx.bounds.size.y);
        } else {
            Debug.Log("Error: can't load sprite");
        }

        // Cleared first so a definition with no shadow, or an empty shadow name, shows none.
        shadow.sprite = null;
        if (def.ContainsKey("shadow")) {
            textureName = def["shadow"].ToString();
            if (textureName.Length > 0) {
                path = "Textures/" + textureName;
                tx = Resources.Load(path, typeof(Sprite)) as Sprite;
                if (tx != null) {
                    shadow.sprite = tx;
                    if (isTree) {
                        Bounds treeBounds = gameObject.GetComponent<SpriteRenderer>().bounds;
                        Vector3 pos = shadow.gameObject.transform.position;
                        pos.x = gameObject.transform.position.x;
                        // Trees get the shadow a quarter of the sprite's height below its centre
                        // (half of the half-height extent).
                        pos.y = gameObject.transform.position.y - treeBounds.extents.y / 2;
                        shadow.gameObject.transform.position = pos;
                    } else {
                        shadow.gameObject.transform.position = gameObject.transform.position;
                    }
                } else {
                    Debug.Log("Error: can't load sprite");
                }
            }
        }
    }

	public void Cut() {
		growStage = 0;
		lastGrownTimestamp = Game.Instance.GetAbsoluteMachineTime();
		_Init();
	}
	
	/// <summary>
	/// True only on the last stage, e.g. stages 3 and growStage 2; a decoration without stages is
	/// never fully grown.
	/// </summary>
	public bool isFullyGrown() {
		Dictionary<string, object> def = GameManager.Instance.GetBuildingDefinition(typeID);
		if (def.ContainsKey("stages")) {
			int totalStages = syUtils.GetAsInt(def["stages"]);
			return (totalStages == (growStage+1));
		}
		
		return false;
	}
	
	void Update() {
	
		if (IsRoseBush) {
			Dictionary<string, object> def = GameManager.Instance.GetBuildingDefinition(typeID);
			if (def.ContainsKey("stages")) {

				ulong growfreq = syUtils.GetAsLong(def["grow"]);
				int totalStages = syUtils.GetAsInt(def["stages"]);
			
				ulong currentTS = Game.Instance.GetAbsoluteMachineTime();
				// At most one stage per frame, stopping at stages-1. The timestamp is reset to now
				// rather than advanced by the interval, so time beyond one interval is not carried
				// over.
				if((lastGrownTimestamp + growfreq) <= currentTS && growStage < totalStages-1) 
				{
					lastGrownTimestamp = Game.Instance.GetAbsoluteMachineTime();
					growStage++;
					_Init();
				}
			}
		}
		
		// While a DraggingObject is attached sorting is left alone. Otherwise the order is the
		// negated screen y: screen y 100 gives -100 and draws over an object at y 300 (-300);
		// every child renderer gets the same order.
		if (null == gameObject.GetComponent<DraggingObject>()) {
            int sortingOrder = (int) Camera.main.WorldToScreenPoint(transform.position).y * -1;
            GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;
            SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer renderer in renderers) {
                renderer.sortingOrder = sortingOrder;
            }
        }
    }
}

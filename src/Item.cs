/*
 * Represents an item, either placed in the world or kept in storage. An item is built from a
 * definition id, from saved data (the inverse of Encode), or by the static helpers, which either
 * put a new item into a storage building or drop it at a world position. ToFarmObject gives the
 * item a sprite and a collider. MoveToPosition slides the item's parent to a target and then calls
 * ConvertToStorage, which strips the visuals and destroys the parent. FrameUpdate re-sorts the
 * item's sprites by their height on screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class Item : GameEntity
{
    public int  value;       //used to determine status of the item (uses remaining, cash value, etc.)
    public ItemCategory category;
    public ulong owner;
    public WidgetButtonType widgetType;
    public float moveSpeed = 100;

    /// <summary>
    /// _value is kept only for categories not listed below. Resource and Supplies take "uses",
    /// Crafts take "cash", and Materials take half of "cash" by integer division, so a cash of 15
    /// gives a value of 7. Food keeps _value.
    /// </summary>
    public void Init( int _typeID, int _value, ulong _uid ) {
        uid = _uid;
        typeID = _typeID;
        value = _value;
        owner = 0;
        widgetType = WidgetButtonType.Widget_Resource;

        Dictionary<string, object> dict = GameManager.Instance.GetItemDefinition(typeID);
        category = (ItemCategory)syUtils.GetAsInt(dict["category"]);
        // Object_Widget is the default; of the categories checked below, only Food changes the
        // type.
        type = ObjectType.Object_Widget;

        if( category == ItemCategory.Category_Food ) {
            type = ObjectType.Object_Food;
        } else if ( category == ItemCategory.Category_Resource ||
                    category == ItemCategory.Category_Supplies) {
            value = syUtils.GetAsInt( dict["uses"] );
        } else if ( category == ItemCategory.Category_Crafts ) {
            value = syUtils.GetAsInt( dict["cash"] );
        } else if ( category == ItemCategory.Category_Materials ) {
            int cash_val = syUtils.GetAsInt( dict["cash"] );
            value = cash_val / 2;
        }

    }

    public void Init( Dictionary<string,object> itemInfo ) {
        // Restores the state written by Encode. The category comes from the saved data, but the
        // Food check reads the definition again, and type is assigned here only for food.
        uid = syUtils.GetAsLong( itemInfo["uid"] );
        typeID = syUtils.GetAsInt( itemInfo["type_id"] );
        value = syUtils.GetAsInt( itemInfo["value"] );
        owner = syUtils.GetAsLong( itemInfo["owner"] );
        widgetType = (WidgetButtonType)syUtils.GetAsInt( itemInfo["widget_type"] );
        category = (ItemCategory)syUtils.GetAsInt( itemInfo["category"] );

        float tx = syUtils.GetAsFloat( itemInfo["pos_x"] );
        float ty = syUtils.GetAsFloat( itemInfo["pos_y"] );
        // The current z is kept, so restoring the 2D position does not change depth.
        this.transform.position = new Vector3( tx, ty, this.transform.position.z);

        Dictionary<string, object> dict = GameManager.Instance.GetItemDefinition(typeID);
        if( (ItemCategory)syUtils.GetAsInt(dict["category"]) == ItemCategory.Category_Food ) {
            type = ObjectType.Object_Food;
        }
    }

    /// <summary>
    /// The keys match those read by Init(Dictionary). Enums are stored as ints, and only the x and
    /// y of the position are saved.
    /// </summary>
    public Dictionary<string,object> Encode() {
        Dictionary<string,object> retDict = new Dictionary<string, object>() {
            {"uid", uid},
            {"type_id", typeID},
            {"value", value},
            {"owner", owner},
            {"widget_type", (int)widgetType},
            {"category", (int)category},
            {"pos_x", transform.position.x},
            {"pos_y", transform.position.y}
        };

        return retDict;
    }

    /// <summary>
    /// Each use lowers value by one; what value counts depends on the category set in Init.
    /// </summary>
    public void Use() {
        value--;
    }

    /// <summary>
    /// Each Is* property tests typeID against one fixed id, or, for watering pots and fertilizers,
    /// against the inclusive ranges 2–4 and 5–7.
    /// </summary>
    public bool IsElixir {
        get { return ( typeID == 10 ); }
    }

    public bool IsInstagrow {
        get{ return ( typeID == 9 ); }
    }

    public bool IsWateringPot {
        get{ return ( typeID >= 2 && typeID <= 4 ); }
    }

    public bool IsFertilizer {
        get { return ( typeID >= 5 && typeID <= 7 ); }
    }

    public bool IsMedicine {
        get { return ( typeID == 35 ); }
    }

    public bool IsBulldozer {
        get { return ( typeID == 33 ); }
    }

    public bool IsShovel {
        get { return ( typeID == 32 ); }
    }

    public bool IsPerfume {
        get { return ( typeID == 34 ); }
    }

    public bool IsBell{
        get { return ( typeID == 8 ); }
    }

    public bool IsShotgun{
        get { return ( typeID == 36 ); }
    }

    public bool IsGloves{
        get { return ( typeID == 37 ); }
    }

    public bool IsGardenScissors{
        get { return ( typeID == 70 ); }
    }

    public bool IsSteroids{
        get { return ( typeID == 72 ); }
    }

    public bool IsYouthPotion{
        get { return ( typeID == 73 ); }
    }

    public bool IsDogFood{
        get { return ( typeID == 114 ); }
    }

    /// <summary>
    /// Returns false without creating anything when CheckAvailableStorage finds no building for the
    /// definition's storage_type. Otherwise storage type 1 adds the item to the building's
    /// WarehouseBuilding and type 2 adds it to its ToolsBuilding.
    /// </summary>
    public static bool CreateAndStoreNewItem( int _itemID ) {
        Dictionary<string,object> dict = GameManager.Instance.GetItemDefinition(_itemID);
        int storageType = syUtils.GetAsInt( dict["storage_type"] );
        Building b = Game.Instance.CheckAvailableStorage(storageType);
        if ( null == b ) {
            return false;
        }

        GameObject obj = new GameObject();
        obj.AddComponent<Item>();
        Item i = obj.GetComponent<Item>();
        // "uses" is passed as the starting value, but Init may replace it depending on the
        // category.
        i.Init( _itemID, syUtils.GetAsInt( dict["uses"] ), GameManager.GenerateUID() );

        if ( storageType == 1 ) {
            //grab the first warehouse you can find
            WarehouseBuilding warehouse = b.GetComponent<WarehouseBuilding>();
            warehouse.AddItem( i );
        } else if ( storageType == 2 ) {
            ToolsBuilding toolShed = b.GetComponent<ToolsBuilding>();
            toolShed.AddItem( i );
        }

        return true;
    }

    public static GameObject CreateAndDropItemAt( int _itemID, Vector2 worldPos ) {
        Dictionary<string,object> dict = GameManager.Instance.GetItemDefinition(_itemID);

        GameObject obj = new GameObject();
        obj.AddComponent<Item>();
        Item i = obj.GetComponent<Item>();
        i.Init( _itemID, syUtils.GetAsInt( dict["uses"] ), GameManager.GenerateUID() );

        // The extension is stripped because Resources.Load paths have none.
        string iconName = dict["iconName"].ToString();
        iconName = Path.GetFileNameWithoutExtension(iconName); //remove the extension
        string rsrc_loc = "Textures/" + iconName;
        Sprite this_sprite = Resources.Load(rsrc_loc, typeof(Sprite)) as Sprite;

        // A renderer is added only when none exists, so the object never carries two.
        SpriteRenderer rend = obj.GetComponent<SpriteRenderer>();
        if ( rend == null ) {
            rend = obj.AddComponent<SpriteRenderer>();
        }
        rend.sprite = this_sprite;
        rend.sortingLayerName = "world";
        rend.sortingOrder = 1;

        // x and y come from worldPos, while z stays at the new object's own depth.
        obj.transform.position = new Vector3(worldPos.x, worldPos.y, i.transform.position.z );

        return obj;
    }

    public void ToFarmObject() {

        Dictionary<string,object> dict = GameManager.Instance.GetItemDefinition(typeID);

        // Unlike the drop helper, this uses textureName as it is, without stripping an extension.
        string imageName = dict["textureName"].ToString();
        string rsrc_loc = "Textures/" + imageName;
        Sprite this_sprite = Resources.Load(rsrc_loc, typeof(Sprite)) as Sprite;

        SpriteRenderer rend = this.gameObject.GetComponent<SpriteRenderer>();
        if ( rend == null ) {
            rend = this.gameObject.AddComponent<SpriteRenderer>();
        }
        rend.sprite = this_sprite;
        rend.sortingLayerName = "world";
        // The sprite is assigned first, so the newly added BoxCollider2D fits its bounds; it is
        // added only when missing, so repeated calls do not stack colliders.
        if ( GetComponent<BoxCollider2D>() == null ) {
            this.gameObject.AddComponent<BoxCollider2D>();
        }

    }

    /// <summary>
    /// Moves the parent object, not this one, at moveSpeed world units per second, so the item must
    /// have a parent.
    /// </summary>
    public void MoveToPosition( Vector3 pos, float time ) {
        StartCoroutine(MoveTo(pos, time));
    }

    IEnumerator MoveTo(Vector3 newPos, float time) {
        GameObject parentObj = this.transform.parent.gameObject;
        // MoveTowards never overshoots, so the loop ends exactly at newPos. At a moveSpeed of 100
        // and 50 frames per second, each step covers 2 units.
        while ( parentObj.transform.position != newPos ) {
            float step = moveSpeed * Time.deltaTime;
            parentObj.transform.position = Vector3.MoveTowards( parentObj.transform.position, newPos, step );
            yield return null;
        }

        ConvertToStorage();

    }

    /// <summary>
    /// The order matters: the widget is unregistered and the visuals are removed, then the item is
    /// moved up to its grandparent before the parent is destroyed. Destroying the parent first
    /// would destroy this child with it.
    /// </summary>
    public void ConvertToStorage() {
        //becomes inventory item
        Game.Instance.RemoveWidget(this.gameObject);
        Destroy(GetComponent<BoxCollider2D>());
        Destroy(GetComponent<SpriteRenderer>());

        GameObject parentObj = this.transform.parent.gameObject;

        this.transform.SetParent(parentObj.transform.parent);

        Destroy(parentObj);
    }

    public void FrameUpdate() {
        if ( null != this.GetComponent<SpriteRenderer>() ) {
            // The sorting order is the negated screen y, so items lower on screen draw on top: a
            // screen y of 300 gives -300, and 100 gives -100. GetComponentsInChildren also returns
            // this object's own renderer, and every renderer gets the same order.
            int i = (int)(Camera.main.WorldToScreenPoint(transform.position).y) * -1;
            this.GetComponent<SpriteRenderer>().sortingOrder = i;
            SpriteRenderer[] r = this.GetComponentsInChildren<SpriteRenderer>();
            foreach ( SpriteRenderer rend in r ) {
                rend.sortingOrder = i;
            }
        }
    }

}

/*
 * Holds a building's item inventory as Item components, each on its own GameObject that is
 * parented under the building and deactivated. The dictionary Init overload rebuilds items from
 * saved data, and Encode writes them back. HasCapacity and AddItem cap the count using the
 * capacity for the current level from the building definition. Items are found and removed by uid,
 * and OnDestroy destroys the GameObjects of listed items.
 */
using System.Collections.Generic;
using UnityEngine;

public class WarehouseBuilding : Building
{
    /// <summary>
    /// Created by Init, so every other member needs Init to have run first.
    /// </summary>
    private List<Item> _inventory;

    public WarehouseBuilding() { }

    public override void Init(int unitTypeID, GameEntity.BuildStatus status, BuildRotation rotation, int level)
    {
        base.Init(unitTypeID, status, rotation, level);

        if (null == _inventory)
            _inventory = new List<Item>();
    }

    /// <summary>
    /// dict must hold an "inventory" key whose value is either a typed list of dictionaries or a
    /// plain object list.
    /// </summary>
    public override void Init(Dictionary<string, object> dict)
    {
        base.Init(dict);

        if (null == _inventory)
            _inventory = new List<Item>();

        if (typeof(List<Dictionary<string, object>>) == dict["inventory"].GetType())
        {
            List<Dictionary<string, object>> itemDictList = (List<Dictionary<string, object>>)dict["inventory"];
            if (null != itemDictList)
            {
                foreach (Dictionary<string, object> itemDict in itemDictList)
                {
                    GameObject itemGO = new GameObject();
                    itemGO.AddComponent<Item>();
                    Item itemComponent = itemGO.GetComponent<Item>();
                    itemComponent.Init(itemDict);

                    // Parenting under the building and deactivating keeps stored items hidden and
                    // moving with the building.
                    itemComponent.transform.SetParent(transform);
                    itemGO.SetActive(false);

                    // Entries with a typeID of zero or less are not added to the list, and their
                    // GameObject stays as an inactive child.
                    if (itemComponent.typeID > 0)
                    {
                        // Give it a UID if it doesn't already have one
                        if (itemComponent.uid == 0)
                            itemComponent.uid = GameManager.GenerateUID();

                        _inventory.Add(itemComponent);
                    }
                }
            }
        }
        else
        {
            // Each element is cast to a dictionary as it is enumerated, so any other element type
            // throws.
            List<object> itemDictList = (List<object>)dict["inventory"];
            if (null != itemDictList)
            {
                foreach (Dictionary<string, object> itemDict in itemDictList)
                {
                    GameObject itemGO = new GameObject();
                    itemGO.AddComponent<Item>();
                    Item itemComponent = itemGO.GetComponent<Item>();
                    itemComponent.Init(itemDict);

                    itemComponent.transform.SetParent(transform);
                    itemGO.SetActive(false);

                    if (itemComponent.typeID > 0)
                    {
                        // Give it a UID if it doesn't already have one
                        if (itemComponent.uid == 0)
                            itemComponent.uid = GameManager.GenerateUID();

                        _inventory.Add(itemComponent);
                    }
                }
            }
        }
    }

    public List<Item> GetInventory()
    {
        return _inventory;
    }

    /// <summary>
    /// Only items with typeID from 1 to 9999 and a category below Category_MAX are saved; nulls and
    /// out-of-range entries are left out.
    /// </summary>
    public override Dictionary<string, object> Encode()
    {
        Dictionary<string, object> dict = base.Encode();

        List<Dictionary<string, object>> itemsList = new List<Dictionary<string, object>>();
        foreach (Item item in _inventory)
        {
            if (null != item && item.typeID > 0 && item.typeID < 10000 && (int)item.category < (int)ItemCategory.Category_MAX)
            {
                Dictionary<string, object> itemDict = item.Encode();
                itemsList.Add(itemDict);
            }
        }

        dict.Add("inventory", itemsList);

        return dict;
    }

    void OnDestroy()
    {
        // Destroys only items still in the list; removed items and entries that were skipped at
        // load are not covered here.
        foreach (Item item in _inventory)
        {
            if (null != item)
                Destroy(item.gameObject);
        }
    }

    public override bool HasCapacity()
    {
        Dictionary<string, object> buildingDict = GameManager.Instance.GetBuildingDefinition(typeID);

        List<object> levels = (List<object>)buildingDict["levels"];
        // Levels are 1-based, so level 1 reads the first entry of "levels".
        Dictionary<string, object> data = (Dictionary<string, object>)levels[level - 1];

        int totalCapacity = syUtils.GetAsInt(data["capacity"]);

        // With a capacity of 5, a fifth item is still accepted but a sixth is refused.
        if (_inventory.Count < totalCapacity)
        {
            return true;
        }

        return false;
    }

    public bool AddItem(Item item)
    {
        if (!HasCapacity())
            return false;

        // The building's uid is recorded as the item's owner. The item's GameObject is not
        // reparented here.
        item.owner = uid;
        _inventory.Add(item);

        return true;
    }

    public bool RemoveItem(Item item)
    {
        // Matches by uid and removes only the first match, leaving its GameObject and owner
        // untouched.
        for (int itemIndex = 0; itemIndex < _inventory.Count; itemIndex++)
        {
            if (null != _inventory[itemIndex])
            {
                Item storedItem = _inventory[itemIndex];
                if (storedItem.uid == item.uid)
                {
                    _inventory.RemoveAt(itemIndex);
                    return true;
                }
            }
        }

        return false;
    }

    public bool RemoveItem(ulong itemUID)
    {
        for (int itemIndex = 0; itemIndex < _inventory.Count; itemIndex++)
        {
            if (null != _inventory[itemIndex])
            {
                Item storedItem = _inventory[itemIndex];
                if (storedItem.uid == itemUID)
                {
                    _inventory.RemoveAt(itemIndex);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first item whose uid matches, or null.
    /// </summary>
    public Item GetItem(ulong itemUID)
    {
        for (int itemIndex = 0; itemIndex < _inventory.Count; itemIndex++)
        {
            if (null != _inventory[itemIndex])
            {
                Item storedItem = _inventory[itemIndex];
                if (storedItem.uid == itemUID)
                {
                    return storedItem;
                }
            }
        }

        return null;
    }
}

/*
 * Holds a scene object's unique ID, numeric type ID and object kind, and sorts the object into
 * item groups by testing the type ID against fixed values and ranges. Nested enums list item
 * categories, bit flags, build states, object kinds and widget button kinds.
 */
using System;
using UnityEngine;

public class GameEntity : MonoBehaviour
{
    /// <summary>
    /// Category_MAX comes after the real categories, so its value, 10, equals their count.
    /// </summary>
    public enum ItemCategory { Category_Building, Category_Decoration, Category_Food, Category_TownBuildings, 
        Category_Resource, Category_Supplies, Category_Crafts, Category_Materials, Category_Boosters, Category_Dogs, Category_MAX }
    /// <summary>
    /// Each flag is a distinct power of two, so flags can be ORed into a mask and tested with a
    /// bitwise AND.
    /// </summary>
    public enum ObjectFlag { ObjectFlag_Sheep =1, ObjectFlag_GrassPatch=2, ObjectFlag_Building=4, ObjectFlag_Widget=8, ObjectFlag_Item=16,
        ObjectFlag_Wolf=32, ObjectFlag_EasterEgg=64, ObjectFlag_Dog=128, ObjectFlag_All=223};
    /// <summary>
    /// BuildStatus_MAX comes last, so its value, 14, equals the number of real states.
    /// </summary>
    public enum BuildStatus { BuildStatus_None, BuildStatus_Building, BuildStatus_Complete, BuildStatus_Shearing,
        BuildStatus_ShearingDone, BuildStatus_Sleeping, BuildStatus_Awake, BuildStatus_Bathing, BuildStatus_BathDone, BuildStatus_BreedingDone,
        BuildStatus_MaleNeeded, BuildStatus_FemaleNeeded,BuildStatus_Breeding, BuildStatus_BreedingFailed,BuildStatus_MAX };
    public enum ObjectType     {  Object_Building, Object_Decoration, Object_Food, Object_Build, 
        Object_Ambient, Object_Background, Object_Grass, Object_Sheep, Object_Widget, Object_Dog, Object_Wolf, Object_FlyingEgg, Object_None };
    public enum WidgetButtonType { Widget_None, Widget_Resource, Widget_MAX };


    // Unique ID of this object
    private UInt64 _uid;
    public UInt64 uid { get { return _uid; } set { _uid = value; } }

    // Type ID of FarmData
    private Int32 _typeID;
    public Int32 typeID { get { return _typeID; } set { _typeID = value;} }
        
    private ObjectType _type;
    public ObjectType type { get { return _type; } set { _type = value; } }
    
    /// <summary>
    /// Matches exactly the union of the poisonous (97) and healthy (134) checks below.
    /// </summary>
    public bool IsMushroom { get { return  (_typeID == 97 || _typeID == 134) ? true : false; } }
    public bool IsPoisonousMushroom { get { return  (_typeID == 97) ? true : false; } }
    public bool IsHealthyMushroom{ get { return  (_typeID == 134) ? true : false; } }
    public bool IsRoseBush { get { return  (_typeID == 122 || _typeID == 123) ? true : false; } }
    /// <summary>
    /// The range bounds are strict, so this matches 62, 63, 98 through 103, and 141 through 148;
    /// 97, 104, 140 and 149 do not match.
    /// </summary>
    public bool IsFence { get { return ( _typeID == 62 || _typeID == 63 || (_typeID > 97 && _typeID < 104) || 
                (_typeID > 140 && _typeID < 149)) ? true : false; } }
    public bool IsHappyFood { get { return  (_typeID == 87 || _typeID == 106 || _typeID == 98)  ? true : false; } }
    public bool IsSkullCandle { get { return  (_typeID == 137) ? true : false; } }
    /// <summary>
    /// The bounds are inclusive, so 149, 150 and 151 all match.
    /// </summary>
    public bool IsPumpkin { get { return  (_typeID >= 149 && _typeID <= 151) ? true : false; } }
    public bool IsMulledWine { get { return  (_typeID == 99) ? true : false; } }
    public bool IsSnow { get { return  (_typeID >= 157 && _typeID <= 159) ? true : false; } }
    public bool IsIceMelter { get { return  (_typeID == 105) ? true : false; } }
    public bool IsRedPocket { get { return  (_typeID == 107) ? true : false; } }
}

/*
 * Holds one sheep type's settings and builds it from a parsed JSON object. Parse reads required
 * keys through the indexer, so a missing key throws. The pattern key is optional and falls back to
 * an empty string. Numbers go through the syUtils helpers.
 */
using UnityEngine;
using System.Collections.Generic;

public class SheepTypeDefinition
{   
	public int uid;
    public string name;
    public string textureName;
    public string iconName;
    public string patternName;
    public float walkingSpeed;
    public int woolGrowRate;
    public int animCount;
    public int costInCash;
    public int costInFavors;
    public int limitCost;
    public float breedProb;
    public int value;
    public ulong babyDuration;
    public int lifeExpectancy;
    public List<int> favFoodID;
    public string description;
    public Color woolColor;
    
    public SheepTypeDefinition() { }

    public static SheepTypeDefinition Parse(object jsonObject)
    {
        Dictionary<string, object> item = (Dictionary<string, object>)jsonObject;

        SheepTypeDefinition def = new SheepTypeDefinition();
		def.uid 			= syUtils.GetAsInt(item["uid"]);
        def.walkingSpeed    = syUtils.GetAsFloat(item["walkingSpeed"]);
        def.woolGrowRate = syUtils.GetAsInt(item["woolGrowRate"]);
        def.costInCash = syUtils.GetAsInt(item["cash"]);
        def.costInFavors = syUtils.GetAsInt(item["favors"]);
        def.limitCost = syUtils.GetAsInt(item["limit_cost"]);
        def.value = syUtils.GetAsInt(item["value"]);
		def.babyDuration    = syUtils.GetAsLong(item["baby_duration"]);
        def.breedProb       = syUtils.GetAsFloat(item["breed"]);
        def.lifeExpectancy  = syUtils.GetAsInt(item["life_exp"]);
        def.name            = item["name"].ToString();
        def.textureName     = item["texture"].ToString();
        def.iconName        = item["iconName"].ToString();
        def.description     = item["description"].ToString();

        object tex;
        if (item.TryGetValue("pattern", out tex))
        {
            def.patternName = tex.ToString();

        }
        else
        {
            def.patternName = string.Empty;
        }
        def.favFoodID = new List<int>();
        // fav_food must be a list. Each entry becomes one int ID, and an empty list leaves
        // favFoodID empty.
        List<object> foodTypes = (List<object>)item["fav_food"];
        for (int j = 0; j < foodTypes.Count; j++)
        {
            def.favFoodID.Add(syUtils.GetAsInt(foodTypes[j]));
        }

        // The color key must exist; a null value gives white wool.
        List<object> colors = (List<object>)item["color"];
        if ( null != colors)
        {
            // Components arrive as 0 to 255 and are scaled to Unity's 0 to 1: [255, 128, 0] gives
            // (1, about 0.502, 0) with alpha 1. The list needs at least three entries.
            def.woolColor.r = syUtils.GetAsFloat(colors[0]) / 255.0f;
            def.woolColor.g = syUtils.GetAsFloat(colors[1]) / 255.0f;
            def.woolColor.b = syUtils.GetAsFloat(colors[2]) / 255.0f;
            def.woolColor.a = 1.0f;
        }
        else
        {
            def.woolColor = Color.white;
        }

        return def;
    }
}

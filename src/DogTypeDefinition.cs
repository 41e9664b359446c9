/*
 * Holds one dog type's settings and builds it from a parsed JSON object: Parse reads fixed keys
 * into a fresh instance and converts the numeric fields through the syUtils helpers.
 */
using UnityEngine;
using System.Collections.Generic;

public class DogTypeDefinition
{   
	public int uid;
    public string name;
    public string textureName;
    public string iconName;
    public float walkingSpeed;
    public int costInCash;
    public int costInFavors;

    public DogTypeDefinition() { }

    /// <summary>
    /// jsonObject must be a Dictionary&lt;string, object&gt;. A missing key throws from the
    /// indexer, and a null string value throws on ToString.
    /// </summary>
    public static  DogTypeDefinition Parse( object jsonObject){
			Dictionary< string, object> item = (Dictionary< string,object>)jsonObject;
			DogTypeDefinition def = new DogTypeDefinition();
			def.uid					= syUtils.GetAsInt(item["uid"]);
            def.name                = item["name"].ToString();
            def.textureName         = item["texture"].ToString();
            def.iconName = item["iconName"].ToString();
            def.walkingSpeed        = syUtils.GetAsFloat(item["walkingSpeed"]);
            def.costInCash          = syUtils.GetAsInt(item["cash"]);
            def.costInFavors        = syUtils.GetAsInt(item["favors"]);

            return def;
    }
}

using UnityEngine;
using System.Collections;

// This class encapsulates a texture atlas as specified by cocos2d. An atlas is a collection
// of smaller textures packed into a larger texture. To speed rendering, smaller textures are
// compressed together into fewer openGL textures. Texture Atlases contain metadata that specify
// a sub texture's location in the atlas and its size.
public class TextureAtlas {
    // A sub texture's position and dimensions within the atlas.
    public class Rect {
        private Vector2 position_;  // stores x and y offsets.
        private Vector2 dimensions_;  // stores width and height of the sub texture.

        public Rect(Vector2 position, Vector2 dimensions) {
            position_ = position;
            dimensions_ = dimensions;
        }
        public Vector2 Position {
            get { return position_; }
        }
        public Vector2 Dimensions {
            get { return dimensions_; }
        }
    }

    /// <summary>
    /// Maps frame names to Rect.
    /// </summary>
    private Hashtable texture_rect_table_;

    private TextureAtlas(string plist_contents) {
        texture_rect_table_ = new Hashtable();
        Hashtable texture_atlas_table = _ParsePListIntoHashtable(plist_contents);
        // Splitting on braces and commas turns "{{0,0},{32,16}}" into 0, 0, 32, 16.
        char[] separators = new char[] { '{', '}', ',', ' ' };
        if (texture_atlas_table.ContainsKey("frames")) {
            Hashtable frames_table = (Hashtable)texture_atlas_table["frames"];
            foreach (DictionaryEntry entry in frames_table) {
                Hashtable texture_value_table = (Hashtable)entry.Value;
                // Any frame without textureRect aborts the whole atlas; no partial table is kept.
                if (texture_value_table.ContainsKey("textureRect")) {
                    string texture_rect = (string)texture_value_table["textureRect"];
                    string[] texture_parameters = texture_rect.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
                    // float.Parse uses the current culture.
                    texture_rect_table_[entry.Key] = new Rect(new Vector2(float.Parse(texture_parameters[0]), float.Parse(texture_parameters[1])), new Vector2(float.Parse(texture_parameters[2]), float.Parse(texture_parameters[3])));
                } else {
                    throw new DebugException("PList had no 'textureRect' key.");
                }
            }
        } else {
            throw new DebugException("PList had no 'frames' key.");
        }
    }

    /// <summary>
    /// The only way to build an atlas, since the constructor is private.
    /// </summary>
    public static TextureAtlas CreateFromPList(string plist_contents) {
        return new TextureAtlas(plist_contents);
    }

    public Rect GetTextureRect(string texture_name) {
        // Unknown names yield null rather than throwing, because Hashtable returns null for a
        // missing key.
        return (Rect)texture_rect_table_[texture_name];
    }

    private Hashtable _ParsePListIntoHashtable(string plist_contents) {
        Hashtable result = new Hashtable();
        PListParser.ParsePListTxt(plist_contents, ref result);
        return result;
    }
   
}

/*
 * Turns property-list XML text into nested collections: ParsePListTxt picks the top dict, either
 * the root or the root's first dict child, converts it through the recursive _Value, and merges
 * its entries into the caller's table.
 */
using System.Collections;
using System.Globalization;
using System.Xml.Linq;

/// <summary>
/// Reads an XML property list (the cocos2d texture atlas format): dict becomes Hashtable, array
/// ArrayList, string string, integer int, real float, true/false bool.
/// </summary>
public static class PListParser
{
    public static void ParsePListTxt(string text, ref Hashtable result) {
        XElement root = XDocument.Parse(text).Root;
        XElement dict = root.Name.LocalName == "dict" ? root : root.Element("dict");
        // With no dict there, result is left unchanged.
        if (dict == null) return;
        foreach (DictionaryEntry entry in (Hashtable)_Value(dict))
            result[entry.Key] = entry.Value;
    }

    static object _Value(XElement e) {
        switch (e.Name.LocalName) {
            case "dict":
                Hashtable table = new Hashtable();
                string key = null;
                foreach (XElement child in e.Elements()) {
                    // A key names the next non-key sibling; a value before any key is dropped, and
                    // a key followed by two values keeps the second.
                    if (child.Name.LocalName == "key") key = child.Value;
                    else if (key != null) table[key] = _Value(child);
                }
                return table;
            case "array":
                ArrayList list = new ArrayList();
                foreach (XElement child in e.Elements()) list.Add(_Value(child));
                return list;
            // Invariant culture makes numbers parse the same under any device locale; malformed or
            // out-of-range text throws.
            case "integer": return int.Parse(e.Value, CultureInfo.InvariantCulture);
            case "real": return float.Parse(e.Value, CultureInfo.InvariantCulture);
            case "true": return true;
            case "false": return false;
            default: return e.Value;
        }
    }
}

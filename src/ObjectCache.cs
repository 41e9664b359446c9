/*
 * Keeps one persistent cache of Unity assets, keyed by object name or Resources path. Awake makes
 * the first instance the singleton and destroys later copies. It then indexes the
 * inspector-assigned Objects array by name and preloads a fixed set of animator resources. Load
 * returns cached entries, or loads missing paths through Resources.Load and caches them.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ObjectCache : MonoBehaviour {
    /// <summary>
    /// Set by the first Awake and cleared on quit; null before any cache has awoken.
    /// </summary>
    private static ObjectCache instance_;
    private Dictionary<string, UnityEngine.Object> objects_by_name_ = new Dictionary<string, UnityEngine.Object>();
    public UnityEngine.Object[] Objects;

    public static ObjectCache Instance {
        get {
            return instance_;
        }
    }

    /// <summary>
    /// A second cache's whole GameObject is destroyed, so only the first survives scene loads.
    /// </summary>
    void Awake() {
        if (ObjectCache.instance_ != null && ObjectCache.instance_ != this) {
            GameObject.Destroy(this.gameObject);
            return;
        }
        ObjectCache.instance_ = this;
        _ParseObjectsArrayIntoDictionary();
        _LoadAnimatorFiles();
        GameObject.DontDestroyOnLoad(this.gameObject);
    }

    void OnApplicationQuit() {
        ObjectCache.instance_ = null;
    }

    /// <summary>
    /// Drops null and repeated entries, rewrites Objects as the remaining entries sorted by name,
    /// then indexes them by name; two distinct objects with the same name make Dictionary.Add
    /// throw.
    /// </summary>
    private void _ParseObjectsArrayIntoDictionary() {
        HashSet<UnityEngine.Object> unique_objects = new HashSet<UnityEngine.Object>();
        foreach (UnityEngine.Object o in Objects) {
            if (o != null) {
                unique_objects.Add(o);
            }
        }
        Objects = new UnityEngine.Object[unique_objects.Count];

        List<UnityEngine.Object> list = new List<UnityEngine.Object>();
        foreach (UnityEngine.Object unique_object in unique_objects) {
            list.Add(unique_object);
        }
        list.Sort((UnityEngine.Object i1, UnityEngine.Object i2) => {
            return i1.name.CompareTo(i2.name);
        });
        list.CopyTo(Objects);

        foreach (UnityEngine.Object o in Objects) {
            if (o != null) {
                objects_by_name_.Add(o.name, o);
            }
        }
    }

    /// <summary>
    /// Dictionary.Add throws on a key that is already present, so callers check ContainsKey first,
    /// as Load does.
    /// </summary>
    private void _AddCachedResource(string path) {
        objects_by_name_.Add(path, Resources.Load(path));
    }

    private void _AddCachedResource(string path, Type type) {
        objects_by_name_.Add(path, Resources.Load(path, type));
    }

    /// <summary>
    /// A path that Resources cannot find is cached as null, so later calls return null without
    /// loading again.
    /// </summary>
    public UnityEngine.Object Load(string path) {
        if (!objects_by_name_.ContainsKey(path)) {
            _AddCachedResource(path);
        }
        return objects_by_name_[path];
    }

    /// <summary>
    /// The cache is keyed by path only, so the type matters only on the first load of a path.
    /// </summary>
    public UnityEngine.Object Load(string path, Type type) {
        if (!objects_by_name_.ContainsKey(path)) {
            _AddCachedResource(path, type);
        }
        return objects_by_name_[path];
    }

    /// <summary>
    /// Instantiate receives whatever Load returns for the path.
    /// </summary>
    public UnityEngine.Object LoadAndInstantiate(string path) {
        return Instantiate(Load(path));
    }

    /// <summary>
    /// Runs during Awake, so these animators are cached before any Load call asks for them.
    /// </summary>
    private void _LoadAnimatorFiles() {
        _AddCachedResource("Animators/Animator_Sheep01d");
        _AddCachedResource("Animators/Animator_Sheep01u");
        _AddCachedResource("Animators/Animator_Wool01d");
        _AddCachedResource("Animators/Animator_Wool01u");
        _AddCachedResource("Animators/Animator_Wool02d");
        _AddCachedResource("Animators/Animator_Wool02u");
        _AddCachedResource("Animators/Animator_Wool03d");
        _AddCachedResource("Animators/Animator_Wool03u");
        _AddCachedResource("Animators/Animator_Wool04d");
        _AddCachedResource("Animators/Animator_Wool04u");
        _AddCachedResource("Animators/Animator_Wool05d");
        _AddCachedResource("Animators/Animator_Wool05u");
        _AddCachedResource("Animators/dog01d");
        _AddCachedResource("Animators/dog01u");
        _AddCachedResource("Animators/dog02d");
        _AddCachedResource("Animators/dog02u");
        _AddCachedResource("Animators/dog03d");
        _AddCachedResource("Animators/dog03u");
        _AddCachedResource("Animators/wolfd");
        _AddCachedResource("Animators/wolfu");
    }
}

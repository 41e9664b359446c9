// The scene that Unity would load, built by code: the objects it holds, the references between them, and the
// prefabs whose components the game reads. The start and the tests build it through Build() (the IAPTest screen
// in its place through BuildIAPTest()).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class FarmScene
{
    /// <summary>The parent of every menu and panel: what `screen` reports as open.</summary>
    public static GameObject Canvas;

    static readonly List<GameObject> scene = new List<GameObject>();

    /// <summary>Builds the scene and starts it: Awake and OnEnable run now, Start on the first frame.</summary>
    public static void Build()
    {
        Prefabs prefabs = Managers();
        Obj<TownInfo>("TownInfo");
        Obj<ObjectCache>("ObjectCache").Objects = new UnityEngine.Object[0];
        Obj<Weather>("Weather");
        Obj<AudioManager>("AudioManager").gameObject.AddComponent<AudioSource>();
        MusicController music = Obj<MusicController>("MusicController", typeof(AudioSource));
        music.music = music.music.Take(3).ToArray();
        Obj<QuestManager>("QuestManager").tutorialViewPrefab = prefabs.Cell<TutorialView>("TutorialView");
        Obj<EventSystem>("EventSystem");
        Obj<Transform>("TopPanel");
        Obj<Transform>("Items");

        Camera camera = Obj<Camera>("Main Camera");
        camera.gameObject.tag = "MainCamera";
        camera.orthographicSize = 400;
        camera.transform.position = new Vector3(1088, 1088, -10);
        camera.gameObject.AddComponent<CameraMovement>();

        Grass grass = Obj<Grass>("Grass", typeof(SPathing));
        grass.grassPatchPrefab = prefabs.grassPatch;
        grass.grass_layout_file = Layout();
        grass.grassSprites01 = Sprites("grass01_", 48);
        grass.grassSprites02 = Sprites("grass02_", 48);
        grass.ground01 = Sprites("ground01_", 48);

        Game game = Obj<Game>("Game");
        game.sheepPrefab = prefabs.sheep;
        game.dogPrefab = prefabs.dog;
        game.buildingPrefab = prefabs.building;
        game.decorationPrefab = prefabs.decoration;
        game._items = new List<GameObject>();
        game._highlightedObjects = new List<GameObject>();

        Birds birds = Obj<Birds>("Birds");
        birds.background = grass.gameObject;
        birds.bird01Prefab = prefabs.Animal<Bird>("Bird01");
        birds.bird02Prefab = prefabs.Animal<Bird>("Bird02");

        Canvas = Obj<RectTransform>("Canvas").gameObject;
        MainMenu menu = Ui<MainMenu>("MainMenu", true);
        menu.socialDialog.SetActive(false);
        foreach (GameObject part in new[] { menu.spinner, menu.playButton, menu.returningButton })
            part.transform.SetParent(menu.splashScreen.transform);
        menu.playButtonLabel.transform.SetParent(menu.playButton.transform);
        HUD hud = Ui<HUD>("HUD", true);
        hud.tutorialArrowPrefab = prefabs.Cell<RectTransform>("TutorialArrow");
        hud.displayMessagePrefab = prefabs.Cell<DisplayMessage>("DisplayMessage", typeof(Animator));
        Ui<SettingsMenu>("SettingsMenu", true).creditMenu.gameObject.AddComponent<Animator>();
        Ui<ShowMoreGames>("ShowMoreGames", true);
        AboutMenu about = Ui<AboutMenu>("AboutMenu", false, typeof(Animator));
        about.transform.parent.gameObject.AddComponent<Animator>();

        BuildMenu build = Ui<BuildMenu>("BuildMenu", true, typeof(Animator));
        build.GetComponent<Animator>().SetBool("isHidden", true);
        build.itemCellPrefab = prefabs.Cell<ItemCell>("ItemCell");
        build.tabsList = Enumerable.Range(0, 10).Select(i => Child(build.gameObject, "Tab" + i, typeof(Animator))).ToList();
        Ui<StoreMenu>("StoreMenu").itemCellPrefab = prefabs.storeCell;
        Ui<BuySheepMenu>("BuySheepMenu").buySheepPrefab = prefabs.storeCell;
        Ui<BuildingMenu>("BuildingMenu");
        Ui<ShearMenu>("ShearMenu").jobItemPrefab = prefabs.Cell<JobItemCell>("JobItemCell");
        Ui<ToolsMenu>("ToolsMenu").inventoryItemPrefab = prefabs.inventoryCell;
        NurseryMenu nursery = Ui<NurseryMenu>("NurseryMenu");
        nursery.inventoryItemPrefab = prefabs.inventoryCell;
        nursery.boostSlots = Enumerable.Range(0, 4).Select(i => Child(nursery.gameObject, "BoostSlot" + i, typeof(Button), typeof(BoosterSlot))).ToArray();
        foreach (GameObject slot in nursery.boostSlots) Child(slot, "Label", typeof(Text));
        Child(nursery.boosterSelectButton.gameObject, "Label", typeof(Text));
        QuestMenu quests = Ui<QuestMenu>("QuestMenu", true, typeof(Animator));
        quests.GetComponent<Animator>().SetBool("isHidden", true);
        quests.questItemPrefab = prefabs.Cell<QuestItemCell>("QuestItemCell");
        Ui<InboxMenu>("InboxMenu").inboxItemPrefab = prefabs.Cell<InboxItem>("InboxItem");
        SocialMenu social = Ui<SocialMenu>("SocialMenu");
        social.friendItemPrefab = prefabs.friendCell;
        social.loadingAnim.SetActive(false);    // shown only while a sign-in runs
        FriendsMenu friends = Ui<FriendsMenu>("FriendsMenu", true, typeof(Animator));
        friends.GetComponent<Animator>().SetBool("isHidden", true);
        friends.friendCellPrefab = prefabs.friendCell;
        Ui<SheepPicker>("SheepPicker").sheepCellPrefab = prefabs.Cell<SheepPickerCell>("SheepPickerCell");
        Ui<SheepDetail>("SheepDetail");
        Ui<DogDetail>("DogDetail");
        TownMenu town = Ui<TownMenu>("TownMenu");
        town.plots = Enumerable.Range(1, 6).Select(i => Child(town.gameObject, "Plot" + i, typeof(Image)).AddComponent<TownBuilding>()).ToList();
        foreach (TownBuilding plot in town.plots) plot.levelSprites = Sprites("plot", 5).ToList();
        Ui<ChurchMenu>("ChurchMenu");
        Ui<PostOfficeMenu>("PostOfficeMenu").itemCellPrefab = prefabs.storeCell;
        CraftsMenu crafts = Ui<CraftsMenu>("CraftsMenu");
        crafts.materialCellPrefab = prefabs.storeCell;
        crafts.craftItemPrefab = prefabs.craftCell;
        Ui<FairMenu>("FairMenu").dogCellPrefab = prefabs.Cell<DogItemCell>("DogItemCell");
        Ui<CityHallMenu>("CityHallMenu").farmCellPrefab = prefabs.craftCell;
        Ui<TradingPostMenu>("TradingPostMenu").orderItemPrefab = prefabs.Cell<OrderItem>("OrderItem");

        Resources.Register("Prefabs/WolfPrefab", prefabs.Animal<Wolf>("WolfPrefab"));
        GameObject woolBall = EngineHost.CreatePrefab("WoolBall");
        GameObject wool = Child(woolBall, "Wool", typeof(SpriteRenderer), typeof(Animator));
        wool.AddComponent<BoxCollider2D>().size = new Vector2(64, 64);    // a ball a finger can tap, as the other things on the field
        wool.AddComponent<Item>();
        Resources.Register("Prefabs/WoolBall", woolBall);
        // The animated icons over sheep, dogs and buildings (a sleeping sheep's icon later shows its other emoticons).
        foreach (string icon in new[] { "SleepIconPrefab", "LoveIconPrefab", "ShearIconPrefab", "ConstructionIconPrefab" })
        {
            GameObject iconPrefab = EngineHost.CreatePrefab(icon);
            iconPrefab.AddComponent<SpriteRenderer>();
            iconPrefab.AddComponent<Animator>();
            Resources.Register("Prefabs/" + icon, iconPrefab);
        }

        // H (HUD): the sheep detail shows five wool icons and reads three ribbon sprites.
        SheepDetail detail = scene.Single(g => g.name == "SheepDetail").GetComponent<SheepDetail>();
        detail.woolIcons = Enumerable.Range(0, 5).Select(i => Child(detail.gameObject, "Wool" + i, typeof(Image)).GetComponent<Image>()).ToList();
        detail.ribbonSprites = Sprites("ribbon", 3).ToList();

        Load();
    }

    /// <summary>The IAPTest screen, in place of the farm: the managers it reads, and the main menu that GameManager
    /// fetches the products through (hidden: the screen is IAPTest's own), TopPanel for its alerts.</summary>
    public static void BuildIAPTest()
    {
        Managers();
        Obj<Transform>("TopPanel");
        Canvas = Obj<RectTransform>("Canvas").gameObject;
        Ui<MainMenu>("MainMenu");
        Ui<IAPTest>("IAPTest", true);
        Load();
    }

    /// <summary>A new scene's first objects: the managers and the debug settings (from DEBUG_FORCE_NEW_GAME,
    /// DEBUG_LOAD_GAME, DEBUG_GAME_UID; a scene's string is never null).</summary>
    static Prefabs Managers()
    {
        scene.Clear();
        Shown.Clear();
        Prefabs prefabs = new Prefabs();

        Obj<GameManager>("GameManager").customAlertPrefab = prefabs.customAlert;
        Obj<PlayerInfo>("PlayerInfo");
        Obj<NetworkManager>("NetworkManager");
        DebugSettings debug = Obj<DebugSettings>("DebugSettings");
        debug.forceNewGame = Environment.GetEnvironmentVariable("DEBUG_FORCE_NEW_GAME") == "1";
        debug.loadDebugGame = Environment.GetEnvironmentVariable("DEBUG_LOAD_GAME") == "1";
        debug.debugGameUID = Environment.GetEnvironmentVariable("DEBUG_GAME_UID") ?? "";
        return prefabs;
    }

    /// <summary>The scene wired and loaded: its objects and shown panels become active together.</summary>
    static void Load()
    {
        Wire();
        foreach (GameObject go in scene.Where(g => g.transform.parent == null || g.transform.parent.gameObject == Canvas)) go.SetActive(true);
        foreach (GameObject go in scene.Where(g => g.transform.parent != null && g.transform.parent.gameObject == Canvas && !Shown.Contains(g))) go.SetActive(false);
        Canvas.SetActive(true);
    }

    static readonly HashSet<GameObject> Shown = new HashSet<GameObject>();

    /// <summary>A scene object, inactive until the whole scene is wired (as a scene's objects are at load).</summary>
    static T Obj<T>(string name, params Type[] more) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        scene.Add(go);
        foreach (Type t in more) go.AddComponent(t);
        return typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>A menu or panel under the canvas; hidden ones start inactive, as their Show activates them.</summary>
    static T Ui<T>(string name, bool shown = false, params Type[] more) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(Canvas.transform);
        scene.Add(go);
        if (shown) Shown.Add(go);
        foreach (Type t in more) go.AddComponent(t);
        return go.AddComponent<T>();
    }

    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        GameObject go = new GameObject(name);
        if (parent.transform is RectTransform) go.AddComponent<RectTransform>();
        go.transform.SetParent(parent.transform);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    static Sprite[] Sprites(string name, int count)
    {
        return Enumerable.Range(0, count).Select(i => Resources.Load<Sprite>("Textures/" + name + i)).ToArray();
    }

    /// <summary>The grass layout a scene's texture gives: a 32x32 field of full grass (red 1 is health 100).</summary>
    static Texture2D Layout()
    {
        Texture2D layout = new Texture2D(32, 32);
        layout.SetPixels(Enumerable.Repeat(new Color(1, 1, 1, 1), 32 * 32).ToArray());
        return layout;
    }

    /// <summary>
    /// What the scene's references hold: each field of one of the game's component types gets the scene's object
    /// of that type (or, for a UI panel where the scene has none, a panel of its own under it, never a thing of the field: a detail panel
    /// is given its sheep or dog when shown); each list a new list.
    /// </summary>
    static void Wire()
    {
        Assembly gameAssembly = typeof(Game).Assembly;
        List<Component> all = scene.SelectMany(g => Tree(g.transform)).SelectMany(t => t.GetComponents<Component>()).ToList();
        foreach (Component c in all.Where(c => c.GetType().Assembly == gameAssembly))
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.GetValue(c) != null) continue;
                Type t = f.FieldType;
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    f.SetValue(c, Activator.CreateInstance(t));
                else if (typeof(Component).IsAssignableFrom(t) && t.Assembly == gameAssembly)
                    f.SetValue(c, all.FirstOrDefault(o => o.GetType() == t)
                        ?? (c.transform is RectTransform && !typeof(GameEntity).IsAssignableFrom(t) ? Child(c.gameObject, f.Name).AddComponent(t) : null));
            }
    }

    static IEnumerable<Transform> Tree(Transform t)
    {
        yield return t;
        foreach (Transform child in t)
            foreach (Transform d in Tree(child)) yield return d;
    }

    /// <summary>The prefabs: assets whose instances the game inspects.</summary>
    class Prefabs
    {
        public readonly GameObject sheep, dog, building, decoration, grassPatch, customAlert, storeCell, inventoryCell, friendCell, craftCell;

        public Prefabs()
        {
            sheep = Animal<Sheep>("Sheep", typeof(AudioSource));
            Sheep s = sheep.GetComponent<Sheep>();
            foreach (GameObject part in new[] { s._shadow, s._emoticon, s._glow, s._wool })
                part.AddComponent<SpriteRenderer>();
            s._emoticon.AddComponent<Animator>();
            s._wool.AddComponent<Animator>();
            dog = Animal<Dog>("Dog", typeof(AudioSource));
            Dog d = dog.GetComponent<Dog>();
            d._shadow.AddComponent<SpriteRenderer>();
            d._emoticon.AddComponent<SpriteRenderer>();
            building = EngineHost.CreatePrefab("Building");
            Sized(building, 192);
            Child(building, "shadow", typeof(SpriteRenderer));
            decoration = Animal<Decoration>("Decoration");
            grassPatch = EngineHost.CreatePrefab("GrassPatch");
            Sized(grassPatch, 64);
            grassPatch.AddComponent<GrassPatch>();
            customAlert = Cell<CustomAlert>("CustomAlert");
            storeCell = Cell<StoreItemCell>("StoreItemCell");
            storeCell.GetComponent<StoreItemCell>().lockView.SetActive(false);
            inventoryCell = Cell<InventoryItem>("InventoryItem");
            inventoryCell.GetComponent<InventoryItem>().highLightView.AddComponent<Image>();
            friendCell = Cell<FriendCell>("FriendCell");
            craftCell = Cell<CraftItem>("CraftItem");
        }

        static void Sized(GameObject go, float size)
        {
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<BoxCollider2D>().size = new Vector2(size, size);
        }

        /// <summary>A prefab of an animal or thing on the field: sprite, animator, collider.</summary>
        public GameObject Animal<T>(string name, params Type[] more) where T : Component
        {
            GameObject go = EngineHost.CreatePrefab(name);
            Sized(go, 64);
            go.AddComponent<Animator>();
            foreach (Type t in more) go.AddComponent(t);
            go.AddComponent<T>();
            return go;
        }

        /// <summary>A UI prefab (cell, alert, message): the component on an object with a RectTransform.</summary>
        public GameObject Cell<T>(string name, params Type[] more) where T : Component
        {
            GameObject go = EngineHost.CreatePrefab(name);
            go.AddComponent<RectTransform>();
            foreach (Type t in more) go.AddComponent(t);
            if (typeof(T) != typeof(RectTransform)) go.AddComponent<T>();
            return go;
        }
    }
}

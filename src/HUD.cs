using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The game screen's controller, on the object named "HUD". Its labels show the coins and crystals,
/// its buttons open the menus (and the Google Play achievements and leaderboard); a tap on
/// the field (read from Input in Update, as the animals read theirs through OnMouseUp) collects a
/// dropped item, opens a building's menu or, with an item in hand, uses the item on what is there.
/// It also runs placing and moving (confirm and cancel), the alerts, the messages and the tutorial
/// arrows.
/// </summary>
public class HUD : MonoBehaviour
{
    // Mode_None: an item is in hand (or a sale just ended); animals answer taps only in Mode_Normal.
    public enum InteractionMode { Mode_None, Mode_Normal, Mode_Placing, Mode_MoveBuilding, Mode_DraggingSheep }

    public static HUD Instance;
    public InteractionMode interactionMode = InteractionMode.Mode_Normal;
    public GameObject _selected;

    public Text itemCountLabel;
    public Text cashLabel;
    public Text crystalsLabel;
    public GameObject loadingPanel;
    public Button returnToFarmButton;
    public Button buildButton;
    public Button toggleMenuButton;
    public Button showBuySheepMenuButton;
    public Button showBuyCoinsButton;
    public Button questButton;
    public Button achievementsButton;
    public Button leaderboardButton;
    public GameObject buttonPanel;
    public GameObject placementPanel;
    public GameObject activeItemPanel;
    public Button wolfAlertButton;
    public Button inboxAlertButton;
    public GameObject buildButtonArrow;
    public GameObject buySheepArrow;
    public GameObject tutorialArrowPrefab;
    public GameObject displayMessagePrefab;

    public BuildMenu buildMenu;
    public StoreMenu storeMenu;
    public BuySheepMenu buySheepMenu;
    public InboxMenu inboxMenu;
    public QuestMenu questMenu;
    public SocialMenu socialMenu;
    public FriendsMenu friendsMenu;
    public SettingsMenu settingsMenu;
    public AboutMenu aboutMenu;
    public TownMenu townMenu;
    public BuildingMenu buildingMenu;
    public ShearMenu shearMenu;
    public NurseryMenu nurseryMenu;
    public ToolsMenu toolsMenu;
    public SheepDetail sheepDetail;
    public DogDetail dogDetail;

    // A touch that travels farther than this (pixels) is a drag, not a tap.
    const float kTapSlop = 10f;
    // Object flags for FindObjectAt: what a plain tap can hit, and what an item in hand is used on.
    const uint kTapFlags = (uint)(GameEntity.ObjectFlag.ObjectFlag_Sheep | GameEntity.ObjectFlag.ObjectFlag_Building |
        GameEntity.ObjectFlag.ObjectFlag_Widget | GameEntity.ObjectFlag.ObjectFlag_Dog);
    const uint kUseItemFlags = (uint)(GameEntity.ObjectFlag.ObjectFlag_Sheep | GameEntity.ObjectFlag.ObjectFlag_GrassPatch |
        GameEntity.ObjectFlag.ObjectFlag_Building | GameEntity.ObjectFlag.ObjectFlag_Wolf | GameEntity.ObjectFlag.ObjectFlag_Dog);

    private Vector2 _touchStart;
    private bool _touchBegan;
    private bool _ignoreTap;
    private bool _placementDone;
    private int _placeCash;
    private int _placeCrystals;
    private GameObject _placing;
    private List<GameObject> _arrows = new List<GameObject>();

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        placementPanel.SetActive(false);
        activeItemPanel.SetActive(false);
        wolfAlertButton.gameObject.SetActive(false);
        inboxAlertButton.gameObject.SetActive(false);
        returnToFarmButton.gameObject.SetActive(false);
        buildButtonArrow.SetActive(false);
        buySheepArrow.SetActive(false);
    }

    void OnEnable()
    {
        Sheep.OnDragSheep += StartDraggingAnimal;
        Sheep.OnDropSheep += StopDraggingAnimal;
        Dog.OnDragDog += StartDraggingAnimal;
        Dog.OnDropDog += StopDraggingAnimal;
    }

    void OnDisable()
    {
        Sheep.OnDragSheep -= StartDraggingAnimal;
        Sheep.OnDropSheep -= StopDraggingAnimal;
        Dog.OnDragDog -= StartDraggingAnimal;
        Dog.OnDropDog -= StopDraggingAnimal;
    }

    void StartDraggingAnimal()
    {
        if (interactionMode == InteractionMode.Mode_Normal)
            interactionMode = InteractionMode.Mode_DraggingSheep;
    }

    void StopDraggingAnimal()
    {
        if (interactionMode == InteractionMode.Mode_DraggingSheep)
            interactionMode = InteractionMode.Mode_Normal;
        // The release that dropped the animal is not a tap on the field.
        _ignoreTap = true;
    }

    void Update()
    {
        cashLabel.text = PlayerInfo.Instance.cash.ToString();
        crystalsLabel.text = PlayerInfo.GetCrystalCount().ToString();

        // A sale (Game.SellSheep) leaves Mode_None behind; without an item in hand taps work again.
        if (interactionMode == InteractionMode.Mode_None && Game.Instance != null && Game.Instance.activeItem == null)
            interactionMode = InteractionMode.Mode_Normal;

        if (Input.touchCount != 1)
            return;
        Touch touch = Input.GetTouch(0);
        if (touch.phase == TouchPhase.Began)
        {
            _touchStart = touch.position;
            _touchBegan = true;
            _ignoreTap = false;
        }
        else if (touch.phase == TouchPhase.Ended)
        {
            // Without a frame since the press, the touch's delta holds the whole way travelled.
            Vector2 start = _touchBegan ? _touchStart : touch.position - touch.deltaPosition;
            bool moved = (touch.position - start).magnitude > kTapSlop;
            if (!moved && !_ignoreTap)
                HandleTap(touch.position);
            _touchBegan = false;
            _ignoreTap = false;
        }
    }

    void LateUpdate()
    {
        _placementDone = false;
    }

    private void HandleTap(Vector2 screenPos)
    {
        if (Game.Instance == null || !Game.Instance.isInitialized || GameManager.Instance.isVisiting || EventSystem.current.IsPointerOverGameObject())
            return;
        Vector3 world = Camera.main.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, -Camera.main.transform.position.z));

        if (Game.Instance.activeItem != null)
        {
            GameEntity target = interactionMode == InteractionMode.Mode_None ? Game.Instance.FindObjectAt(world, kUseItemFlags) : null;
            if (target != null)
                Game.Instance.HandleUseItem(target);
            return;
        }
        if (interactionMode != InteractionMode.Mode_Normal)
            return;

        // Sheep and dogs answer their own taps, so a hit on one does nothing here.
        GameEntity hit = Game.Instance.FindObjectAt(world, kTapFlags);
        if (hit == null)
            return;
        if (hit.type == GameEntity.ObjectType.Object_Widget)
            Game.Instance.CollectItem(hit.GetComponent<Item>());
        else if (hit.type == GameEntity.ObjectType.Object_Building)
            ShowBuildingMenu(hit);
    }

    /// <summary>
    /// Finished shearing or breeding is collected by the tap; otherwise the building's menu opens.
    /// </summary>
    private void ShowBuildingMenu(GameEntity building)
    {
        ShearBuilding shear = building.GetComponent<ShearBuilding>();
        NurseryBuilding nursery = building.GetComponent<NurseryBuilding>();
        if (shear != null && shear.GetFinishedJobs().Count > 0)
            shear.Collect();
        else if (nursery != null && nursery.GetFinishedJobs().Count > 0)
            nursery.Collect();
        else if (shear != null)
            shearMenu.Show(building);
        else if (nursery != null)
            nurseryMenu.Show(building);
        else if (building.GetComponent<ToolsBuilding>() != null)
            toolsMenu.Show(building);
        else
            buildingMenu.Show(building);
    }

    // ---- placing and moving ----

    /// <summary>
    /// Buys a building or decoration: it floats at the screen centre until confirmed on a free spot;
    /// the price is paid on confirm, cancel costs nothing.
    /// </summary>
    public void StartPlacement(int buildingTypeID, int cash, int crystals)
    {
        if (cash > PlayerInfo.Instance.cash)
        {
            ShowNotEnoughCoinsAlert();
            return;
        }
        _placing = Game.Instance.StartUnitPlacement(buildingTypeID, 1);
        if (_placing == null)
            return;
        buildMenu.Dismiss();
        _placeCash = cash;
        _placeCrystals = crystals;
        interactionMode = InteractionMode.Mode_Placing;
        placementPanel.SetActive(true);
    }

    public void MoveItem()
    {
        Game.Instance.StartMovingBuilding(_selected);
        interactionMode = InteractionMode.Mode_MoveBuilding;
        placementPanel.SetActive(true);
    }

    /// <summary>
    /// Called every frame by the dragged object; a drag started elsewhere (a gift decoration) turns
    /// into placing here.
    /// </summary>
    public void UpdateBuildPanel()
    {
        if (interactionMode != InteractionMode.Mode_Placing && interactionMode != InteractionMode.Mode_MoveBuilding)
        {
            // The object just confirmed or cancelled keeps calling until its drag ends this frame.
            if (_placementDone)
                return;
            interactionMode = InteractionMode.Mode_Placing;
        }
        placementPanel.SetActive(true);
    }

    public void ConfirmPlacement()
    {
        // A crystal price is spent first, on a free spot: once spent the thing is placed (or, moved
        // meanwhile onto a taken spot, stays paid under the finger); refused, the placement is cancelled.
        if (_placeCrystals > 0)
        {
            if (Game.Instance.IsPlacementValid(_placing.GetComponent<GameEntity>()))
                NetworkManager.Instance.SpendCrystals(_placeCrystals, () => { _placeCrystals = 0; ConfirmPlacement(); },
                    () => { ShowNotEnoughCrystalsAlert(); CancelPlacement(); });
            return;
        }
        // On a spot where it can't go the object stays under the finger (tinted red).
        if (!Game.Instance.ConfirmUnitPlacement(interactionMode))
            return;
        if (_placeCash > 0)
        {
            PlayerInfo.Instance.AddCash(-_placeCash);
            GameManager.Instance.SaveGame();
        }
        EndPlacement();
    }

    public void CancelPlacement()
    {
        Game.Instance.CancelUnitPlacement(interactionMode);
        EndPlacement();
    }

    private void EndPlacement()
    {
        _placeCash = 0;
        _placeCrystals = 0;
        _placementDone = true;
        placementPanel.SetActive(false);
        interactionMode = Game.Instance.activeItem != null ? InteractionMode.Mode_None : InteractionMode.Mode_Normal;
    }

    // ---- the item in hand ----

    /// <summary>
    /// "Use" from the tool shed: food is put on the field like a building; a tool goes in hand and
    /// the next taps on the field use it.
    /// </summary>
    public void UseItem(Item item)
    {
        if (item == null)
            return;
        if (item.category == GameEntity.ItemCategory.Category_Food)
        {
            Game.Instance.StartItemPlacement(item);
            interactionMode = InteractionMode.Mode_Placing;
            placementPanel.SetActive(true);
            return;
        }
        SetActiveItem(item);
    }

    public void SetActiveItem(Item item)
    {
        Game.Instance.activeItem = item;
        itemCountLabel.text = item.value.ToString();
        activeItemPanel.SetActive(true);
        interactionMode = InteractionMode.Mode_None;
    }

    // Also the item slot's close button: puts the item back.
    public void HideActiveItem()
    {
        Game.Instance.activeItem = null;
        activeItemPanel.SetActive(false);
        interactionMode = InteractionMode.Mode_Normal;
    }

    // ---- menus (button handlers) ----

    public void ShowBuildMenu(string tab)
    {
        buildMenu.Show(tab);
    }

    public void ShowStore(string type)
    {
        storeMenu.Show(type);
    }

    public void ShowBuySheepMenu()
    {
        buySheepMenu.Show();
    }

    public void ShowInbox()
    {
        inboxMenu.Show();
    }

    public void ShowQuests()
    {
        questMenu.ShowCurrentQuests();
    }

    public void ShowSocial()
    {
        socialMenu.Show();
    }

    public void ShowFriends()
    {
        friendsMenu.Show();
    }

    public void ShowSettings()
    {
        settingsMenu.Show();
    }

    // The reverse of AboutMenu.DismissAbout.
    public void ShowAbout()
    {
        aboutMenu.gameObject.SetActive(true);
        aboutMenu.GetComponent<Animator>().SetBool("hideMe", false);
        aboutMenu.transform.parent.GetComponent<Animator>().SetBool("dontHideMe", true);
    }

    public void ShowTown()
    {
        townMenu.Show();
    }

    public void ShowAchievements()
    {
        GooglePlayHelper.ShowAchievementsUI();
    }

    public void ShowLeaderboard()
    {
        GooglePlayHelper.ShowLeaderboardUI();
    }

    public void ToggleMenu()
    {
        buttonPanel.SetActive(!buttonPanel.activeSelf);
    }

    public void HideButtonPanel()
    {
        buttonPanel.SetActive(false);
    }

    public void ShowQuestButton()
    {
        questButton.gameObject.SetActive(true);
    }

    public void HideQuestButton()
    {
        questButton.gameObject.SetActive(false);
    }

    public void ReturnToFarm()
    {
        GameManager.Instance.ReturnToOwnFarm();
    }

    public void ShowInfoBoxForSheep(Sheep sheep)
    {
        sheepDetail.gameObject.SetActive(true);
        sheepDetail.InitWithSheep(sheep);
    }

    public void HideSheepDetailView()
    {
        sheepDetail.gameObject.SetActive(false);
    }

    public void ShowInfoBoxForDog(Dog dog)
    {
        dogDetail.gameObject.SetActive(true);
        dogDetail.InitWithDog(dog);
    }

    public void HideDogDetailView()
    {
        dogDetail.gameObject.SetActive(false);
    }

    // ---- alerts and messages ----

    public void ShowNotEnoughCoinsAlert(CustomAlert.confirmBlock onConfirm = null)
    {
        GameManager.ShowCustomMessage("You don't have enough coins. Do you want to get more?",
            onConfirm ?? delegate { storeMenu.Show("gold"); }, delegate { });
    }

    public void ShowNotEnoughCrystalsAlert(CustomAlert.confirmBlock onConfirm = null)
    {
        GameManager.ShowCustomMessage("You don't have enough crystals. Do you want to get more?",
            onConfirm ?? delegate { storeMenu.Show("crystals"); }, delegate { });
    }

    /// <summary>
    /// The level-up popup names what the new level unlocks to build; quests of the new level become
    /// active.
    /// </summary>
    public void ShowLevelUpAlert(int unused)
    {
        int level = PlayerInfo.Instance.level;
        List<string> names = new List<string>();
        foreach (Dictionary<string, object> def in GameManager.Instance.GetBuildingDefsForLevel(level))
            names.Add(def["name"].ToString());
        string msg = "Congratulations! You've reached level " + level + "!";
        if (names.Count > 0)
            msg += " Now you can build: " + string.Join(", ", names.ToArray());
        GameManager.ShowCustomMessage(msg, null, null);
        QuestManager.Instance.UpdateActiveQuests();
    }

    public void ShowWolfAlert()
    {
        wolfAlertButton.gameObject.SetActive(true);
    }

    public void HideWolfAlert()
    {
        wolfAlertButton.gameObject.SetActive(false);
    }

    public void WolfAlertTapped()
    {
        Game.Instance.ZoomToWolf();
    }

    public void ShowInboxAlert()
    {
        inboxAlertButton.gameObject.SetActive(true);
    }

    public void HideInboxAlert()
    {
        inboxAlertButton.gameObject.SetActive(false);
    }

    // A toast: each message is a new DisplayMessage, which hides and destroys itself.
    public void DisplayMessage(string text)
    {
        GameObject obj = Instantiate(displayMessagePrefab);
        obj.transform.SetParent(transform, false);
        obj.GetComponent<DisplayMessage>().ShowWithMessage(text);
    }

    /// <summary>
    /// Floating text at pos (screen space) after delay seconds; particlePrefab null uses the message
    /// prefab.
    /// </summary>
    public void AddParticle(GameObject particlePrefab, string text, Vector3 pos, float scale, float delay)
    {
        StartCoroutine(ShowParticle(particlePrefab ?? displayMessagePrefab, text, pos, scale, delay));
    }

    IEnumerator ShowParticle(GameObject prefab, string text, Vector3 pos, float scale, float delay)
    {
        if (delay > 0)
            yield return new WaitForSeconds(delay);
        GameObject obj = Instantiate(prefab);
        obj.transform.SetParent(transform, false);
        obj.transform.position = pos;
        obj.transform.localScale = Vector3.one * scale;
        obj.GetComponent<DisplayMessage>().ShowWithMessage(text);
    }

    public Vector3 GetCenter()
    {
        return new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
    }

    // ---- tutorial arrows ----

    public void ShowTutorialArrow(GameObject target)
    {
        GameObject arrow = Instantiate(tutorialArrowPrefab);
        arrow.transform.SetParent(target.transform, false);
        arrow.SetActive(true);
        _arrows.Add(arrow);
    }

    /// <summary>
    /// Using the shearing shed: the arrows show the shed and the sheep to drag onto it.
    /// </summary>
    public void ShowTutorialArrowForQuest(QuestManager.QuestRequireType reqType, int itemID, int questID)
    {
        foreach (GameObject obj in Game.Instance.GetBuildings())
            if (obj.GetComponent<Building>().typeID == itemID)
                ShowTutorialArrow(obj);
        if (Game.Instance._flock.Count > 0)
            ShowTutorialArrow(Game.Instance._flock[0]);
    }

    public void ShowBuildButtonArrow()
    {
        buildButtonArrow.SetActive(true);
    }

    public void ShowBuySheepArrow()
    {
        buySheepArrow.SetActive(true);
    }

    public void HideTutorialArrow()
    {
        foreach (GameObject arrow in _arrows)
            Destroy(arrow);
        _arrows.Clear();
        buildButtonArrow.SetActive(false);
        buySheepArrow.SetActive(false);
    }
}

/*
 * Plays a new game through the scene host, one farm with one sheep per test, and checks the
 * sheep's and dogs' state machines, wolves, birds, weather, music and sound. Commands go through
 * Do as taps, clicks and drags. Frame time passes through Until and EngineHost.Run. Timers kept on
 * the server clock, such as wool growth, sickness, dog play and the wolf's wait, are moved on by
 * raising Game.Instance.serverTimeStamp. Every test calls Farm first, because the helpers read the
 * sheep field it sets. Some tests quit and Restart to check what a reload brings back.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Sheep, dogs, wolves, birds, weather and sound on the field, through the scene.</summary>
public class AnimalTests : SceneTest
{
    /// <summary>
    /// The test's one sheep, set by Farm and read by the conditions and helpers below.
    /// </summary>
    Sheep sheep;

    /// <summary>A new game with its one sheep.</summary>
    Sheep Farm()
    {
        NewGame();
        // The first flock member is put into the grass pathing where it stands; tests that move it
        // later insert it again so pathing matches the new spot.
        sheep = Game.Instance._flock[0].GetComponent<Sheep>();
        Grass.Instance.Pathing.InsertSheep(sheep.gameObject, sheep.transform.position);
        return sheep;
    }

    /// <summary>Lets game time pass until the condition holds (or the time is up); tells whether it held.</summary>
    static bool Until(Func<bool> condition, float seconds)
    {
        // The condition is checked before each 0.1-second step, so this returns as soon as it
        // holds; with seconds = 1 there are at most ten steps. Conditions with side effects run on
        // every check.
        for (float t = 0; t < seconds && !condition(); t += 0.1f) EngineHost.Step(0.1f);
        // Checked once more, since the loop can end on time right after a step that made the
        // condition true.
        return condition();
    }

    /// <summary>
    /// Searches components on all active objects and returns null when none is of type T.
    /// </summary>
    static T Live<T>() where T : Component => EngineHost.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).FirstOrDefault();

    /// <summary>
    /// The state's class name, such as "Lying" or "Dog_Idle", is what the tests compare against.
    /// </summary>
    static string State(Sheep s) => s.GetFSM().CurrentState().GetType().Name;
    static string State(Dog d) => d.GetFSM().CurrentState().GetType().Name;
    static string Emoticon(Sheep s) => s._emoticon.GetComponent<SpriteRenderer>().sprite.name;

    /// <summary>
    /// Invariant culture keeps a dot as the decimal separator in the "x y" coordinates of Do
    /// commands under any locale.
    /// </summary>
    static string At(Component c) => string.Format(CultureInfo.InvariantCulture, "{0} {1}", c.transform.position.x, c.transform.position.y);

    /// <summary>Buys an item from the build menu's tab, as the player taps its cell.</summary>
    void Buy(string tab, int itemID)
    {
        Do("tap HUD.ShowBuildMenu " + tab);
        // Counted over components of active objects in EngineHost.Objects, the order an
        // "ItemCell[i]" tap uses; -1 when no cell sells the item.
        int cell = EngineHost.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<ItemCell>()).ToList().FindIndex(c => c.itemID == itemID);
        Do("tap ItemCell[" + cell + "].buyButtonTapped");
    }

    /// <summary>A tool taken from the tool shed into the hand (HUD.UseItem, the shed's "Use").</summary>
    static Item InHand(int typeID, int uses)
    {
        Item item = new GameObject("tool").AddComponent<Item>();
        // Item value holds the uses left, which the tests read after one use (3 becomes 2).
        item.Init(typeID, uses, GameManager.GenerateUID());
        HUD.Instance.UseItem(item);
        return item;
    }

    Dog BuyDog()
    {
        // Item 115 from the dogs tab; the new dog is the last one in _dogs.
        Buy("dogs", 115);
        return Game.Instance._dogs.Last().GetComponent<Dog>();
    }

    /// <summary>
    /// The tests that call this expect night behaviour within the next steps.
    /// </summary>
    static void Night() => Weather.Instance.nightStart = 0;

    /// <summary>Lets game time pass; the music, started at half volume, never plays louder (a change fades it out).</summary>
    static void RunAtHalfVolume(float seconds)
    {
        AudioSource music = MusicController.Instance.GetComponent<AudioSource>();
        // Volume is checked after every step, so a track change that fades must never take it
        // above 0.5.
        for (float t = 0; t < seconds; t += 0.1f) { EngineHost.Step(0.1f); Assert.InRange(music.volume, 0f, 0.5f); }
    }

    // ---- jobs ----

    [Fact]
    public void SheepGrazeWhenHungryRestWhenTiredSleepAtNightAndGrowWool()
    {
        Farm();
        // Up to 90 seconds for the hunger to build until grazing starts.
        Assert.True(Until(() => sheep.GetFSM().CurrentState() is SheepState.Eating, 90));
        Assert.True(sheep.hunger >= SheepConstants.SHEEP_HUNGER_THRESHOLD);
        Assert.Equal("emoticon_happy1", Emoticon(sheep));
        // Grazing lowers hunger and wears down at least one grass patch.
        Assert.True(Until(() => sheep.hunger < 30, 60));
        Assert.Contains(Grass.Instance.GetGrassPatches(), p => p.Health < 100);

        sheep.tireness = 75;
        sheep.loneliness = 0;    // a lonely sheep goes looking for company before it lies down
        // Tireness 75 is enough to make the sheep lie down within a minute.
        Assert.True(Until(() => State(sheep) == "Lying", 60));
        Night();
        // Once night falls, a lying sheep goes to sleep within a second.
        Assert.True(Until(() => State(sheep) == "Sleeping", 1));
        Assert.Contains(sheep.currentAnimState, new[] { SheepAnimState.SheepState_Sleep1, SheepAnimState.SheepState_Sleep2 });
        // Sleep lowers tireness while dirtiness rises.
        Assert.True(Until(() => sheep.dirtiness > 0 && sheep.tireness < 75, 30));

        sheep.wooliness = 2;
        // Three wool-grow periods on the server clock take wooliness from 2 to 2 + 3 = 5, that is
        // one level per woolGrowRate seconds.
        Game.Instance.serverTimeStamp += 3 * (ulong)GameManager.Instance.GetSheepDefinition(sheep.typeID).woolGrowRate;
        Assert.True(Until(() => sheep.wooliness == 5, 1));
    }

    [Fact]
    public void SheepLeftStarvingFallsSickThenDiesAfterSevenDays()
    {
        Farm();
        // The condition pins hunger and tireness at 100 on every check, so the sheep stays starved
        // until it falls sick.
        Assert.True(Until(() => { sheep.hunger = 100; sheep.tireness = 100; return sheep.isSick; }, 60));
        Assert.Equal("Sick", State(sheep));
        Assert.Equal("emoticon_sick", Emoticon(sheep));

        // 604801 seconds is one more than seven days (7 × 86400 = 604800), the span the alert text
        // names.
        Game.Instance.serverTimeStamp += 604801;
        Assert.True(Until(() => sheep.isDying, 1));

        // Dragging the dying sheep away brings up the alert; its Cancel ends with the sheep gone
        // from the flock and a death notice.
        string screen = Do("drag " + At(sheep) + " 1200 1200", "screen");
        Assert.Contains("close to death from being sick for 7 days", screen);
        Do("tap CustomAlert.Cancel");
        Assert.Empty(Game.Instance._flock);
        Assert.Contains("Sheepie has died!", Do("screen"));
    }

    [Fact]
    public void BellCallsTheSheepUntilItFadesAway()
    {
        Farm();
        // Tool type 8 with three uses.
        Item bell = InHand(8, 3);
        // One click on the field spends a use, lays one bell there and gives the sheep the bell
        // goal.
        Do("click 1376 1056");
        Assert.Equal(2, bell.value);
        Assert.Single(Game.Instance._bells);
        Assert.Equal(SheepGoal.Goal_Bell, sheep._goal);
        Assert.True(Until(() => Vector2.Distance(sheep.transform.position, new Vector2(1376, 1056)) < 1, 30));
        // The bell is removed within 31 seconds, after the sheep has reached it.
        Assert.True(Until(() => Game.Instance._bells.Count == 0, 31));
    }

    [Fact]
    public void HayBaleFeedsAHungrySheep()
    {
        Farm();
        // The sheep is moved next to where the bale will be placed, and re-inserted into pathing.
        sheep.transform.position = new Vector3(736, 864, 0);
        Grass.Instance.Pathing.InsertSheep(sheep.gameObject, sheep.transform.position);
        Buy("food", 20);
        Do("tap HUD.ConfirmPlacement");
        Item bale = Game.Instance._items.Single().GetComponent<Item>();

        // At hunger 70 the sheep goes for the bale rather than the grass.
        sheep.hunger = 70;
        Assert.True(Until(() => sheep.GetFSM().CurrentState() is SheepState.EatingHay, 60));
        Assert.Equal(SheepGoal.Goal_Food, sheep._goal);
        float hunger = sheep.hunger;
        // The bale compares equal to null once it is destroyed, which is when the eaten hay is
        // gone.
        Assert.True(Until(() => bale == null, 10));
        Assert.True(sheep.hunger < hunger);
    }

    [Fact]
    public void DogIsBoughtSitsOnCommandPlaysAndSleepsAtNight()
    {
        Farm();
        Dog dog = BuyDog();
        // The first dog bought is named "Lassie".
        Assert.Equal("Lassie", dog._name);
        Assert.Contains("open DogDetail", Do("click " + At(dog), "screen"));
        Do("tap DogDetail.HandleButtonTap sit");
        Assert.Equal("Dog_Sit", State(dog));
        Assert.Equal(DogAnimState.DogState_Sitting, dog.currentAnimState);

        // Dragging the sitting dog ends the sit and leaves it idle.
        Do("drag " + At(dog) + " 1000 1000");
        Assert.Equal("Dog_Idle", State(dog));
        // 181 seconds on the server clock pass, after which the dog takes the fun goal with a path
        // ending on the sheep's tile.
        Game.Instance.serverTimeStamp += 181;
        Assert.True(Until(() => dog.goal == DogGoal.DogGoal_Fun, 1));
        Assert.Same(sheep.gameObject, dog.GetNavPath().Last().occupier);
        Assert.True(Until(() => State(dog) == "Dog_Arrive" || State(dog) == "Dog_Idle", 30));

        dog.tireness = 75;
        Night();
        Assert.True(Until(() => State(dog) == "Dog_Sleeping", 1));
    }

    [Fact]
    public void DogFindsTheLonelySheep()
    {
        Farm();
        Dog dog = BuyDog();
        // The dog is moved far from the sheep and re-inserted as an animal so its path starts from
        // there.
        dog.transform.position = new Vector3(480, 480, 0);
        Grass.Instance.Pathing.InsertAnimal(dog.gameObject, dog.transform.position);
        // The "sheep" command sets the goal; the dog then has to come within 100 units.
        Do("click " + At(dog), "tap DogDetail.HandleButtonTap sheep");
        Assert.Equal(DogGoal.DogGoal_Sheep, dog.goal);
        Assert.True(Until(() => Vector2.Distance(dog.transform.position, sheep.transform.position) < 100, 30));
    }

    [Fact]
    public void InjuredDogStaysSickUntilCured()
    {
        Farm();
        Dog dog = BuyDog();
        dog.Injure();
        // Two seconds let the injured dog switch to its sick state.
        EngineHost.Run(2);
        Assert.Equal("Dog_Sick", State(dog));
        Do("click " + At(dog), "tap DogDetail.HandleButtonTap cure");
        // Curing clears the sickness, sets health back to 100 and leaves the sick state.
        Assert.False(dog.isSick);
        Assert.Equal(100, dog.health);
        Assert.NotEqual("Dog_Sick", State(dog));
    }

    [Fact]
    public void ASickBabyDogIsStillASickBabyOnceReloaded()
    {
        Farm();
        Dog dog = BuyDog();
        dog.isBaby = true;
        dog.health = 5;
        // A baby dog at health 5 falls sick within ten seconds.
        Assert.True(Until(() => dog.isSick, 10));
        // The encoded sick timestamp taken before quitting must come back equal after reload, so
        // the sickness start is kept, not restarted.
        object since = dog.Encode()["sick_timestamp"];
        Do("quit");
        Restart();
        // After the restart, this tap brings back the saved farm, with its one dog.
        Do("tap MainMenu.NewGameButtonTapped");
        RunUntil(() => Game.Instance.isInitialized);
        EngineHost.Run(1);
        dog = Game.Instance._dogs.Single().GetComponent<Dog>();
        Assert.True(dog.isBaby);
        Assert.Equal(since, dog.Encode()["sick_timestamp"]);
        Assert.Equal("Dog_Sick", State(dog));
    }

    [Fact]
    public void ADogDroppedOverTheHudLandsAndTheCameraMovesAgain()
    {
        Farm();
        Dog dog = BuyDog();
        RectTransform label = (RectTransform)HUD.Instance.cashLabel.transform;
        // The HUD's cash label is moved under the world point 1300,1000 and given a 100 by 100
        // size, so the drop below lands over the HUD.
        label.position = Camera.main.WorldToScreenPoint(new Vector3(1300, 1000, 0));
        label.sizeDelta = new Vector2(100, 100);
        Do("drag " + At(dog) + " 1300 1000");
        // The dog must still land idle, the camera must be unpaused and the HUD back in normal
        // mode.
        Assert.Equal("Dog_Idle", State(dog));
        Assert.False(Camera.main.GetComponent<CameraMovement>().pause);
        Assert.Equal(HUD.InteractionMode.Mode_Normal, HUD.Instance.interactionMode);
    }

    [Fact]
    public void WolfComesAtNightAttacksASheepAndLeaves()
    {
        Farm();
        // Five daytime seconds bring no wolf.
        EngineHost.Run(5);
        Assert.Empty(Game.Instance._wolves);
        Night();
        EngineHost.Run(0.5f);
        // Half a second into the night exactly one wolf has come, with the HUD's alert button
        // shown.
        Wolf wolf = Game.Instance._wolves.Single().GetComponent<Wolf>();
        Assert.True(PlayerInfo.Instance.hasWolf);
        Assert.True(HUD.Instance.wolfAlertButton.gameObject.activeSelf);
        Assert.Contains("A wolf has been spotted on your farm!", Do("screen"));
        Assert.True(Until(() => sheep.isScared, 30));

        // The wolf's attack makes the sheep sick, and the wolf then leaves.
        Assert.True(Until(() => sheep.isSick, 40));
        Assert.True(Until(() => wolf.isLeaving, 1));
        Assert.Contains("A wolf has attacked one of your sheep!", Do("screen"));
        Assert.True(Until(() => wolf == null, 40));
        // One more step after the wolf is gone lets hasWolf and the alert button update.
        EngineHost.Step(0.1f);
        Assert.False(PlayerInfo.Instance.hasWolf);
        Assert.False(HUD.Instance.wolfAlertButton.gameObject.activeSelf);
    }

    [Fact]
    public void ShotgunChasesTheWolfAway()
    {
        Farm();
        sheep.transform.position = new Vector3(736, 1056, 0);    // near where the wolf comes in and leaves
        Grass.Instance.Pathing.InsertSheep(sheep.gameObject, sheep.transform.position);
        Night();
        EngineHost.Run(2);
        Wolf wolf = Game.Instance._wolves.Single().GetComponent<Wolf>();
        Assert.True(sheep.isScared);
        // Tool type 36 with three uses; one click on the wolf spends a use and sends the wolf away
        // before it harms the sheep.
        Item gun = InHand(36, 3);
        Do("click " + At(wolf));
        Assert.Equal(2, gun.value);
        Assert.True(wolf.isLeaving);
        Assert.True(Until(() => wolf == null, 30));
        Assert.False(sheep.isSick);
        Assert.True(Until(() => !sheep.isScared, 1));
    }

    [Fact]
    public void DogSentAfterTheWolfGuardsTheSheep()
    {
        Farm();
        Dog dog = BuyDog();
        dog.transform.position = new Vector3(480, 480, 0);
        Grass.Instance.Pathing.InsertAnimal(dog.gameObject, dog.transform.position);
        Night();
        EngineHost.Run(1);
        Wolf wolf = Game.Instance._wolves.Single().GetComponent<Wolf>();
        Do("click " + At(dog), "tap DogDetail.HandleButtonTap wolf");
        Assert.Equal(DogGoal.DogGoal_Wolf, dog.goal);
        // The sheep counts as guarded with this dog as its guardian.
        Assert.True(Until(() => sheep.isBeingGuarded, 20));
        Assert.Equal(dog.gameObject, sheep.guardian);
        Assert.True(Until(() => wolf.isLeaving, 40));
        Assert.False(sheep.isSick);
        string screen = Do("screen");
        // The dog may or may not be injured in the fight, so either message is accepted.
        Assert.True(dog.isSick ? screen.Contains("suffered an injury while defending") : screen.Contains("Your dog successfully prevented the wolf"));
    }

    [Fact]
    public void NightFallsAndTheMusicFollows()
    {
        Farm();
        MusicController music = MusicController.Instance;
        AudioSource player = music.GetComponent<AudioSource>();
        Assert.False(Weather.Instance.IsNight());
        Assert.Same(music.music[0], player.clip);
        // Night is set to begin where nightStart × kTIME_SCALE equals Time.time + 5, about five
        // seconds from now; at three seconds it is still day.
        Weather.Instance.nightStart = (Time.time + 5) / GameManager.kTIME_SCALE;
        EngineHost.Run(3);
        Assert.True(Weather.Instance.IsDayTime());
        RunAtHalfVolume(5);
        Assert.True(Weather.Instance.IsNight());
        // Night plays music[1], day music[0] and rain music[2].
        Assert.Same(music.music[1], player.clip);
    }

    [Fact]
    public void BirdsFlyOverTheFieldByDayOnly()
    {
        Farm();
        Birds birds = Live<Birds>();
        int before = birds._birds.Count;
        // A new bird is expected within 31 seconds, starting inside the grass bounds.
        Assert.True(Until(() => birds._birds.Count > before, 31));
        GameObject bird = birds._birds.Last();
        Vector3 from = bird.transform.position;
        Assert.True(Grass.Instance.grassBounds.Contains(from));
        EngineHost.Run(1);
        // A second later that bird has moved or is gone.
        Assert.True(bird == null || bird.transform.position != from);

        Night();
        // After 300 seconds of night, only birds with no velocity may remain.
        EngineHost.Run(300, 0.5f);
        // Left are only the birds of the flock made before the field existed, with no heading.
        Assert.All(birds._birds, b => Assert.Equal(Vector3.zero, b.GetComponent<Bird>().velocity));
    }

    [Fact]
    public void ChurchRainWishBringsRain()
    {
        Farm();
        // Patch 500 is set to health 10.
        GrassPatch patch = Grass.Instance.GetGrassPatches()[500];
        patch.Health = 10;
        // Plot 4 opens the church, where a rain prayer with a 1000 donation starts a storm at
        // once.
        Do("tap HUD.ShowTown", "tap TownMenu.PlotTapped 4", "tap ChurchMenu.HandlePrayer rain", "tap ChurchMenu.HandleDonation 1000");
        Assert.Contains("A thunderstorm is coming!", Do("screen"));
        Assert.True(Weather.Instance.IsRaining());
        // The storm raises the patch from 10 to 45, and the rain dirties the sheep.
        Assert.Equal(45, patch.Health);
        MusicController music = MusicController.Instance;
        RunAtHalfVolume(2);
        Assert.Same(music.music[2], music.GetComponent<AudioSource>().clip);
        Assert.True(sheep.dirtiness > 0);

        // After rainDuration the rain stops; two more seconds let the music go back to the day
        // track.
        EngineHost.Run(Weather.Instance.rainDuration, 0.5f);
        Assert.False(Weather.Instance.IsRaining());
        EngineHost.Run(2);
        Assert.Same(music.music[0], music.GetComponent<AudioSource>().clip);
    }

    [Fact]
    public void SoundPlaysOnlyWhileSwitchedOn()
    {
        Farm();
        AudioSource sfx = AudioManager.GetInstance().GetComponent<AudioSource>();
        Do("tap SettingsMenu.ToggleSound");
        Assert.False(AudioManager.GetInstance().isEnabled);
        // The clip is cleared, so any sound played would set it; while sound is off, buying a dog
        // leaves it null.
        sfx.clip = null;
        BuyDog();
        Assert.Null(sfx.clip);

        Do("tap SettingsMenu.ToggleSound");
        BuyDog();
        // With sound back on, the purchase plays the buying sound.
        Assert.Equal("11_buyingConfirm", sfx.clip.name);

        Do("tap SettingsMenu.ToggleMusic");
        // Music is toggled by deactivating and reactivating the MusicController object.
        Assert.False(MusicController.Instance.gameObject.activeSelf);
        Do("tap SettingsMenu.ToggleMusic");
        Assert.True(MusicController.Instance.gameObject.activeSelf);
    }

    // ---- rules ----

    [Fact]
    public void ASavedSheepIsLoadedInTheStateItWasLeft()
    {
        Farm();
        sheep.hunger = 40;
        sheep.dirtiness = 45;
        // The sheep is sent to Dying with hunger 40 and dirtiness 45 before quitting.
        sheep.ToDying();
        Player.Execute("quit");

        Restart();
        Do("tap MainMenu.NewGameButtonTapped");
        // Right after the restart Game.Instance may not exist yet, hence the null check.
        RunUntil(() => Game.Instance != null && Game.Instance.isInitialized);
        EngineHost.Run(1);
        sheep = Game.Instance._flock.Single().GetComponent<Sheep>();
        // The reloaded sheep is back in Dying with the same hunger and dirtiness.
        Assert.Equal("Dying", State(sheep));
        Assert.Equal(40, sheep.hunger);
        Assert.Equal(45, sheep.dirtiness);
    }

    [Fact]
    public void AFullSheepStopsGrazing()
    {
        Farm();
        // Hunger 60 starts grazing, and hunger 1 ends it, each within a second.
        sheep.hunger = 60;
        Assert.True(Until(() => State(sheep) == "Eating", 1));
        sheep.hunger = 1;
        Assert.True(Until(() => State(sheep) == "Idle", 1));
    }

    [Fact]
    public void ALonelySheepWalksOverToTheFlock()
    {
        Farm();
        // Store cell 0 adds a second sheep, put 320 units to the right of the first.
        Do("tap HUD.ShowBuySheepMenu", "tap StoreItemCell[0].buyButtonTapped");
        Sheep other = Game.Instance._flock.Last().GetComponent<Sheep>();
        other.transform.position = sheep.transform.position + new Vector3(320, 0, 0);
        Grass.Instance.Pathing.InsertSheep(other.gameObject, other.transform.position);
        Assert.True(Until(() => sheep.isLonely, 30));
        // Once lonely, the first sheep walks to within 200 units of the other.
        Assert.True(Until(() => Vector2.Distance(sheep.transform.position, other.transform.position) < 200, 30));
    }

    [Fact]
    public void AnEmoticonHidesTenSecondsAfterEachTimeItShows()
    {
        Farm();
        Assert.False(sheep._emoticon.activeSelf);
        // Tireness 100 makes the sheep lie down.
        sheep.tireness = 100;
        Assert.True(Until(() => State(sheep) == "Lying", 1));
        for (int i = 0; i < 2; i++)
        {
            sheep.ShowEmoticon(SheepEmo.SheepEmo_Hungry);
            Assert.True(sheep._emoticon.activeSelf);
            // The emoticon shows each time and hides within 11 seconds, so the hiding timer starts
            // again on every show.
            Assert.True(Until(() => !sheep._emoticon.activeSelf, 11));
        }
    }

    [Fact]
    public void AStateChangedInsideEnterWinsAndTheStateLeftLetsGo()
    {
        Farm();
        sheep.isSick = true;
        // With isSick set, a change to Idle ends in Sick: the switch made inside Idle's Enter is
        // the one that holds, and Idle is still recorded as the previous state.
        sheep.GetFSM().ChangeState(SheepState.Idle.Instance());
        Assert.IsType<SheepState.Sick>(sheep.GetFSM().CurrentState());
        Assert.IsType<SheepState.Idle>(sheep.GetFSM().PreviousState());

        Dog dog = BuyDog();
        dog.GetFSM().ChangeState(DogState.Dog_GuardSheep.Instance(sheep));
        Assert.True(sheep.isBeingGuarded);
        // 121 seconds on the server clock end the guarding, and leaving the guard state clears the
        // sheep's isBeingGuarded.
        Game.Instance.serverTimeStamp += 121;
        Assert.True(Until(() => State(dog) != "Dog_GuardSheep", 1));
        Assert.False(sheep.isBeingGuarded);
    }

    [Fact]
    public void AWolfComesOnlyAtNightOnceItsWaitTimeHasPassed()
    {
        Farm();
        PlayerInfo player = PlayerInfo.Instance;
        EngineHost.Run(2);
        Assert.Empty(Game.Instance._wolves);

        ulong now = Game.Instance.GetAbsoluteMachineTime();
        // The wolf's last visit is set to now with a 100-second wait, so even at night no wolf
        // comes until the clock has moved 100 seconds.
        player.wolfLastAppearTime = now;
        player.wolfWaitTime = 100;
        Night();
        EngineHost.Run(2);
        Assert.Empty(Game.Instance._wolves);
        Game.Instance.serverTimeStamp += 100;
        EngineHost.Run(2);
        Wolf wolf = Game.Instance._wolves.Single().GetComponent<Wolf>();
        // A new wait of 7200 to 10800 seconds is drawn, and the last visit time moves to the
        // arrival.
        Assert.InRange(player.wolfWaitTime, 7200ul, 10800ul);
        Assert.True(player.wolfLastAppearTime >= now + 100);

        // Shot makes the wolf leave; no wolf comes back until a further wolfWaitTime has passed,
        // then exactly one does.
        wolf.Shot();
        Assert.True(Until(() => !player.hasWolf, 5));
        EngineHost.Run(5);
        Assert.Empty(Game.Instance._wolves);
        Game.Instance.serverTimeStamp += player.wolfWaitTime;
        EngineHost.Run(1);
        Assert.Single(Game.Instance._wolves);
    }

    [Fact]
    public void DogStaysWhenThereIsNoWolfOrItIsTooHungry()
    {
        Farm();
        Dog dog = BuyDog();
        // With no wolf on the farm, the "wolf" command only brings a message and the dog stays
        // idle.
        Assert.Contains("Lassie couldn't find any wolves on your farm.", Do("click " + At(dog), "tap DogDetail.HandleButtonTap wolf", "screen"));
        Assert.Equal("Dog_Idle", State(dog));
        dog.hunger = 95;
        Night();
        EngineHost.Run(1);
        // At hunger 95 the dog refuses even though a wolf is now on the farm.
        Assert.Contains("Lassie is too hungry to move", Do("click " + At(dog), "tap DogDetail.HandleButtonTap wolf", "screen"));
        Assert.NotEqual(DogGoal.DogGoal_Wolf, dog.goal);
    }
}

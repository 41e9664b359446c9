/*
 * Represents one dog: Init creates a new dog or restores a saved one, Encode writes it back, and
 * _Init loads its animator, shadow and emoticon before _SetState enters the state-machine state
 * for a DogStateEnum value. Behaviour lives in DogState classes run by StateMachine<Dog>; Tick
 * advances that machine and may make a weak dog sick, and FrameUpdate moves the dog along velocity
 * and calls Tick when it reaches _walkingGoal. StartWalking sets velocity, facing and the running
 * animation that FrameUpdate follows. Dragging with the mouse picks the dog up and drops it back
 * into the pathing grid, raising the static drag events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System;

public class Dog : GameEntity
{
    public delegate void StartDraggingDog();
    public delegate void StopDraggingDog();
    /// <summary>
    /// Static, so listeners hear about every dog. OnDragDog fires once per pickup because
    /// OnMouseDrag checks _isBeingDragged first; OnDropDog fires at the end of Drop.
    /// </summary>
    public static event StartDraggingDog OnDragDog;
    public static event StopDraggingDog OnDropDog;


    // debug
    private static bool SF_DEBUG_UNLOCK_DOG_LEVELS = false;
    /// <summary>
    /// Upper bound used for tireness and hunger, and the health value Cure restores.
    /// </summary>
    private const float kMAX_DOG_TIRENESS =  100.0f;

    /// <summary>
    /// Set by Pickup and cleared by Drop; OnMouseDrag uses it to pick up only once and OnMouseUp to
    /// choose between dropping and showing the info box.
    /// </summary>
    private bool _isBeingDragged = false;

    /// <summary>
    /// Holds the last value given to _SetState and is what Encode saves; Sit, FindLostSheep,
    /// ChaseWolf and StopGuarding change the machine without updating it.
    /// </summary>
    public DogStateEnum currentState;
    public DogAnimState currentAnimState;

    public GameObject _shadow;
    public GameObject _emoticon;
    

    public Sprite[] shadowSprites;
    public SheepFacing facing;

    protected Animator animator;

    public string _name;
	public bool isBaby;
	public bool isSick;
	public float tireness;
	public float hunger;
	public float health;
	public SheepGender gender;
	public int trainingLevel;
    public bool isInBuilding;

    public DogGoal goal;

    /// <summary>
    /// Machine time when BecomeSick ran; Cure resets it to 0 and Encode saves it.
    /// </summary>
    private ulong _sickBeginTimestamp = 0;

    private SheepEmo _currentEmo = SheepEmo.SheepEmo_None;

    /// <summary>
    /// Machine time at creation for a new dog; InitBirthDate replaces it for adults with seconds
    /// since DateTime's year-1 origin.
    /// </summary>
    private ulong _birthTime = 0;
    public string _birthDate = "";


    /// <summary>
    /// Target of the current walk; FrameUpdate snaps the dog onto it when the next step would
    /// overshoot.
    /// </summary>
    public Vector2 _walkingGoal;

    public Vector3 velocity;
    protected static Vector3 lastPosition;
    private List<NavGraphNode> _navPath;

    public float speed;

    /// <summary>
    /// While dragged the dog sits this many units above the pointer; Drop subtracts it so the dog
    /// lands where the pointer was.
    /// </summary>
    static float kHoverOffset = 50.0f;
    
    //FSM
    StateMachine<Dog> _stateMachine;

    public AudioClip[] dogSounds;
    /// <summary>
    /// Static drag-time accumulator shared by every Dog; OnMouseUp resets it.
    /// </summary>
    static float timer;


    #region Initialization

    public void Init(int _typeID, ulong _uid, bool _isBaby = false)
    {
        type = ObjectType.Object_Dog;
        ulong currentTime = Game.Instance.GetAbsoluteMachineTime();

        uid = _uid;
        typeID = _typeID;
        facing = SheepFacing.Facing_Left;
        hunger = 0.0f;
        tireness = 0.0f;
        health = 100.0f;
        isBaby = _isBaby;
        isSick = false;
        isInBuilding = false;
        _birthTime = currentTime;
        
        goal = DogGoal.DogGoal_None;


        _currentEmo = SheepEmo.SheepEmo_None;
        _name = "Lassie";

        // Range(0, 2) returns 0 or 1, so each gender has an equal chance.
        gender = UnityEngine.Random.Range(0, 2) == 1 ? SheepGender.Gender_Male : SheepGender.Gender_Female;
		_Init(DogStateEnum.DogStateType_Idle);
	}
    
    /// <summary>
    /// Restores a saved dog. These keys must exist except "birthdate".
    /// </summary>
    public void Init(Dictionary<string, object> dogInfo)
    {
		type = ObjectType.Object_Dog;
        uid = syUtils.GetAsLong(dogInfo["uid"]);
        typeID = syUtils.GetAsInt(dogInfo["typeid"]);
        facing = (SheepFacing)syUtils.GetAsInt(dogInfo["facing"]);
        float x = syUtils.GetAsFloat(dogInfo["pos_x"]);
        float y = syUtils.GetAsFloat(dogInfo["pos_y"]);
		// Only x and y come from the save; the z already on the transform is kept.
		Vector3 pos = transform.position;
		pos.x = x;
		pos.y = y;
		transform.position = pos;
        _name = dogInfo["name"].ToString();
        _birthTime = syUtils.GetAsLong(dogInfo["birth_time"]);
        gender = (SheepGender)syUtils.GetAsInt(dogInfo["gender"]);
        _walkingGoal.x = syUtils.GetAsFloat(dogInfo["walking_goal_x"]);
        _walkingGoal.y = syUtils.GetAsFloat(dogInfo["walking_goal_y"]);
        isSick = syUtils.GetAsBool(dogInfo["sick"]);
        isBaby = syUtils.GetAsBool(dogInfo["is_baby"]);
        _sickBeginTimestamp = syUtils.GetAsLong(dogInfo["sick_timestamp"]);
        isInBuilding = syUtils.GetAsBool(dogInfo["in_building"]);
        
        if(dogInfo.ContainsKey("birthdate"))
        {
            _birthDate = dogInfo["birthdate"].ToString();
        }
        else
        {
            _birthDate = string.Empty;
        }

        health = syUtils.GetAsFloat(dogInfo["health"]);
        hunger = syUtils.GetAsFloat(dogInfo["hunger"]);
        tireness = syUtils.GetAsFloat(dogInfo["tireness"]);
        trainingLevel = syUtils.GetAsInt(dogInfo["train_level"]);

        // The saved state is entered by _Init, and Start enters it again.
        DogStateEnum decodedState = (DogStateEnum)syUtils.GetAsInt(dogInfo["dog_state"]);
        _Init(decodedState);
    }

    public Dictionary<string, object> Encode()
    {
        // Keys match those Init(dictionary) reads; "sheep_state" is written too, holding the same
        // value as "dog_state".
        Dictionary<string, object> dict = new Dictionary<string, object>() {
            {"uid", uid},
            {"typeid", typeID},
            {"facing", (int)facing},
            {"pos_x", transform.position.x},
            {"pos_y", transform.position.y},
            {"name", _name},
            {"hunger", hunger},
            {"tireness", tireness},
            {"health", health},        
            {"birth_time", _birthTime},
            {"gender", (int)gender},
            {"is_baby", isBaby},
            {"walking_goal_x", _walkingGoal.x},
            {"walking_goal_y", _walkingGoal.y},
            {"sick", isSick},
            {"sheep_state", (int)currentState},
            {"in_building", isInBuilding},
            {"sick_timestamp", _sickBeginTimestamp},
            {"birthdate", _birthDate},
            {"train_level", trainingLevel},
			{"dog_state", (int)currentState},
        };
        return dict;
    }

    /// <summary>
    /// Also used by both Init overloads after the fields are set. A baby's scale is multiplied by
    /// 0.8 on each call, relative to the current scale. The animator path is built from typeID and
    /// facing, e.g. typeID 3 with facing 0 gives "Animators/dog03d", and shadowSprites is indexed
    /// by the facing value, so it needs an entry for each value used.
    /// </summary>
    public void _Init(DogStateEnum _state)
    {
        animator = GetComponent<Animator>();
        type = ObjectType.Object_Dog;
        if (isBaby)
        {
            transform.localScale = transform.localScale * 0.8f;
        }

        ShowEmoticon(_currentEmo);
        
        // Facing value 0 selects the "d" animator; any other value selects "u".
        string facingStr = (int)(facing) == 0 ? "d" : "u";
        string animPath = "Animators/" + "dog" + "0" +  typeID.ToString() + facingStr;
        RuntimeAnimatorController rac = Resources.Load(animPath, typeof(RuntimeAnimatorController)) as RuntimeAnimatorController;
        GetComponent<Animator>().runtimeAnimatorController = rac;
        _shadow.GetComponent<SpriteRenderer>().sprite = shadowSprites[(int)facing];

        _SetState(_state);

        if(SF_DEBUG_UNLOCK_DOG_LEVELS)
        {
            trainingLevel = 3;
        }
    }

    /// <summary>
    /// Creates the machine on first use. An enum value without a case, such as DogStateType_Wander,
    /// is still stored in currentState but leaves the machine's state unchanged.
    /// </summary>
    void _SetState(DogStateEnum _state) {
        if (_stateMachine == null) {
            _stateMachine = new StateMachine<Dog>(this);
        }

        currentState = _state;
        switch (_state) {
            case DogStateEnum.DogStateType_Arrive: 
                _stateMachine.ChangeState(DogState.Dog_Arrive.Instance());
                break;
            case DogStateEnum.DogStateType_Idle:
                _stateMachine.ChangeState(DogState.Dog_Idle.Instance());
                break;
            case DogStateEnum.DogStateType_LookForFun:
                _stateMachine.ChangeState(DogState.Dog_LookForFun.Instance());
                break;
            case DogStateEnum.DogStateType_LookForSheep: 
                _stateMachine.ChangeState(DogState.Dog_LookForLonelySheep.Instance());
                break;
            case DogStateEnum.DogStateType_LookForWolf: 
                _stateMachine.ChangeState(DogState.Dog_LookForWolf.Instance());
                break;
            case DogStateEnum.DogStateType_Lying: 
                _stateMachine.ChangeState(DogState.Dog_Lying.Instance());
                break;
            case DogStateEnum.DogStateType_Running: 
                _stateMachine.ChangeState(DogState.Dog_Running.Instance());
                break;
            case DogStateEnum.DogStateType_Sick: 
                _stateMachine.ChangeState(DogState.Dog_Sick.Instance());
                break;            
            case DogStateEnum.DogStateType_Sitting: 
                _stateMachine.ChangeState(DogState.Dog_Sit.Instance());
                break;
            case DogStateEnum.DogStateType_Sleeping: 
                _stateMachine.ChangeState(DogState.Dog_Sleeping.Instance());
                break;
            case DogStateEnum.DogStateType_Pickup: 
                _stateMachine.ChangeState(DogState.Dog_Pickup.Instance());
                break;  
        }
    }
    
    public StateMachine<Dog> GetFSM()
    {
        return _stateMachine;
    }

    /// <summary>
    /// Start runs after Init and enters again the state that Init set (Idle, or the one loaded).
    /// </summary>
    void Start() {
        animator = GetComponent<Animator>();
        // Static, so every dog's Start overwrites the same value.
        lastPosition = transform.position;
        _SetState(currentState);
    }

    /// <summary>
    /// SheepEmo_None only hides the emoticon and keeps _currentEmo. Any other value is stored, its
    /// sprite is chosen by the switch, and the 10-second hide timer restarts.
    /// </summary>
    public void ShowEmoticon(SheepEmo emo) {
        _emoticon.SetActive(true);
        if (emo != SheepEmo.SheepEmo_None) {
            _currentEmo = emo;
            Color col = _emoticon.GetComponent<SpriteRenderer>().color;
            col.a = 255;
            _emoticon.GetComponent<SpriteRenderer>().color = col;
            string emoName = string.Empty;
            switch (emo) {
                case SheepEmo.SheepEmo_Bath: emoName = "emoticon_bath"; break;
                case SheepEmo.SheepEmo_Bored: emoName = "emoticon_bored"; break;
                case SheepEmo.SheepEmo_Cloud: emoName = "emoticon_cloud"; break;
                case SheepEmo.SheepEmo_Happy: emoName = "emoticon_happy1"; break;
                case SheepEmo.SheepEmo_Overjoyed: emoName = "emoticon_happy2"; break;
                case SheepEmo.SheepEmo_Scared: emoName = "emoticon_jaggy_scared"; break;
                case SheepEmo.SheepEmo_Love: emoName = "emoticon_love"; break;
                case SheepEmo.SheepEmo_Sad: emoName = "emoticon_sad"; break;
                case SheepEmo.SheepEmo_Sleepy: emoName = "emoticon_sleep"; break;
                case SheepEmo.SheepEmo_Sunny: emoName = "emoticon_sun"; break;
                case SheepEmo.SheepEmo_Hungry: emoName = "emoticon_hungry"; break;
                case SheepEmo.SheepEmo_Heartbreak: emoName = "emoticon_heartbreak"; break;
                case SheepEmo.SheepEmo_Sick: emoName = "emoticon_sick"; break;
                case SheepEmo.SheepEmo_Dying: emoName = "emoticon_dead"; break;
            }

            // The sleep icon is an animated prefab that replaces the emoticon object. Its
            // position, scale and rotation are copied from the old transform, which is still
            // readable because Unity's Destroy takes effect only after the current frame.
            if (emo == SheepEmo.SheepEmo_Sleepy) {
                Transform t = _emoticon.transform;
                Destroy(_emoticon);
                GameObject iconPrefab = Instantiate(Resources.Load("Prefabs/SleepIconPrefab")) as GameObject;
                _emoticon = iconPrefab;
                _emoticon.SetActive(true);
                _emoticon.transform.parent = gameObject.transform;
                _emoticon.transform.position = t.position;
                _emoticon.transform.localScale = t.localScale;
                _emoticon.transform.rotation = t.rotation;
            } else {
                // Removes an Animator left by a sleep icon so the static sprite is not overridden
                // by the animation.
                if (_emoticon.GetComponent<Animator>() != null) {
                    Destroy(_emoticon.GetComponent<Animator>());
                }
                string elocation = "Textures/" + emoName;
                Sprite emoSpr = Resources.Load(elocation, typeof(Sprite)) as Sprite;
                _emoticon.GetComponent<SpriteRenderer>().sprite = emoSpr;
            }


            // The running timer is stopped first so a new emoticon gets a full 10 seconds; sick
            // and dying icons stay until replaced.
            StopCoroutine("CheckTimeToFadeEmoticon");
            if (_currentEmo != SheepEmo.SheepEmo_Sick && _currentEmo != SheepEmo.SheepEmo_Dying) { // don't hide emoticon if sick or dying
                StartCoroutine("CheckTimeToFadeEmoticon");
            }
        } else {
            _emoticon.SetActive(false);
        }
    }

    public bool IsHurt 
    {
        // True below 30 health; 30 itself does not count as hurt.
        get { return (health < 30); }
    }

    IEnumerator CheckTimeToFadeEmoticon() {
        // Hides the emoticon without changing _currentEmo.
        yield return new WaitForSeconds(10);
        _emoticon.SetActive(false);
    }

    IEnumerator FadeOutEmoticon() {
        SpriteRenderer renderer = _emoticon.GetComponent<SpriteRenderer>();
        if (renderer.color.a > 0) {
            Color col = renderer.color;
            col.a -= 5;
            renderer.color = col;
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Adults get a random age from one up to (but not including) two years, in seconds: minAge is
    /// 31,536,000 and the upper bound 63,072,000 fits in an int. _birthTime becomes Ticks /
    /// 10,000,000, i.e. whole seconds since DateTime's year-1 origin. A baby keeps the _birthTime
    /// from Init and gets today's date.
    /// </summary>
    public void InitBirthDate() {
        DateTime dateTime = DateTime.Now;
        if (!isBaby) {
            // between one and two years ago:
            int minAge = 365 * 24 * 60 * 60; // 1 year
            int randomAge = UnityEngine.Random.Range(minAge, minAge * 2);
            TimeSpan birthdaySpan = new TimeSpan(0, 0, randomAge);
            dateTime = dateTime.Add(-birthdaySpan);
            _birthTime = (ulong)dateTime.Ticks / 10000000;
        }
        // Stores the birth day: today for a baby.
        _birthDate = dateTime.ToString("MM-dd-yyyy");
    }

    /// <summary>
    /// A sick dog never drops below 50: tireness 60 with value -30 clamps 30 up to 50, while a
    /// healthy dog would reach 30. Both cases stop at 100.
    /// </summary>
    public void IncreaseTireness(float value) {
        if (isSick) {
            tireness = Mathf.Clamp(tireness + value, 50.0f, kMAX_DOG_TIRENESS);
        } else {
            tireness = Mathf.Clamp(tireness + value, 0.0f, kMAX_DOG_TIRENESS);
        }
    }

    public void IncreaseHunger(float val) {
        // Hunger stays within 0..100, the same bound as tireness.
        hunger = Mathf.Clamp(hunger + val, 0.0f, kMAX_DOG_TIRENESS);
    }
    #endregion

    #region Dragging
    /// <summary>
    /// Only the dog's own renderer moves to the "dragging" layer; Drop returns it and its children
    /// to "world". The sound index is 0..3, so dogSounds needs at least four clips.
    /// </summary>
    public void Pickup() {

        _isBeingDragged = true;
        _SetState(DogStateEnum.DogStateType_Pickup);
        GetComponent<SpriteRenderer>().sortingLayerName = "dragging";

        int index = UnityEngine.Random.Range(0, 4);
        AudioClip audioClip = dogSounds[index];
        GetComponent<AudioSource>().clip = audioClip;
        GetComponent<AudioSource>().Play();
    }

    /// <summary>
    /// The dog returns to Idle, is lowered by the hover offset and is registered with the pathing
    /// grid at its new position before OnDropDog fires.
    /// </summary>
    public void Drop() {
        _isBeingDragged = false;
        GetComponent<SpriteRenderer>().sortingLayerName = "world";
        SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer renderer in renderers) {
            renderer.sortingLayerName = "world";
        }
        _SetState(DogStateEnum.DogStateType_Idle);
        Vector3 tmpPos = transform.position;
        tmpPos.y -= kHoverOffset;
        transform.position = tmpPos;

        SPathing pathing = Grass.Instance.pathing;
        pathing.InsertAnimal(gameObject, new Vector2(transform.position.x, transform.position.y));

        if(OnDropDog != null)
        {
            OnDropDog();
        }
    }

    /// <summary>
    /// Ignored over UI, while visiting, and outside the normal and dragging interaction modes.
    /// Pickup only starts after 0.2 seconds of accumulated drag, so a short click falls through to
    /// OnMouseUp and opens the info box. The camera is paused while dragging.
    /// </summary>
    void OnMouseDrag() {
        if (EventSystem.current.IsPointerOverGameObject() || GameManager.Instance.isVisiting)
            return;
        if (HUD.Instance.interactionMode != HUD.InteractionMode.Mode_Normal
            && HUD.Instance.interactionMode != HUD.InteractionMode.Mode_DraggingSheep)
            return;
        timer += Time.deltaTime;
        if (timer > 0.2f) {
            if(OnDragDog != null && !_isBeingDragged) {
                OnDragDog();
            }
            if (!_isBeingDragged) {
                Pickup();
            }
            Camera.main.gameObject.GetComponent<CameraMovement>().pause = true;

            //get main camera zDist
            Vector3 pos = Input.mousePosition;
            // Depth is set to the negated camera z, the distance to the z = 0 plane for a camera
            // on the negative z side, so the pointer maps onto that plane.
            pos.z = -Camera.main.gameObject.transform.position.z;
            Vector3 globalPos = Camera.main.ScreenToWorldPoint(pos);
            Vector3 oldPos = gameObject.transform.position;
            Vector3 newPos = new Vector3(globalPos.x, globalPos.y + kHoverOffset, oldPos.z);
            gameObject.transform.position = newPos;
        }
    }

    /// <summary>
    /// A drag that ends over UI still drops the dog; a click over UI without a drag is ignored.
    /// </summary>
    void OnMouseUp() {
        timer = 0;
        if (EventSystem.current.IsPointerOverGameObject() && !_isBeingDragged)
            return;
        if (_isBeingDragged) {
            Camera.main.gameObject.GetComponent<CameraMovement>().pause = false;
            Drop();
        } else if (HUD.Instance.interactionMode == HUD.InteractionMode.Mode_Normal) {
            HUD.Instance.ShowInfoBoxForDog(this);
        }
    }
    #endregion


    #region Navigation
    /// <summary>
    /// The path is stored for the state classes to read back through GetNavPath.
    /// </summary>
    public void SetNavPath(List<NavGraphNode> path)
    {
        _navPath = path;
    }
    public List<NavGraphNode> GetNavPath()
    {
        return _navPath;
    }
    #endregion Navigation

    /// <summary>
    /// Loads the animator for the new facing and reapplies the current animation's bool parameters
    /// to the new controller, then swaps the shadow sprite to match.
    /// </summary>
    public void UpdateFacing() {
        string facingStr = (int)(facing) == 0 ? "d" : "u";
        string animPath = "Animators/" + "dog" + "0" +  typeID.ToString() + facingStr;
        RuntimeAnimatorController rac = Resources.Load(animPath, typeof(RuntimeAnimatorController)) as RuntimeAnimatorController;
        GetComponent<Animator>().runtimeAnimatorController = rac;
        ChangeAnimState(currentAnimState, true);
        _shadow.GetComponent<SpriteRenderer>().sprite = shadowSprites[(int)facing];
    }

    public void Tick()
    {
        if(isInBuilding) { return; }

        // A healthy dog below 10 health gets sick with a chance of 1 in 9 per tick, as Range(1,
        // 10) returns 1..9.
        if(!isSick && health < 10) {
            if (UnityEngine.Random.Range(1, 10) == 1) {
                BecomeSick();
            }
        }

        // The machine is null until _SetState first runs.
        if(_stateMachine != null)
        {
            _stateMachine.Update();
        }
    }

    public void Scratch() {
        animator.SetTrigger("scratch");
    }

    /// <summary>
    /// Each listed animation sets exactly one bool; any other state, such as plain idle, clears all
    /// five. The shadow sits at local y -5.5, raised to -2.0 for lying and sleeping.
    /// </summary>
    public void ChangeAnimState(DogAnimState state, bool force = false)
    {
        if (animator == null) {
            animator = GetComponent<Animator>();
        }

        currentAnimState = state;
        Vector3 shadowPos = _shadow.transform.localPosition;
        shadowPos.y = -5.5f;

        animator.SetBool("isRunning", (state == DogAnimState.DogState_Running));
        animator.SetBool("isLying", (state == DogAnimState.DogState_Lying));
        animator.SetBool("isSleeping", (state == DogAnimState.DogState_Sleeping));
        animator.SetBool("isSitting", (state == DogAnimState.DogState_Sitting));
        animator.SetBool("isWagging", (state == DogAnimState.DogState_Idle_Wag));

        if (state == DogAnimState.DogState_Lying || state == DogAnimState.DogState_Sleeping) {
            shadowPos.y = -2.0f;
        }
        _shadow.transform.localPosition = shadowPos;
    }

	public void StopWalking() {
        velocity = new Vector2(0, 0); 
	}

	/// <summary>
	/// Speed is 80 units per second times the direction's length, since direction is not normalized
	/// here. Negative or zero y with x &lt;= 0 gives Facing_Left; positive y with x &lt;= 0 gives
	/// Facing_Right; otherwise x &gt; 0 flips the sprites, with y &gt;= 0 giving Facing_Right and y
	/// &lt; 0 Facing_Left. A zero direction takes the first branch. UpdateFacing runs only when
	/// facing changed, because it reloads the animator.
	/// </summary>
	public void StartWalking(Vector3 direction, Vector3 goal) {
		velocity = direction * 80.0f;
		SheepFacing oldFacing = facing;

        SpriteRenderer sprRenderer = GetComponent<SpriteRenderer>();
        SpriteRenderer shadowRenderer = _shadow.GetComponent<SpriteRenderer>();

        if (direction.x <= 0.0f && direction.y <= 0.0f) {
            facing = SheepFacing.Facing_Left;
            sprRenderer.flipX = false;
            shadowRenderer.flipX = false;
        } else if (direction.x <= 0.0f && direction.y > 0.0f) {
            facing = SheepFacing.Facing_Right;
            sprRenderer.flipX = false;
            shadowRenderer.flipX = false;
        } else if (direction.x >= 0.0f && direction.y >= 0.0f) {
            facing = SheepFacing.Facing_Right;
            sprRenderer.flipX = true;
            shadowRenderer.flipX = true;
        } else if (direction.x >= 0.0f && direction.y <= 0.0f) {
            facing = SheepFacing.Facing_Left;
            sprRenderer.flipX = true;
            shadowRenderer.flipX = true;
        }

        ChangeAnimState(DogAnimState.DogState_Running);

        if (facing != oldFacing) {
            UpdateFacing();
        }
		// The goal keeps the dog's current z so FrameUpdate's snap does not move it in depth.
		_walkingGoal = new Vector3(goal.x, goal.y, transform.position.z);
	}
    #region Dog Tricks 

    /// <summary>
    /// The trick methods switch the machine directly, without going through _SetState.
    /// </summary>
    public void Sit() {
        _stateMachine.ChangeState(DogState.Dog_Sit.Instance());
    }

    public void FindLostSheep() {
        _stateMachine.ChangeState(DogState.Dog_LookForLonelySheep.Instance());
    }

    public void ChaseWolf() {
        // Hunger of 90 or more refuses the order and shows a message instead.
        if(hunger >= 90.0f)
        {
            string notifMessage = _name + " is too hungry to move";
            HUD.Instance.DisplayMessage(notifMessage);
        }
        else
        {
            _stateMachine.ChangeState(DogState.Dog_LookForWolf.Instance());
        }
    }

    #endregion 

    public void LevelUp() {
        trainingLevel++;
        // Training level is capped at 3.
        trainingLevel = Mathf.Clamp(trainingLevel, 0, 3);
    }

    public void StopGuarding() {
        if (_stateMachine.isInState((int)DogStateEnum.DogStateType_Wander)) {
            _stateMachine.ChangeState(DogState.Dog_Idle.Instance());
        }
    }

    /// <summary>
    /// Lowers health to at most 10 without raising it, and does not set _sickBeginTimestamp as
    /// BecomeSick does.
    /// </summary>
    public void Injure() {
		isSick = true;
		health = Mathf.Min(10.0f, health);
        _SetState(DogStateEnum.DogStateType_Sick);
    }

    public void Cure() {
		isSick = false;
		tireness = 50.0f;
		health = kMAX_DOG_TIRENESS;
        _sickBeginTimestamp = 0;
        _SetState(DogStateEnum.DogStateType_Idle);
        // Range(1, 4) returns 1..3, so the sound name is one of "26_dog_01" to "26_dog_03".
        string strDogSound = string.Format("26_dog_0{0}", UnityEngine.Random.Range(1,4));
        AudioManager.GetInstance().PlaySound(strDogSound);
        ShowEmoticon(SheepEmo.SheepEmo_Happy);
    }

    public void Feed() {
        hunger = 0;
        // Lowers tireness by 50, but a sick dog still stops at 50.
        IncreaseTireness(-50);
        ShowEmoticon(SheepEmo.SheepEmo_Overjoyed);
        string strDogSound = string.Format("26_dog_0{0}", UnityEngine.Random.Range(1,4));
        AudioManager.GetInstance().PlaySound(strDogSound);
    }

    public void BecomeSick() {
        isSick = true;
        _sickBeginTimestamp = Game.Instance.GetAbsoluteMachineTime();
        _SetState(DogStateEnum.DogStateType_Sick);
    }

    /// <summary>
    /// Half the cash cost, times 1.2 for a baby, times 0.5 if sick, then halved again and
    /// truncated: cost 100 gives 50, a baby 60, sick 30, and 15 returned.
    /// </summary>
    public int GetValue() {
        DogTypeDefinition def = GameManager.Instance.GetDogDefinition(typeID);
        float retVal = def.costInCash / 2f;
        if (isBaby) {
            retVal *= 1.2f;
        }

        if (isSick) {
            retVal = retVal * 0.5f;
        }

        retVal *= 0.5f;
        return (int)retVal;
    }
	
	/// <summary>
	/// DogTrick_None and any unlisted trick give an empty string.
	/// </summary>
	public static string NameForDogTrick(DogTricks trick) 
    {
        switch (trick)
        {
            case DogTricks.DogTrick_Sit: return "Sit";
            case DogTricks.DogTrick_FindLostSheep: return "Find Lonely Sheep";
            case DogTricks.DogTrick_Wolf: return "Protect Sheep";
            case DogTricks.DogTrick_None: return string.Empty;
            default: return string.Empty;
        }
	}
	
	public void FrameUpdate()
	{	
        // Dogs inside a building neither move nor tick.
        if(isInBuilding) { return; }
        
        Vector2 curPos = new Vector2(transform.position.x, transform.position.y);
        float curVel = velocity.magnitude * Time.deltaTime;
        float dist = Vector3.Distance(curPos, _walkingGoal);
        // When this frame's step would overshoot the goal, the dog is placed on it and Tick runs,
        // letting the states choose a new goal or velocity; the velocity step below still applies
        // afterwards.
        if (curVel > dist) {
            Vector3 newPos = transform.position;
            newPos.x = _walkingGoal.x;
            newPos.y = _walkingGoal.y;
            transform.position = newPos;
            Tick();
        }

        transform.position += velocity * Time.deltaTime;
		
        // Same ordering as decorations: the negated screen y, so dogs lower on screen draw over
        // those above, and every child renderer shares it.
        int sortingOrder = (int) Camera.main.WorldToScreenPoint(transform.position).y * -1;	
		GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;
		SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
		foreach (SpriteRenderer renderer in renderers) {
			renderer.sortingOrder = sortingOrder;
		}
	}
}

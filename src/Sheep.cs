/*
 * Models one sheep: its needs (hunger, tireness, dirtiness, loneliness), wool growth, sickness and
 * death, mouse dragging, animation, saving to a string-keyed dictionary and breeding. Either Init
 * overload fills the fields for a new or loaded sheep, then calls _Init, which sets size,
 * animators and emoticon and enters the first state through _SetState. Tick applies the timed
 * rules (dying, wool, growing up, rain, random illness, wolf fear) and then updates the
 * StateMachine. FrameUpdate moves the sheep by velocity toward the goal set in StartWalking.
 * OnMouseDrag and OnMouseUp share a static timer that tells a click from a drag, which leads to
 * Pickup and Drop; ChangeAnimState keeps the body and wool Animators in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.EventSystems;

public class Sheep : GameEntity
{    

	/// <summary>
	/// Raised from OnMouseDrag each frame once a drag has lasted past 0.2 seconds, not just once
	/// per drag.
	/// </summary>
	public delegate void StartDraggingSheep();
	public static event StartDraggingSheep OnDragSheep;	
	
	/// <summary>
	/// Raised at the end of Drop, after the sheep has been placed in a building or back into the
	/// pathing grid.
	/// </summary>
	public delegate void StopDragginSheep();
	public static event StopDragginSheep OnDropSheep;	
	
	/// <summary>
	/// Upper bounds for the four needs; the Increase methods and UpdateSheepStates clamp each need
	/// into 0 to these values.
	/// </summary>
	const int kMaxHunger = 100;
	const int kMaxTireness = 100;
	const int kMaxDirtiness = 100;
	const int kMaxLoneliness = 100;
	const float kDefault_Scale = 1.0f;
	const float kBabyScale = 0.8f;
	/// <summary>
	/// Wool runs from 0 (shaved) to 5; Tick stops growing wool at 5 and the wool animator names are
	/// built from this level.
	/// </summary>
	const int kMaxWoolLevels = 5;

	public SheepStateEnum		currentState = SheepStateEnum.SheepStateType_None;
	public SheepAnimState		currentAnimState;
	
	public GameObject 			_shadow;
	public GameObject 			_emoticon;	
	public GameObject 			_glow;	
	public GameObject 			_wool;	
	public Sprite[]				shadowSprites;    
	public SheepFacing 			facing;    
    protected Animator 			animator;
    public Animator 			woolAnimator;

	public AudioClip[] 			adultSheepSounds;
	public AudioClip[] 			lambSheepSounds;
	public AudioClip[]			sheepAttackedSounds;
    
    // State properties.
    public string _name;
    /// <summary>
    /// Higher means worse: health and mood subtract these needs from their maximum, and Increase
    /// methods clamp them to 0..100.
    /// </summary>
    public float hunger;
	public float tireness;
	public float dirtiness;
	public float loneliness;
	public int wooliness;
	public bool isBaby;
	public int favFoodTypeID = 13;
	public bool isSick;
	public bool isDying;
	public bool isScared;
	/// <summary>
	/// Set by Pickup and cleared by Drop; OnMouseUp reads it to choose between dropping the sheep
	/// and opening the info box.
	/// </summary>
	private bool _isBeingDragged = false;
	
	private SheepEmo			_currentEmo = SheepEmo.SheepEmo_None;

    public SheepGoal _goal;
    
    /// <summary>
    /// Created lazily by _SetState; Start uses a null machine to tell that no Init has run yet.
    /// </summary>
    private StateMachine<Sheep> _stateMachine;

    public SheepGender gender;
	public int contestRanking = 0;
	/// <summary>
	/// Machine-time timestamps; Init from saved data pulls any future value back to now so the
	/// unsigned differences in Tick stay small.
	/// </summary>
	private ulong _woolLastGrownTimestamp;	
	private ulong _sickBeginTimestamp;
	
	private ulong _birthTime;
	public string _birthDate;

	/// <summary>
	/// Target of the current walk; FrameUpdate snaps to it when the next step would overshoot it.
	/// </summary>
	private Vector2 _walkingGoal;
	
	/// <summary>
	/// Clean wool is best: dirtiness 30 gives quality 70.
	/// </summary>
	public int woolQuality {
		get { return (int)(100.0f - dirtiness); }
	}

    /// <summary>
    /// Averages the room left by hunger and tireness as a percentage, e.g. hunger 60 and tireness
    /// 40 give (200 - 100) / 200 * 100 = 50.
    /// </summary>
    public int health
    {
        get {
			float maxVal = 200f;
			float val = maxVal - hunger - tireness;
			val /= maxVal;
			val *= 100f;
			
			return (int)val;
        }
    }

    /// <summary>
    /// Same formula as health but over dirtiness and loneliness; Mate adds or removes breeding
    /// points when it is above 90 or at most 10.
    /// </summary>
    public int mood
    {
        get {
			float maxVal = 200f;
			float val = maxVal - dirtiness - loneliness;
			val /= maxVal;
			val *= 100f;
			
			return (int)val;
        }
    }
	
	public bool isInBuilding;
	public bool isForeverYoung;
	public bool isInvincible;
	public bool IsGoldSheep {
		
		get { return typeID == 11;}
	}
	public bool IsSilverSheep {
		
		get { return typeID == 12; }
	}
	
	public bool isBeingGuarded;
	public GameObject guardian;
	
    // Walking.
    public Vector3 velocity;
	private List<NavGraphNode> _navPath;
	/// <summary>
	/// Static, so the value is shared by every sheep and holds the position of whichever sheep ran
	/// Start last.
	/// </summary>
	protected static Vector3 	lastPosition;

    public float speed;	
	/// <summary>
	/// Shared by all sheep: it adds up how long the mouse has dragged and is reset only in
	/// OnMouseUp.
	/// </summary>
	private static float timer;	

	/// <summary>
	/// Sets up a brand-new sheep with zero needs, full wool, the current machine time as birth and
	/// wool time, a random gender and a random favourite food from its type definition.
	/// </summary>
	public void Init( int _typeID, UInt64 _uid, bool _isBaby = false )
	{
	    type = ObjectType.Object_Sheep;
	    UInt64 currentTime = Game.Instance.GetAbsoluteMachineTime();
	    uid = _uid;	    
		typeID = _typeID;
		facing = SheepFacing.Facing_Left;
	    hunger = 0.0f;
		tireness = 0.0f;
		dirtiness = 0.0f;
		loneliness = 0.0f;
		wooliness = kMaxWoolLevels;
		isBaby = _isBaby;
		
		isSick = false;
		isDying = false;
		isScared = false;
		isInBuilding = false;
		isInvincible = false;
		isForeverYoung = false;
		_birthTime = currentTime;
	    _goal = SheepGoal.Goal_None;		
	    _woolLastGrownTimestamp = currentTime;		
		_currentEmo = SheepEmo.SheepEmo_None;
		// Range(0, 100) yields 0..99, so values 0..49 give a female and the odds are even.
		gender = UnityEngine.Random.Range(0, 100) < 50 ? SheepGender.Gender_Female : SheepGender.Gender_Male;

	    SheepTypeDefinition def = GameManager.Instance.GetSheepDefinition(typeID);
	    List<int> favFoods = def.favFoodID;
	    // Range(int, int) excludes the upper bound, so any favourite food may be picked.
	    int favFoodIndex = UnityEngine.Random.Range(0, favFoods.Count);	    
		favFoodTypeID = favFoods[favFoodIndex];
	   	
	   	_name = "Sheepie";	   
	   	   	
		if (isSick) {			
			_Init( SheepStateEnum.SheepStateType_Sick );
		} else {
			_Init( SheepStateEnum.SheepStateType_Idle );			
		}		
	}

    /// <summary>
    /// Rebuilds a sheep from the dictionary that Encode produces; keys read with the indexer must
    /// be present, since a missing key makes the Dictionary indexer throw.
    /// </summary>
    public void Init(Dictionary<string, object> sheepInfo)
    {
	    type = ObjectType.Object_Sheep;
		// Mandatory.
	    uid = syUtils.GetAsLong(sheepInfo["uid"]);
        typeID = syUtils.GetAsInt(sheepInfo["typeid"]);
        float pos_x = syUtils.GetAsFloat(sheepInfo["pos_x"]);
        float pos_y = syUtils.GetAsFloat(sheepInfo["pos_y"]);
           
        // Only x and y come from the save; z is left as the prefab placed it.
        Vector3 pos = transform.position;
        pos.x = pos_x;
        pos.y = pos_y;
        transform.position = pos;

        // Optional.
        _name = sheepInfo["name"].ToString();
        facing = (SheepFacing)syUtils.GetAsInt(sheepInfo["facing"]);
        hunger = syUtils.GetAsFloat(sheepInfo["hunger"]);
        tireness = syUtils.GetAsFloat(sheepInfo["tireness"]);
        dirtiness = syUtils.GetAsFloat(sheepInfo["dirtiness"]);
        loneliness = syUtils.GetAsFloat(sheepInfo["loneliness"]);
        wooliness = syUtils.GetAsInt(sheepInfo["wooliness"]);
		_birthTime = syUtils.GetAsLong(sheepInfo["birth_time"]);
        gender = (SheepGender)syUtils.GetAsInt(sheepInfo["gender"]);
        isBaby = syUtils.GetAsBool(sheepInfo["is_baby"]);
        
        // Walking goal.
        _walkingGoal.x = syUtils.GetAsFloat(sheepInfo["walking_goal_x"]);
        _walkingGoal.y = syUtils.GetAsFloat(sheepInfo["walking_goal_y"]);

        isSick = syUtils.GetAsBool(sheepInfo["sick"]);
        isScared = syUtils.GetAsBool(sheepInfo["scared"]);
        isInBuilding = syUtils.GetAsBool(sheepInfo["in_building"]);
        favFoodTypeID = syUtils.GetAsInt(sheepInfo["fav_food"]);
		contestRanking = syUtils.GetAsInt(sheepInfo["ranking"]);
		_sickBeginTimestamp = syUtils.GetAsLong(sheepInfo["sick_timestamp"]);

		// Added later.
		if (sheepInfo.ContainsKey("invincible")) {
			isInvincible = syUtils.GetAsBool(sheepInfo["invincible"]);
		}		
		
		if (sheepInfo.ContainsKey("young")) {
			isForeverYoung = syUtils.GetAsBool(sheepInfo["young"]);
		}		 
        
		if (sheepInfo.ContainsKey("birthdate")) {
			_birthDate = sheepInfo["birthdate"].ToString();
		} else {
			_birthDate = string.Empty;
		}

        if (sheepInfo.ContainsKey("dying"))
        {
            isDying = syUtils.GetAsBool(sheepInfo["dying"]);
        }
        else
        {
            isDying = false;
        }
		
        _goal = SheepGoal.Goal_None;		
		_currentEmo = SheepEmo.SheepEmo_None;
        _woolLastGrownTimestamp = syUtils.GetAsLong(sheepInfo["wool_timestamp"]);
        UInt64 time = Game.Instance.GetAbsoluteMachineTime();
		
		// Clamping to now keeps Tick's absTime - timestamp from wrapping around as an unsigned
		// value when the saved time lies in the future.
		if (_woolLastGrownTimestamp > time) {
			_woolLastGrownTimestamp = time;
		}
		
		if (_sickBeginTimestamp > time) {
			_sickBeginTimestamp = time;
		}
        
		SheepStateEnum state = (SheepStateEnum)syUtils.GetAsInt(sheepInfo["sheep_state"]);
		
		// A uid of 0 is treated as missing and gets a new one from GameManager.
		if (uid == 0)
		{
			uid = GameManager.GenerateUID();			
		}

		_Init( state );
		
		// Runs a second time after _Init so the wool reflects the loaded wooliness and facing once
		// the state is set.
		UpdateWool();
	}
	
	/// <summary>
	/// Writes every field that Init(Dictionary) reads under the same keys; health and wool_quality
	/// are added as derived values that Init does not read back.
	/// </summary>
	public Dictionary<string, object> Encode()
	{
		return new Dictionary<string, object>
        	{
            { "uid", uid },
			{ "typeid", typeID },
            { "facing", (int)facing },
            { "pos_x", transform.position.x },
            { "pos_y", transform.position.y },
            { "name", _name },
            { "hunger", hunger },
            { "tireness", tireness },
            { "dirtiness", dirtiness },
            { "loneliness", loneliness },
            { "health", health },
			{ "wool_quality", woolQuality },
			{ "wooliness", wooliness},
            { "wool_timestamp", _woolLastGrownTimestamp },
			{ "birth_time", _birthTime},
            { "gender", (int)gender },
            { "is_baby", isBaby},
			{ "walking_goal_x", _walkingGoal.x },
			{ "walking_goal_y", _walkingGoal.y },
			{ "sick", isSick },
            { "dying", isDying},
			{ "scared", isScared},
			{ "sheep_state", (int)currentState},	
			{ "in_building", isInBuilding },
			{ "fav_food", favFoodTypeID },		
			{ "ranking", contestRanking },
			{ "invincible", isInvincible },
			{ "young", isForeverYoung },
			{ "sick_timestamp", _sickBeginTimestamp },
			{ "birthdate", _birthDate }			
        	};
	}
	
	// Creates specific sheep instance.
	private void _Init( SheepStateEnum state )
	{
	    // Common setup for both Init paths: baby size and wool, the facing animator, wool,
	    // emoticon, hiding when inside a building, then the starting state.
	    type = ObjectType.Object_Sheep;
	    
	    // Babies start at wool level 2; the scale set here is replaced by UpdateWool, which sets
	    // an absolute 0.8 or 1.0.
	    if (isBaby) {
			wooliness = 2;
			transform.localScale *= kBabyScale;
		}
		
		// The prefab's animator faces left, so only another facing needs the "u" animator and
		// matching shadow sprite; inside this block the prefix is always "u".
		if (facing != SheepFacing.Facing_Left) {
			string dirPrefix = facing == SheepFacing.Facing_Left ? "d" : "u";
			string animName = "Animators/Animator_Sheep01" + dirPrefix;
			RuntimeAnimatorController newAnim = ObjectCache.Instance.LoadAndInstantiate(animName) as RuntimeAnimatorController;
			GetComponent<Animator>().runtimeAnimatorController = newAnim;
			_shadow.GetComponent<SpriteRenderer>().sprite = shadowSprites[(int)facing];	
		}

		UpdateWool();
		ShowEmoticon(_currentEmo);

		// A sheep saved inside a building stays hidden and Tick and FrameUpdate skip it until
		// ExitBuilding.
		if (isInBuilding) {
			gameObject.SetActive(false);
		}
		
		_SetState(state);
	}

	// Use this for initialization
	void Start()
	{
		// Unity calls Start before the first frame, normally after Init has already run on a
		// freshly spawned sheep.
		animator = GetComponent<Animator>();		
		lastPosition = transform.position;		    
		// A sheep given its state by Init (new or loaded) keeps it and its stats.
		if (_stateMachine == null) {
		    _SetState( SheepStateEnum.SheepStateType_Idle );		

			hunger = 0;
			dirtiness = 0;
		}
	}	    
	    
    /// <summary>
    /// Runs the timed rules for one step; nothing here runs while the sheep is inside a building.
    /// </summary>
    public void Tick()
    {
	    if (isInBuilding) {
	    	return;
	    }
	    
		UInt64 absTime = Game.Instance.GetAbsoluteMachineTime();
	    SheepTypeDefinition def = GameManager.Instance.GetSheepDefinition(typeID);
	    	    
	    
	    // Check if its time to die.
	    if (isSick && _sickBeginTimestamp > 0 && absTime - _sickBeginTimestamp > SheepConstants.SHEEP_SICK_DURATION && !isInBuilding && !isInvincible && !GameManager.Instance.isVisiting) {
	    	_sickBeginTimestamp = absTime;
			ToDying();
	    }
	    
	    // Grow wool.
	    UInt64 timeToGrowWool = (UInt64)def.woolGrowRate;
	    if (_woolLastGrownTimestamp + timeToGrowWool <= absTime && !isBaby && wooliness != kMaxWoolLevels) {
			
			int currTickDiff = (int)(absTime - _woolLastGrownTimestamp);			
			int timesGrown = currTickDiff / (int)timeToGrowWool;

	    	GrowWool(timesGrown);
	    	_woolLastGrownTimestamp = absTime;
	    }
	    
	    // Check if I grow up.
	    if (isBaby) {
	    	bool isVisiting = GameManager.Instance.isVisiting;
	    	UInt64 babyDuration = def.babyDuration;
	    	if (absTime > _birthTime + babyDuration && !isVisiting && !isForeverYoung) {
	    		GrowUp();
				string msg = _name + " is all grown up!";
				HUD.Instance.DisplayMessage(msg);
	    	}
	    }
	    
	    // Get dirty when its raining
	    if (Weather.Instance.IsRaining()) {
	    	IncreaseDirtiness(0.5f);
	    }
	    
	    // Become sick if low on health.
	    if (!isSick && health < 10) {
	    	bool becomeSick = UnityEngine.Random.Range(1, 10) == 1;
	    	if (becomeSick) {
	    		BecomeSick();
	    	}
	    }
	    
	    // State logic runs after the stat changes above, so states see this Tick's values.
	    if (_stateMachine != null) {
	    	_stateMachine.Update();
	    }

        // Check if there will be any wolves.
	    List<GameObject> wolves = Game.Instance._wolves;
        // A scared sheep is checked too once the last wolf is gone, so it calms down.
        if (wolves.Count > 0 || isScared)
        {
            // Any wolf closer than 1000 units scares the sheep; sick or dying sheep keep their own
            // emoticon and are not marked scared.
            Vector2 sheepPos = new Vector2(transform.position.x, transform.position.y);
			bool shouldScare = false;            
            foreach (GameObject wolf in wolves)
            {
                float dist = Vector2.Distance(sheepPos, new Vector2(wolf.transform.position.x, wolf.transform.position.y));
                if (dist < 1000.0f)
                {
                    shouldScare = true;
                    break;
                }
            }
            
			if (shouldScare && !isSick && !isDying) {
                isScared = true;
                ShowEmoticon(SheepEmo.SheepEmo_Scared);
			} else if (!shouldScare && isScared ) {
                // Hiding the scared icon first and then reshowing sick or dying restores the icon
                // that fear replaced; if both flags are set, dying is shown last and stays.
                isScared = false;
                ShowEmoticon(SheepEmo.SheepEmo_None);

                // Get back the previous emoticons.
                if (isSick)
                {
                    ShowEmoticon(SheepEmo.SheepEmo_Sick);
                }

                if (isDying)
                {
                    ShowEmoticon(SheepEmo.SheepEmo_Dying);
                }
            }
        }
	}

	/// <summary>
	/// Called every frame to move the sheep and keep its draw order; it is skipped while the sheep
	/// is in a building.
	/// </summary>
	public void FrameUpdate()
	{
	    if (isInBuilding) {
	    	return;
	    }	    	

		// Check if we should make the last step.
		Vector2 currPos = new Vector2(transform.position.x, transform.position.y);
		float nextStepDist = velocity.magnitude * Time.deltaTime;
		float currGoalDist = Vector3.Distance(currPos, _walkingGoal);
		
		// Make the last step and stop.
		if (nextStepDist > currGoalDist) {
			Vector3 pos = transform.position;
			pos.x = _walkingGoal.x;
			pos.y = _walkingGoal.y;
			transform.position = pos;
			Tick();
		}

		//
		// Regular movement.
		//
		transform.position += velocity * Time.deltaTime;

		// Sorting by negated screen y draws lower sheep in front, e.g. screen y 100 gives order
		// -100, which draws over a sheep at y 300 with order -300.
		int sortingOrder = (int)Camera.main.WorldToScreenPoint(transform.position).y * -1;
		GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;

		SpriteRenderer[] childRenderers = GetComponentsInChildren<SpriteRenderer>();
		
		// Children (wool, shadow, emoticon, glow) take the same order so they stay stacked with
		// their own sheep.
		foreach (SpriteRenderer r in childRenderers) {
			r.sortingOrder = sortingOrder;
		}
	}
	
	/// <summary>
	/// Moves hunger by 0.1 per call: down while eating, up while walking, otherwise unchanged, then
	/// clamps to 0..100.
	/// </summary>
	public void UpdateSheepStates()
	{
	    if (currentState == SheepStateEnum.SheepStateType_Eating)
	    {            
	        hunger -= 0.1f;
	    }
	    if (currentState == SheepStateEnum.SheepStateType_Walking)
	    {            
	        hunger += 0.1f;
	    }
	    hunger = Mathf.Clamp(hunger, 0, kMaxHunger);
	}

    /// <summary>
    /// Reloads the wool animator for the current level and facing, resets the scale, applies the
    /// type's wool colour or pattern material and the gold or silver glow, then forces the anim
    /// state back onto the new controllers.
    /// </summary>
    public void UpdateWool()
    {
	    // Clamping first keeps the animator name within Animator_Wool01 to Animator_Wool05; a
	    // level of 0 from Shave is raised to 1 here.
	    wooliness = Mathf.Clamp(wooliness, 1, kMaxWoolLevels);
		string dirPrefix = facing == SheepFacing.Facing_Left ? "d" : "u";
		string animName = "Animators/Animator_Wool0" + wooliness + dirPrefix;
		RuntimeAnimatorController newAnim = Instantiate(ObjectCache.Instance.Load(animName)) as RuntimeAnimatorController;
		_wool.GetComponent<Animator>().runtimeAnimatorController = newAnim;
		woolAnimator = _wool.GetComponent<Animator>();

		if (null == animator) {
	    	animator = GetComponent<Animator>();
		}
        
		if (isBaby)
        {
            transform.localScale = new Vector3(kBabyScale, kBabyScale, kBabyScale);
        }
        else
        {
            transform.localScale = new Vector3(kDefault_Scale, kDefault_Scale, kDefault_Scale);
        }

    	SheepTypeDefinition def = GameManager.Instance.GetSheepDefinition(typeID);

		Color c = def.woolColor;
        _wool.GetComponent<SpriteRenderer>().material.color = c;
        
        // Custom Materials.
		if (def.patternName != null && def.patternName.Length > 0) {
			string patternPath = "Materials/custom-" + Path.GetFileNameWithoutExtension(def.patternName);
			Material material = ObjectCache.Instance.LoadAndInstantiate(patternPath) as Material;
            
			if (null != material) {
				_wool.GetComponent<SpriteRenderer>().material = material;
			}
        }	   
        	        
		if (IsGoldSheep || IsSilverSheep) {
			_glow.SetActive(true);
			
			if (IsGoldSheep) {
				// Gold sheep tint the glow with their wool colour at alpha 80/255; silver sheep
				// show the glow without a tint change.
				c.a = 80.0f / 255.0f;
				_glow.GetComponent<SpriteRenderer>().material.SetColor("_TintColor", c);
			}
		}
        
        // A newly assigned controller starts from its default parameters, so the current anim
        // state is pushed again with force.
        ChangeAnimState(currentAnimState, true);
    }

    /// <summary>
    /// True only while the Sad emoticon is the last emoticon shown; it is not computed from
    /// loneliness.
    /// </summary>
    public bool isLonely
    {
        get { return _currentEmo == SheepEmo.SheepEmo_Sad; }
    }
    
    // Sets the proper state.
    private void _SetState(SheepStateEnum state)
    {
	    // Called by both Init paths, by Start when neither ran, and on every state change; it
	    // records currentState so Encode saves it.
	    if (_stateMachine == null) {
	    	_stateMachine = new StateMachine<Sheep>(this);
	    }
		
		currentState = state;
		
	    // States with no case here still set currentState but leave the machine's current state
	    // unchanged.
	    switch (state)
	    {
             case SheepStateEnum.SheepStateType_Eating:
	             _stateMachine.ChangeState(SheepState.Eating.Instance());
	             break;
             case SheepStateEnum.SheepStateType_Sleeping:
	             _stateMachine.ChangeState(SheepState.Sleeping.Instance());
	             break;
             case SheepStateEnum.SheepStateType_GroupTogether:
	             _stateMachine.ChangeState(SheepState.GroupTogether.Instance());
	             break;
             case SheepStateEnum.SheepStateType_Lying:
	             _stateMachine.ChangeState(SheepState.Lying.Instance());
	             break;
             case SheepStateEnum.SheepStateType_Walking:
	             _stateMachine.ChangeState(SheepState.Walking.Instance());
	             break;
             case SheepStateEnum.SheepStateType_LookForFood:
	             _stateMachine.ChangeState(SheepState.LookForFood.Instance());
	             break;
             case SheepStateEnum.SheepStateType_Arrive:
	             _stateMachine.ChangeState(SheepState.Arrive.Instance());
	             break;
             case SheepStateEnum.SheepStateType_LookForBell:
	             _stateMachine.ChangeState(SheepState.LookForBell.Instance());
	             break;
            case SheepStateEnum.SheepStateType_Sick:
                _stateMachine.ChangeState(SheepState.Sick.Instance());
                break;
            case SheepStateEnum.SheepStateType_Dying:
                _stateMachine.ChangeState(SheepState.Dying.Instance());
                break;
            case SheepStateEnum.SheepStateType_Pickup:
	             _stateMachine.ChangeState(SheepState.PickUp.Instance());
	             break;
            case SheepStateEnum.SheepStateType_Idle:
	             _stateMachine.ChangeState(SheepState.Idle.Instance());
	             break;			 
	    }	    
	}

    public StateMachine<Sheep> GetFSM()
    {
	    return _stateMachine;
	}
    	
	/// <summary>
	/// Shows the icon for emo and starts a 10-second hide timer; Sick and Dying stay up until
	/// replaced.
	/// </summary>
	public void ShowEmoticon(SheepEmo emo) {

		// The same emo still on screen is left as it is; None always hides the icon.
		if (emo != SheepEmo.SheepEmo_None && emo == _currentEmo && _emoticon.activeSelf) {
			return;
		}
		_emoticon.SetActive(true);
		

        if (emo != SheepEmo.SheepEmo_None)
        {			
            _currentEmo = emo;
            
			Color c = _emoticon.GetComponent<SpriteRenderer>().color;
			c.a = 255;
			_emoticon.GetComponent<SpriteRenderer>().color = c;
            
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
            
            // The sleep prefab replaces the emoticon object itself, so _emoticon points to the new
            // instance from here on and keeps the old transform's place, scale and rotation.
            if (emo == SheepEmo.SheepEmo_Sleepy) {
            	// Sleepy emo has a animator, because the Zzzs N Bubbles are floating up.
		        Transform _tf = _emoticon.transform;
		        Destroy(_emoticon);
		        GameObject sleepIconPrefab = ObjectCache.Instance.LoadAndInstantiate("Prefabs/SleepIconPrefab") as GameObject;
		        _emoticon = sleepIconPrefab;
		        _emoticon.SetActive(true);
				_emoticon.transform.parent = gameObject.transform;
		        _emoticon.transform.position = _tf.position;
		        _emoticon.transform.localScale = _tf.localScale;
		        _emoticon.transform.rotation = _tf.rotation;
            } else {
				// An Animator left from the sleep prefab would override the sprite, so it is
				// removed before a still icon is set.
				if (_emoticon.GetComponent<Animator>() != null) {
					Destroy(_emoticon.GetComponent<Animator>());
				}
				
				Sprite emoSprite = ObjectCache.Instance.Load("Textures/" + emoName, typeof(Sprite)) as Sprite;
        		_emoticon.GetComponent<SpriteRenderer>().sprite = emoSprite;
			}

			// Stopping the pending timer first makes the new icon get a full 10 seconds instead of
			// being hidden by an older timer.
			StopCoroutine("CheckTimeToFadeEmoticon");
			
			if (emo != SheepEmo.SheepEmo_Sick && emo != SheepEmo.SheepEmo_Dying) {
				StartCoroutine("CheckTimeToFadeEmoticon");
			}
        } else {
			_emoticon.SetActive(false);        	
        }
    }
    
    IEnumerator CheckTimeToFadeEmoticon()
    {
		yield return new WaitForSeconds(10f);
        _emoticon.SetActive(false);
    }

    
    IEnumerator FadeOutEmoticon()
    {
	    SpriteRenderer renderer = _emoticon.GetComponent<SpriteRenderer>();
	    if (renderer.color.a > 0.0f) {
		    Color c = renderer.color;
			c.a -= 5;
			renderer.color = c;
			yield return new WaitForSeconds(0.1f);
		}
    }
    
    /// <summary>
    /// Clears sickness or dying and returns to Idle with tireness 50 and hunger 70, which gives
    /// health (200 - 70 - 50) / 200 * 100 = 40; the Happy icon shows even for a healthy sheep.
    /// </summary>
    public void Cure() {
	    
		if (isSick || isDying) {	    
		    isSick = false;
		    isDying = false;
		    tireness = 50;
		    hunger = 70;
		    _sickBeginTimestamp = 0;
	        _SetState( SheepStateEnum.SheepStateType_Idle );
		}
	    ShowEmoticon(SheepEmo.SheepEmo_Happy);
	}
	
	/// <summary>
	/// Cures if needed, zeroes three needs, refreshes the wool colour and makes the sheep
	/// invincible, which Tick checks before turning it to dying.
	/// </summary>
	public void UseElixir() {
        if (isSick || isDying)
        {
            Cure();
        }
        
	    hunger = 0;
	    tireness = 0;
        dirtiness = 0;

		UpdateWool();
		isInvincible = true;
	}
	
	public void UsePerfume() {
	    dirtiness = 0;
	    tireness = 0;
	}
	
	/// <summary>
	/// Babies grow up at once, which also fills their wool to the maximum.
	/// </summary>
	public void UseSteroids() {
		if (isBaby) {
	    	GrowUp();
	    }
	    hunger = 0;
	    tireness = 0;
        dirtiness = 0; 
	}
	
	public void UseYouthPotion() {
		isForeverYoung = true;
	}
	
	/// <summary>
	/// Ends babyhood with full wool and normal scale; Tick calls this when babyDuration runs out.
	/// </summary>
	public void GrowUp() {
        transform.localScale = new Vector3(kDefault_Scale, kDefault_Scale, kDefault_Scale);
		isBaby = false;
		wooliness = kMaxWoolLevels;
		ShowEmoticon(SheepEmo.SheepEmo_Happy);		
		UpdateWool();
	}
    
	/// <summary>
	/// Adds amount levels up to 5, reloads the body animator and shadow for the facing, then
	/// rebuilds the wool through UpdateWool.
	/// </summary>
	public void GrowWool(int amount)
	{
	   	if (wooliness == kMaxWoolLevels) {
			return;
		}
		
		wooliness += amount;
		wooliness = Mathf.Clamp(wooliness, 0, kMaxWoolLevels);
		string dirPrefix = facing == SheepFacing.Facing_Left ? "d" : "u";
		string animName = "Animators/Animator_Sheep01" + dirPrefix;
		RuntimeAnimatorController newAnim = ObjectCache.Instance.LoadAndInstantiate(animName) as RuntimeAnimatorController;
		GetComponent<Animator>().runtimeAnimatorController = newAnim;
		
		_shadow.GetComponent<SpriteRenderer>().sprite = shadowSprites[(int)facing];	

		UpdateWool();
	}    
    
    /// <summary>
    /// Predicts when wool reaches level 5, e.g. level 2 with rate 3600 gives last growth time + 3 *
    /// 3600; returns 0 for full wool or a baby.
    /// </summary>
    public UInt64 GetWoolHarvestTime()
    {
	    if (wooliness != kMaxWoolLevels && !isBaby) {
	    	SheepTypeDefinition def = GameManager.Instance.GetSheepDefinition(typeID);
		    int timesToWool = kMaxWoolLevels - wooliness;		    		    		    
		    int _woolGrowRate = def.woolGrowRate;
		    return _woolLastGrownTimestamp + ((UInt64)_woolGrowRate * (UInt64)timesToWool);
		}
		return 0;
    }
    
    private static Vector4 GetWoolColorForTypeID(int typeID)
    {
	    // Ids of 0 or below give white without looking up a definition.
	    if (typeID <= 0) {
		    return Vector4.one;
		}

		SheepTypeDefinition def = GameManager.Instance.GetSheepDefinition(typeID);
		return def.woolColor;
    }

	// Shave this sheep into nothing, cleans it up too.
	public void Shave()
	{
	    // Resets wool to 0 and dirtiness, then restarts the wool timer at now so Tick counts
	    // regrowth from the shave.
	    if (wooliness == 0) {
	    	return;
	    }
	    wooliness = 0;
	    dirtiness = 0;
		if (!isSick) {
	    	ShowEmoticon(SheepEmo.SheepEmo_Happy);
		}

		UpdateWool();
		_woolLastGrownTimestamp = Game.Instance.GetAbsoluteMachineTime();
	}
	
	/// <summary>
	/// Half the type's cash cost, plus 20 percent for a baby, minus up to half for dirt, e.g. cost
	/// 200 gives 100, a baby gives 120 and dirtiness 50 gives 120 - 60 * 0.5 = 90.
	/// </summary>
	public int GetValue()
	{
	    SheepTypeDefinition def = GameManager.Instance.GetSheepDefinition(typeID);
		float baseVal = def.costInCash / 2f;
		if (isBaby) {
			baseVal = baseVal * 1.2f;
		}
	    baseVal = baseVal - ((baseVal/2) * (dirtiness/100));
		
		return (int)baseVal;
	}

	public int GetLifeExpectancy()
	{
	    SheepTypeDefinition def = GameManager.Instance.GetSheepDefinition(typeID);
		return def.lifeExpectancy;
	}

	public void StopWalking()
	{
	    velocity = new Vector2(0.0f, 0.0f);
	}
	
	/// <summary>
	/// Adults get a birth time between 365 and 730 days before now, kept in seconds since DateTime
	/// ticks are 100 ns; babies keep the birth time set in Init, and both get today's date text.
	/// </summary>
	public void InitBirthDate() {

		DateTime now = DateTime.Now;

		if (!isBaby) {
			int fromYearsSecs = 31536000;
			int toYearsSecs = fromYearsSecs * 2;
			int randSecs = UnityEngine.Random.Range(fromYearsSecs, toYearsSecs);
			TimeSpan d = new TimeSpan (0, 0, randSecs);
			_birthTime = (UInt64)now.Add(-d).Ticks / 10000000;
		}
		
		_birthDate = now.ToString("MM-dd-yyyy");
	}

	/// <summary>
	/// Maps a sheep type to the item id its wool yields; types 14 to 18 choose between two items
	/// and any id not listed gives 1.
	/// </summary>
	public static int GetWoolItemForSheepTypeID(int typeID)
	{
	    switch (typeID)
	    {
	        case 1:
	            return 1;
	        case 2:
	            return 54;
	        case 3:
	            return 55;
	        case 4:
	            return 78;
	        case 5:
	            return 79;
	        case 6:
	            return 80;
	        case 7:
	            return 81;
	        case 8:
	            return 82;
	        case 9:
	            return 83;
	        case 10:
	            return 84;
	        case 11:
	            return 86;
	        case 12:
	            return 85;
	        case 13:
                return 82;
	        case 14:
                // The random cases pick their first item on 1 of 3 rolls.
                return UnityEngine.Random.Range(0, 3) == 1 ? 78 : 81;
	        case 15:
                return UnityEngine.Random.Range(0, 3) == 1 ? 55 : 79;
	        case 16:
                return UnityEngine.Random.Range(0, 3) == 1 ? 81 : 80;
	        case 17:
                return UnityEngine.Random.Range(0, 3) == 1 ? 78 : 81;
	        case 18:
                return UnityEngine.Random.Range(0, 3) == 1 ? 1 : 78;
	        default:
	            return 1;
	    }
	}

	/// <summary>
	/// Height by which a dragged sheep floats above the pointer; Drop lowers it by the same amount
	/// before looking for a building.
	/// </summary>
	private static float kHoverOffset = 50.0f;
    /// <summary>
    /// Marks the sheep sick, starts the sickness clock that Tick compares with SHEEP_SICK_DURATION,
    /// enters the Sick state and schedules a notification from the sick timestamp.
    /// </summary>
    public void BecomeSick()
    {
		isSick = true;

		_sickBeginTimestamp = Game.Instance.GetAbsoluteMachineTime();
        _SetState( SheepStateEnum.SheepStateType_Sick );

		string pronoun = gender == SheepGender.Gender_Female ? "her" : "him";
		string msg = _name + " is sick and close to death! Come back and save " + pronoun;		
		
		UInt64 timeFromNow = 603000;
		GameManager.ScheduleNotification(msg, timeFromNow, _sickBeginTimestamp, "25_sheepSad_01");
    }
    
    /// <summary>
    /// The flags change after _SetState, so the Dying state's entry code still sees isDying as it
    /// was before.
    /// </summary>
    public void ToDying()
    {
        _SetState(SheepStateEnum.SheepStateType_Dying);
        isDying = true;
        isSick = false;
    }

    public void Resurrect()
    {
        isDying = false;
        isSick = false;
        _SetState(SheepStateEnum.SheepStateType_Idle);
    }
    /// <summary>
    /// A sick sheep never drops below 50 tireness, which keeps its health at 75 or lower.
    /// </summary>
    public void IncreaseTireness(float value)
    {
    	if (isSick) {
        	tireness = Mathf.Clamp(tireness + value, 50, kMaxTireness);
    	} else {
        	tireness = Mathf.Clamp(tireness + value, 0, kMaxTireness);
        }
    }
    
    public void IncreaseHunger(float val)
    {
        hunger = Mathf.Clamp(hunger + val, 0, kMaxHunger);
    }
    
    public void IncreaseDirtiness(float val)
    {
        dirtiness = Mathf.Clamp(dirtiness + val, 0, kMaxDirtiness);
    }
    
    public void IncreaseLoneliness(float val)
    {
        loneliness = Mathf.Clamp(loneliness + val, 0, kMaxLoneliness);
    }

	/// <summary>
	/// Pushes dirtiness and tireness to 100 and adds 50 hunger, plays a random attacked sound when
	/// audio is on, then makes the sheep sick.
	/// </summary>
	public void Attacked() {
		IncreaseDirtiness(100);
		IncreaseTireness(100);
		IncreaseHunger(50);
		
		if (AudioManager.GetInstance().isEnabled) {
			// Range(0, Length) never picks past the last clip.
			int sound = UnityEngine.Random.Range(0, sheepAttackedSounds.Length);
			GetComponent<AudioSource>().clip = sheepAttackedSounds[sound];
			GetComponent<AudioSource>().Play();
		}
		
		ShowEmoticon(SheepEmo.SheepEmo_Sick);
		BecomeSick();
	}

	/// <summary>
	/// Hiding the object stops Unity from calling Start, mouse events and coroutines on it, and the
	/// isInBuilding flag makes Tick and FrameUpdate return early.
	/// </summary>
	public void EnterBuilding() {

		isInBuilding = true;		
        gameObject.SetActive(false);
        
    }
	
	public void ExitBuilding() {
	    gameObject.SetActive(true);
		isInBuilding = false;
	}
	
	/// <summary>
	/// Enters the Pickup state, moves the sheep and its children to the "dragging" sorting layer so
	/// they draw above the world, and plays a random bleat when audio is on.
	/// </summary>
	public void Pickup() {
		
		_isBeingDragged = true;		
		_SetState(SheepStateEnum.SheepStateType_Pickup);
		GetComponent<SpriteRenderer>().sortingLayerName = "dragging";
		SpriteRenderer[] childRenderers = GetComponentsInChildren<SpriteRenderer>();
			
		foreach (SpriteRenderer r in childRenderers) {
			r.sortingLayerName = "dragging";
		}
		
		// Range(0, 4) gives 0..3, so each sound array needs at least four clips.
		int choice = UnityEngine.Random.Range(0, 4);
		AudioClip sound;

		if (isBaby) {
			sound = lambSheepSounds[choice];
		} else {
			sound = adultSheepSounds[choice];
		}

		if (AudioManager.GetInstance().isEnabled) {
			GetComponent<AudioSource>().clip = sound;
			GetComponent<AudioSource>().Play();		
		}
	}
	
	/// <summary>
	/// Returns the sheep to the "world" layer, lets the player save a dying sheep or else goes
	/// Idle, then places it in the building under it or back into the pathing grid.
	/// </summary>
	public void Drop() {
		_isBeingDragged = false;
		GetComponent<SpriteRenderer>().sortingLayerName = "world";
		SpriteRenderer[] childRenderers = GetComponentsInChildren<SpriteRenderer>();
		
		foreach (SpriteRenderer r in childRenderers) {
			r.sortingLayerName = "world";
		}
		
		if (isDying)
        {
            WarnBeforeDying();
            
        }
        else
        {
		    _SetState(SheepStateEnum.SheepStateType_Idle);		    
		}

	    // Undoes the hover offset from OnMouseDrag so the building test uses the sheep's feet, not
	    // the pointer position.
	    Vector3 pos = transform.position;
	    pos.y -= kHoverOffset;
	    transform.position = pos;
	    GameEntity buildingAtPos = Game.Instance.FindObjectAt(transform.position, (uint)GameEntity.ObjectFlag.ObjectFlag_Building);
	    
	    if (buildingAtPos != null) {
	    	// Building type 40 takes the sheep through ShearBuilding, 43 through BathBuilding, 1
	    	// through BarnBuilding and 45 through NurseryBuilding; any other building, or none,
	    	// puts it back into the pathing grid.
	    	if (buildingAtPos.typeID == 40) {
				buildingAtPos.GetComponent<ShearBuilding>().AddSheep(this);
		    } else if (buildingAtPos.typeID == 43) {
				buildingAtPos.GetComponent<BathBuilding>().AddSheep(this);
	    	} else if (buildingAtPos.typeID == 1) {
				buildingAtPos.GetComponent<BarnBuilding>().AddSheep(this);
	    	} else if (buildingAtPos.typeID == 45) {
				buildingAtPos.GetComponent<NurseryBuilding>().AddSheep(this);
		    } else {
			    SPathing pathing = Grass.Instance.pathing;
			    pathing.InsertSheep(gameObject, new Vector2(transform.position.x, transform.position.y));
		    }		    
		} else {
		    SPathing pathing = Grass.Instance.pathing;
		    pathing.InsertSheep(gameObject, new Vector2(transform.position.x, transform.position.y));
		}
		
		if (OnDropSheep != null) {
			OnDropSheep();
		}
	}

    /// <summary>
    /// Asks whether to spend an Elixir; with one owned it is used, sold from the inventory and the
    /// game saved; without one a second dialog offers to buy one for crystals; cancelling either
    /// dialog kills the sheep.
    /// </summary>
    public void WarnBeforeDying()
    {
		string pronoun = gender == SheepGender.Gender_Female ? "her" : "him";
		string msg = _name + " is close to death from being sick for 7 days! Use 1 Elixir of Life to save " + pronoun + "?";
		GameManager.ShowCustomMessage(msg, () => {
			
			Item elixirItem = Game.Instance.FindElixir();
			if (elixirItem != null)
			{
				UseElixir();
				elixirItem.Use ();
				AudioManager.GetInstance().PlaySound("17_droppedSpecial");

                Game.Instance.SellItem( elixirItem, false);
				GameManager.Instance.SaveGame();
			}
			else
			{
				// Item definition 10 supplies the crystal price shown and spent.
				Dictionary<string, object> elixirInfo = GameManager.Instance.GetItemDefinition(10);
	    		int costInFavors = syUtils.GetAsInt(elixirInfo["crystals"]);
	    		string message = "You don't have any Elixir, buy one for " + costInFavors + " crystals?";
				GameManager.ShowCustomMessage(message, () => 
		    	{	
					// The elixir is applied only in the success callback of SpendCrystals; the
					// failure callback is null.
					NetworkManager.Instance.SpendCrystals(costInFavors, () =>
			    	{
						// On Buy - Use it!
						UseElixir();
						GameManager.Instance.SaveGame();		    	
						AudioManager.GetInstance().PlaySound("17_droppedSpecial");
					}, null);
				}, () => {
					// On Cancel.
					Die();
				});
			}
		}, () => {
			// On Cancel.
			Die();							
		});
    }
    
    /// <summary>
    /// Only a sheep that Game actually removes gets the sad sound, message and destruction, so a
    /// second call on a sheep already removed does nothing.
    /// </summary>
    public void Die()
    {
		if (Game.Instance.RemoveSheep(this))
        {            
            AudioManager.GetInstance().PlaySound("25_sheepSad_02");           
			string msg = _name + " has died! You should take better care of your sheep :(";
		    HUD.Instance.DisplayMessage(msg);
            Destroy(gameObject);
		}            
    }
		
	/// <summary>
	/// Runs while the mouse is held on the sheep; pointers over UI, visiting mode and other HUD
	/// modes are ignored.
	/// </summary>
	private void OnMouseDrag()
	{
	    if (EventSystem.current.IsPointerOverGameObject() || GameManager.Instance.isVisiting) {
	        return;
	    }
	    
	    if (HUD.Instance.interactionMode != HUD.InteractionMode.Mode_Normal && 
	    	HUD.Instance.interactionMode != HUD.InteractionMode.Mode_DraggingSheep) {
			return;
		}
		
		// The shared timer adds frame time, so a short press never reaches 0.2 seconds and
		// OnMouseUp treats it as a click.
		timer += Time.deltaTime;
		
		if (timer > 0.2f) {
		
			if (OnDragSheep != null) {
				OnDragSheep();
			}
			
			if (!_isBeingDragged) {
				// First time.
				Pickup();
			}
			
			// Pausing camera movement keeps the drag from also panning the view; OnMouseUp
			// unpauses it.
			Camera.main.gameObject.GetComponent<CameraMovement>().pause = true;
			
			Vector3 screenPoint = Input.mousePosition;
	        // Using the camera's negated z as the depth projects the pointer onto the z = 0 plane,
	        // assuming the camera sits on the negative z side.
	        screenPoint.z = -Camera.main.gameObject.transform.position.z;
	        Vector3 worldPoint = Camera.main.ScreenToWorldPoint(screenPoint);
	        
	        Vector3 pos = gameObject.transform.position;
	        Vector3 newPos = new Vector3(worldPoint.x, worldPoint.y + kHoverOffset, pos.z);
	        gameObject.transform.position = newPos;
        }
    }
    
    /// <summary>
    /// Ends a drag with Drop, or opens the sheep's info box for a plain click in normal mode.
    /// </summary>
    private void OnMouseUp()
    {
	    if (EventSystem.current.IsPointerOverGameObject() || GameManager.Instance.isVisiting) {
	        return;
	    }
	    
	    timer = 0.0f;
	    
	    if (_isBeingDragged)
	    {
	        Camera.main.gameObject.GetComponent<CameraMovement>().pause = false;
	        
	        Drop();
    	} else if (HUD.Instance.interactionMode == HUD.InteractionMode.Mode_Normal) {
	    	HUD.Instance.ShowInfoBoxForSheep(this);
    	}
	}
    
    public void TestAnimState(int sheepState) {
	    ChangeAnimState((SheepAnimState)sheepState, true);
	}

	/// <summary>
	/// Sets every anim bool on the body and wool animators so at most one is true, and sets the
	/// shadow's local y to -5.5, or -2.0 when lying or sleeping.
	/// </summary>
	public void ChangeAnimState( SheepAnimState state, bool force = false )
	{	    	    
	    if (null == animator) {
	    	animator = GetComponent<Animator>();
	    }
	    
		// Skipping an unchanged state avoids resetting the animators; force is used after a
		// controller swap, which starts from defaults.
		if (currentAnimState != state || force) {
			
			currentAnimState = state;
            Vector3 g = _shadow.transform.localPosition;
            g.y = -5.5f;

			animator.SetBool("isWalking", state == SheepAnimState.SheepState_Walking);
			if (null != woolAnimator) {
				woolAnimator.SetBool("isWalking", state == SheepAnimState.SheepState_Walking);
			}
			
			animator.SetBool("isRunning", state == SheepAnimState.SheepState_Running);
			if (null != woolAnimator) {
				woolAnimator.SetBool("isRunning", state == SheepAnimState.SheepState_Running);
			}
			
			
			animator.SetBool("isLying", state == SheepAnimState.SheepState_Lie);	
			if (null != woolAnimator) {		
				woolAnimator.SetBool("isLying", state == SheepAnimState.SheepState_Lie);				
			}
			
			animator.SetBool("isEating", state == SheepAnimState.SheepState_Grazing);
			if (null != woolAnimator) {
				woolAnimator.SetBool("isEating", state == SheepAnimState.SheepState_Grazing);					
			}
			
			
			animator.SetBool("isSleepA", state == SheepAnimState.SheepState_Sleep1);
			if (null != woolAnimator) {	
				woolAnimator.SetBool("isSleepA", state == SheepAnimState.SheepState_Sleep1);
			}
			
			animator.SetBool("isSleepB", state == SheepAnimState.SheepState_Sleep2);
			if (null != woolAnimator) {
				woolAnimator.SetBool("isSleepB", state == SheepAnimState.SheepState_Sleep2);
			}
			
			if (state == SheepAnimState.SheepState_Lie || state == SheepAnimState.SheepState_Sleep1 || state == SheepAnimState.SheepState_Sleep2) {
				g.y = -2.0f;
			}
			
			_shadow.transform.localPosition = g;
        }
	}
		
	/// <summary>
	/// The look trigger fires only while the sheep stands still; the wool animator gets the same
	/// trigger so both play together.
	/// </summary>
	public void Look()
	{
	    if (velocity.magnitude > 0.0f)
	    {
	        return;
	    }
		animator.SetTrigger("look");
		if (null != woolAnimator) {
			woolAnimator.SetTrigger("look");
		}
	}
	
	public void ShakeHead()
	{
		if (velocity.magnitude > 0.0f)
		{
			return;
		}
		animator.SetTrigger("shake");
		if (null != woolAnimator) {
			woolAnimator.SetTrigger("shake");
		}
	}

	public void Jump()
	{
		animator.SetTrigger("jump");
		if (null != woolAnimator) {
			woolAnimator.SetTrigger("jump");
		}
	}

	public void SetNavPath( List<NavGraphNode> path )
	{
		_navPath = path;
	}
	
	public List<NavGraphNode> GetNavPath()
	{
	    return _navPath;
	}
	
	/// <summary>
	/// Toggles between the two facings and reloads the animators for the new one.
	/// </summary>
	public void FlipFacing()
	{
		facing = facing == SheepFacing.Facing_Left ? SheepFacing.Facing_Right : SheepFacing.Facing_Left;
		UpdateFacing();
	}
	
	/// <summary>
	/// Swaps both controllers to the facing's variant ("d" for left, "u" for right), forces the
	/// anim state onto them and picks the shadow sprite by the facing's enum value.
	/// </summary>
	public void UpdateFacing() 
	{
		
		string dirPrefix = facing == SheepFacing.Facing_Left ? "d" : "u";

		string animName1 = "Animators/Animator_Wool0" + wooliness + dirPrefix;		
		RuntimeAnimatorController newAnim1 = ObjectCache.Instance.LoadAndInstantiate(animName1) as RuntimeAnimatorController;
		_wool.GetComponent<Animator>().runtimeAnimatorController = newAnim1;
		
		string animName2 = "Animators/Animator_Sheep01" + dirPrefix;
		RuntimeAnimatorController newAnim2 = ObjectCache.Instance.LoadAndInstantiate(animName2) as RuntimeAnimatorController;
		GetComponent<Animator>().runtimeAnimatorController = newAnim2;
		
		ChangeAnimState(currentAnimState, true);
		
		_shadow.GetComponent<SpriteRenderer>().sprite = shadowSprites[(int)facing];	
	}
	
	/// <summary>
	/// Sets velocity at 30 units per second when running or 20 when walking, along direction, which
	/// is expected to be normalized; chooses facing and sprite flip from the direction's quadrant
	/// and stores goal for FrameUpdate.
	/// </summary>
	public void StartWalking(Vector3 direction, Vector3 goal, bool isRunning) {
		
		if (isRunning) {
			velocity = direction * 30.0f;
		} else {		
			velocity = direction * 20.0f;
		}
	
		SheepFacing lastFacing = facing;
		
		SpriteRenderer _sr = GetComponent<SpriteRenderer>();
		SpriteRenderer _wr = null;
		SpriteRenderer _shadowsr = _shadow.GetComponent<SpriteRenderer>();
		
		if (null != _wool) {
			_wr = _wool.GetComponent<SpriteRenderer>();
		}
		
		// Face left.
		if (direction.x <= 0.0f && direction.y <= 0.0f) {
			facing = SheepFacing.Facing_Left;
			_sr.flipX = false;
			_shadowsr.flipX = false;

			if (null != _wr) {
				_wr.flipX = false;
			}
		}
		// Face right.
		else if (direction.x <= 0.0f && direction.y > 0.0f)
		{
			facing = SheepFacing.Facing_Right;
			_sr.flipX = false;
			_shadowsr.flipX = false;
            
			if (null != _wr) {
				_wr.flipX = false;
			}
		}
		// Face right, flipped.
		else if (direction.x >= 0.0f && direction.y >= 0.0f)
		{
			facing = SheepFacing.Facing_Right;
			_sr.flipX = true;
			_shadowsr.flipX = true;
            
			if (null != _wr) {
				_wr.flipX = true;
			}
		}
		// Face left, flipped.
		else if (direction.x >= 0.0f && direction.y <= 0.0f)
		{
			facing = SheepFacing.Facing_Left;
			_sr.flipX = true;
			_shadowsr.flipX = true;
            
			if (null != _wr) {
				_wr.flipX = true;
			}
		}
	    
	    	    
	    ChangeAnimState(isRunning ? SheepAnimState.SheepState_Running : SheepAnimState.SheepState_Walking);
	    
	    // Controllers are reloaded only when the facing really changed, since UpdateFacing
	    // instantiates new ones.
	    if (facing != lastFacing) {   	
			UpdateFacing();
		} 

		// The goal keeps the sheep's current z so the 2D distance check in FrameUpdate is not
		// skewed.
		_walkingGoal = new Vector3(goal.x, goal.y, transform.position.z);
	}

    public void SetGuardian(Dog guard)
    {
        isBeingGuarded = true;
        guardian = guard.gameObject;
    }

    public void RemoveGuardian()
    {
        isBeingGuarded = false;
        guardian = null;
    }

    /// <summary>
    /// Enters LookForBell only when not already in it, so repeated calls don't restart the state;
    /// unlike _SetState it leaves currentState unchanged.
    /// </summary>
    public void LookForbell()
    {
        if (_stateMachine.CurrentState().GetStateType() != (int)SheepStateEnum.SheepStateType_LookForBell)
        {            
            _stateMachine.ChangeState(SheepState.LookForBell.Instance());
        }
    }

	public static float GetBreedProbForSheepType(int typeID) {
	    SheepTypeDefinition def = GameManager.Instance.GetSheepDefinition(typeID);
		return def.breedProb;
	}		
	
	/// <summary>
	/// Breeds two sheep, returning the new lamb or null if breeding fails; with two sheep of the
	/// same gender, that sheep fills both the mother and father roles.
	/// </summary>
	public static GameObject Mate(Sheep sheep1, Sheep sheep2, List<int> boosters) {
	    
	    Sheep female = sheep1.gender == SheepGender.Gender_Female ? sheep1 : sheep2;
	    Sheep male = sheep1.gender == SheepGender.Gender_Male ? sheep1 : sheep2;
	    
	    int resultTypeID = 0;
	    float maleProb = GetBreedProbForSheepType(male.typeID);
		float femaleProb = GetBreedProbForSheepType(female.typeID);
		    
	    bool hasMatingPerfume = false;
		bool hasChangeGender = false;
		bool hasMutantRnaBooster = false;
		bool hasSuperMutantRnaBooster = false;

		// Booster ids 109 to 112 switch on the four effects; duplicates count once.
		for (int i = 0; i < boosters.Count; i++)
        {
			if (boosters[i] == 109) {
				hasMatingPerfume = true;
			}

			if (boosters[i] == 110) {
				hasChangeGender = true;
			}		    

			if (boosters[i] == 111) {
				hasMutantRnaBooster = true;
			}	
			
			if (boosters[i] == 112) {
				hasSuperMutantRnaBooster = true;
			}
        }
		
		
	    // The base chance, out of 1000, is the average of both breed probabilities, e.g. 300 and
	    // 500 give 400.
	    int actualChance = (int)((maleProb + femaleProb) / 2000.0f * 1000.0f);	    
	    
	    int moodPoints = 0;
	    
	    if (female.mood > 90) moodPoints += 5;
	    if (male.mood > 90) moodPoints += 5;
	    
	    if (female.mood <= 10) moodPoints -= 5;
	    if (male.mood <= 10) moodPoints -= 5;	    	    
	    
	    int healthPoints = 0;
	    if (female.health > 90) healthPoints += 5;
	    if (male.health > 90) healthPoints += 5;
	    
	    if (female.health <= 30) healthPoints -= 5;
	    if (male.health <= 30) healthPoints -= 5;
	    
	    int pointValue = hasMutantRnaBooster ? 20 : 0;
	    
		// Each mood, health or mutant point is worth 10, e.g. both sheep above 90 mood and health
		// add 200, and the mutant booster adds 200 more.
		actualChance += healthPoints * 10 + moodPoints * 10 + pointValue * 10;
		
		// Range(0, 1000) gives 0..999; any roll above the chance fails.
		int chance = UnityEngine.Random.Range(0, 1000);
		
		if (chance > actualChance) {
			
			return null;
		}
	    	    
	    Sheep mom;
	    Sheep dad;
	    int mSheepBreedPerc = 0;
	    int dSheepBreedPerc = 1000;
	    	    		
		// The sheep with the lower probability takes the mom role, so its type needs the lower
		// roll; the super mutant booster widens its band by 100.
		if (femaleProb <= maleProb) {
			mom = female;
			dad = male;
	        mSheepBreedPerc = (int)femaleProb;
	        dSheepBreedPerc = (int)maleProb;
		} else {
			mom = male;
			dad = female;
	        mSheepBreedPerc = (int)maleProb;
	        dSheepBreedPerc = (int)femaleProb;
		}

		if (hasSuperMutantRnaBooster) {
	        mSheepBreedPerc += 100;
		}
		
	    // With probs 300 and 500 and a chance of 400, roll 250 gives the lower type, 350 gives the
	    // higher type and 420 already failed above; when boosters lift the chance above the higher
	    // prob, rolls between them also return null.
	    if (chance <= mSheepBreedPerc) {
	    	resultTypeID = mom.typeID;
	    } else if (chance <= dSheepBreedPerc) {
	    	resultTypeID = dad.typeID;
	    } else {
	    	return null;
	    }
	    
		// Types 4 and 7 together have a 1 in 10 roll to produce type 8 instead of the picked
		// parent type.
		if ((mom.typeID == 4 && dad.typeID == 7) ||
			(mom.typeID == 7 && dad.typeID == 4)) {
			
			int purpleRoll = UnityEngine.Random.Range(0, 10);
			
			if (purpleRoll == 5) {
				resultTypeID = 8;
			}
		}
	    
	    int boyChance = 50;
	    if (hasChangeGender) {
	    	boyChance += 30;
	    }
	    if (hasMatingPerfume) {
	    	boyChance -= 30;
	    }
	    
        // Rolls 0..99 at or under boyChance give a male, so the base 50 gives 51 percent males,
        // change gender lifts it to 81 percent and mating perfume drops it to 21 percent; both
        // together cancel out.
        int randGender = UnityEngine.Random.Range(0, 100);
        SheepGender resultGender = randGender <= boyChance ? SheepGender.Gender_Male : SheepGender.Gender_Female;       
	    
        return Game.Instance.NewSheep(resultTypeID, resultGender, true);
	}	
}

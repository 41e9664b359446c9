// Enums of the sheep, dog and wolf state code. Numbers follow the state ids the states return
// (GetStateType), the saved ints and the casts in Game, Sheep, Dog and the menus.

public enum SheepGoal { Goal_None = 0, Goal_Bell, Goal_Food, Goal_Grouping }

public enum SheepEmo
{
    SheepEmo_None = 0, SheepEmo_Bath, SheepEmo_Bored, SheepEmo_Cloud, SheepEmo_Happy, SheepEmo_Overjoyed,
    SheepEmo_Scared, SheepEmo_Love, SheepEmo_Sad, SheepEmo_Sleepy, SheepEmo_Sunny, SheepEmo_Hungry,
    SheepEmo_Heartbreak, SheepEmo_Sick, SheepEmo_Dying
}

/// <summary>Indexes shadowSprites; 0 loads the "d" animators, 1 the "u" ones.</summary>
public enum SheepFacing { Facing_Left = 0, Facing_Right = 1 }

public enum SheepAnimState
{
    SheepState_Idle = 0, SheepState_Walking, SheepState_Running, SheepState_Lie, SheepState_Grazing,
    SheepState_Sleep1, SheepState_Sleep2
}

/// <summary>Saved as "sheep_state"; each value equals the id its state returns.</summary>
public enum SheepStateEnum
{
    SheepStateType_None = -1, SheepStateType_Idle = 0, SheepStateType_GroupTogether = 1,
    SheepStateType_Eating = 2, SheepStateType_Pickup = 3, SheepStateType_Sleeping = 4,
    SheepStateType_Lying = 5, SheepStateType_Walking = 6, SheepStateType_LookForFood = 7,
    SheepStateType_Arrive = 8, SheepStateType_LookForBell = 12, SheepStateType_Sick = 13,
    SheepStateType_Dying = 14
}

/// <summary>Saved as "gender". The server's definitions use 1 for female and 2 for male; the
/// menus map those explicitly.</summary>
public enum SheepGender { Gender_None = 0, Gender_Male = 1, Gender_Female = 2 }

public enum DogAnimState
{
    DogState_Idle = 0, DogState_Running, DogState_Lying, DogState_Sitting, DogState_Sleeping, DogState_Idle_Wag
}

public enum DogGoal { DogGoal_None = 0, DogGoal_Wolf, DogGoal_Fun, DogGoal_Sheep, DogGoal_Sleep }

/// <summary>Saved as "dog_state"; each value equals the id its state returns (Wander is the
/// guarding state, 12).</summary>
public enum DogStateEnum
{
    DogStateType_Idle = 0, DogStateType_Running = 1, DogStateType_Lying = 2, DogStateType_Sitting = 3,
    DogStateType_Sleeping = 4, DogStateType_Pickup = 5, DogStateType_Arrive = 6, DogStateType_Sick = 7,
    DogStateType_LookForSheep = 8, DogStateType_LookForFun = 9, DogStateType_LookForWolf = 10,
    DogStateType_Wander = 12
}

/// <summary>Training level n teaches trick n.</summary>
public enum DogTricks { DogTrick_None = 0, DogTrick_Sit = 1, DogTrick_FindLostSheep = 2, DogTrick_Wolf = 3 }

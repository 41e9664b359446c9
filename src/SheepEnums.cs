/// <summary>
/// Groups small enums for sheep emoticons, goals, facing, animation, states and gender, nested in
/// one class so code refers to them as SheepEnums.X.
/// </summary>
public class SheepEnums
{
    public enum Emoticon
    {
        Bath,
        Hungry,
        Happy,
    }

    public enum Goal
    {
        None,
        Bell,
        Food,
    }

    public enum Facing
    {
        None,
        Left,
        Right,
    }

    public enum Animation
    {
        Walking,
        Running,
    }

    public enum State
    {
        Arrive,
        Idle,
        Walk,
        Sick,
        Eating,
        EatingHay,
        Lying,
        LookForBell,
        LookForFood,
        GroupTogether,
    }

    public enum Gender
    {
        Male,
        Female,
    }
}

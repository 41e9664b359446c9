/*
 * Holds the tuning numbers for sheep and dog behaviour as compile-time constants. These include
 * per-tick rates that raise or lower hunger, tiredness, dirtiness and loneliness, the thresholds
 * the state machine compares them with, caps, defaults and movement speeds. Several thresholds
 * come in high/low pairs, so a state entered at one value is left only at another.
 */
using UnityEngine;

public class SheepConstants
{
    public const float SECONDS_PER_TICK = 0.2f;

    public const float SHEEP_HUNGER_THRESHOLD = 60;     // time to start looking for food
    public const float SHEEP_NOT_HUNGRY_THRESHOLD = 10;
    public const float SHEEP_EAT_GRASS_RATE = 0.5f;      // health/tick
    public const int SHEEP_EAT_HAY_RATE = 1;        // aka 1 full bar per to bale of hay
    public const int SHEEP_EAT_DECREASE = 1;        // reduce health of grass as we're eating
    public const float SHEEP_HUNGER_INCREASE = 0.3f;
    public const float SHEEP_HUNGER_INCREASE_WALK = 0.6f;

    /// <summary>
    /// Sleeping returns the sheep to Idle once tireness is at or below the rested value, and Eating
    /// sends it to Idle when tireness goes above the sleep value.
    /// </summary>
    public const float SHEEP_SLEEP_THRESHOLD = 80;
    public const float SHEEP_RESTED_THRESHOLD = 20;

    /// <summary>
    /// Idle lies down at tireness 70 or more and Lying gets up at 30 or less, so at 0.01 a tick
    /// that gap takes 4000 ticks to close unless night switches the sheep to sleeping.
    /// </summary>
    public const float SHEEP_LIE_DOWN_THRESHOLD = 70;
    public const float SHEEP_GET_UP_THRESHOLD = 30;

    public const float SHEEP_TIRENESS_IDEAL = 100;

    public const float SHEEP_LONELINESS_THRESHOLD = 50;

    public const float SHEEP_TIRENESS_REDUCED_WHILE_LYING_DOWN = 0.01f;
    public const float SHEEP_TIRENESS_REDUCED_WHILE_SLEEPING = 0.1f;
    public const float SHEEP_TIRENESS_INCREASE_WALK = 0.1f;
    public const float SHEEP_TIRENESS_INCREASE_RUN = 0.5f;

    public const float SHEEP_DIRTINESS_INCREASE_WALK = 0.1f;
    public const float SHEEP_DIRTINESS_INCREASE_LYING = 0.01f;
    public const int SHEEP_SICK_DURATION = 604800;

    public const float SHEEP_RAIN_HEALTH_REDUCE = 0.05f;

    public const float MAX_ANIM_COUNT = 40;
    public const float MAX_WOOL_LEVELS = 5;
    public const float MAX_DIRTINESS = 100;       // when sheep are dirty
    public const float MAX_HUNGER = 100;
    public const float MAX_TIREDNESS = 100;
    public const float MAX_LONELINESS = 100;
    public const float MAX_FOOD_TYPES = 3;

    public const float SHEEP_SIZE = 128;

    public const float SHEEP_DEFAULT_VALUE = 100;
    public const float SHEEP_DEFAULT_HUNGER = 0;
    public const float SHEEP_DEFAULT_TIREDNESS = 0;
    public const float SHEEP_DEFAULT_DIRTINESS = 0;
    public const float SHEEP_DEFAULT_LONELINESS = 0;

    public const float WalkingSpeed = 0.25f;
    public const float RunningSpeed = 3.0f;

    /// <summary>
    /// The dog values mirror the sheep ones, with their own rates.
    /// </summary>
    public const float DOG_TIRENESS_REDUCED_WHILE_LYING_DOWN = 0.01f;
    public const float DOG_TIRENESS_REDUCED_WHILE_SLEEPING = 0.1f;
    public const float DOG_TIRENESS_INCREASE_RUN = 0.1f;
    public const float DOG_TIRENESS_INCREASE_SIT = 0.05f;

    public const float DOG_HUNGER_INCREASE_RUN = 0.2f;
    public const float DOG_HUNGER_INCREASE_IDLE = 0.05f;

    public const float DOG_SLEEP_THRESHOLD = 80;
    public const float DOG_RESTED_THRESHOLD = 20;

    public const float DOG_LIE_DOWN_THRESHOLD = 70;
    public const float DOG_GET_UP_THRESHOLD = 30;

    public const float DOG_TIRENESS_IDEAL = 100;

    public const float DOG_LONELINESS_THRESHOLD = 50;

    public const int DOG_IDLE_TO_BORED_TIME = 180;

    public const int DOG_GUARD_TIMEOUT = 120;
}

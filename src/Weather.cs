using UnityEngine;

/// <summary>
/// Keeps the time of day and the rain. The day is GameManager's day cycle (kTIME_SCALE seconds);
/// its last part, from nightStart on, is night. Night brings a wolf once the player's wolf wait
/// time has passed since the last one, and the wolf alert is cleared when the last wolf has left.
/// </summary>
public class Weather : MonoBehaviour
{
    public delegate void PhaseChange();
    /// <summary>Raised when day turns to night or night to day.</summary>
    public static event PhaseChange onPhaseChange;

    static Weather instance = null;
    public static Weather Instance { get { return instance; } }

    /// <summary>Fraction of the day at which night falls; night lasts to the end of the day.</summary>
    public float nightStart = 0.75f;
    /// <summary>Seconds a rain spell lasts.</summary>
    public float rainDuration = 120f;

    bool _wasNight;
    bool _isRaining;
    float _rainEndTime;
    int _wolfCount;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        _wasNight = IsNight();
    }

    public bool IsNight()
    {
        return GameManager.Instance.GetNormalizedTime() >= nightStart;
    }

    public bool IsDayTime()
    {
        return !IsNight();
    }

    public bool IsRaining()
    {
        return _isRaining;
    }

    /// <summary>Rain waters the whole field and plays the rain music until it stops.</summary>
    public void StartRaining()
    {
        _isRaining = true;
        _rainEndTime = Time.time + rainDuration;
        foreach (GrassPatch patch in Grass.Instance.GetGrassPatches()) {
            patch.Water(Grass.kWATER_RAIN_BONUS);
        }
        Grass.Instance.TouchTiles();
        MusicController.Instance.StartRaining();
    }

    void Update()
    {
        bool night = IsNight();
        if (night != _wasNight) {
            _wasNight = night;
            if (onPhaseChange != null) {
                onPhaseChange();
            }
        }

        if (_isRaining && Time.time >= _rainEndTime) {
            _isRaining = false;
            MusicController.Instance.StopRaining();
        }

        Game game = Game.Instance;
        if (game == null || !game.isInitialized || GameManager.Instance.isVisiting) {
            return;
        }
        PlayerInfo player = PlayerInfo.Instance;
        int wolves = game._wolves.Count;
        if (wolves == 0 && _wolfCount > 0) {
            game.BanishWolf();
        } else if (wolves == 0 && !player.hasWolf && night &&
                   game.GetAbsoluteMachineTime() >= player.wolfLastAppearTime + player.wolfWaitTime) {
            game.SpawnWolf();
        }
        _wolfCount = game._wolves.Count;
    }
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A wolf that comes at night. It runs the Wolf_* states (namespace SheepState): it hunts a sheep,
/// then runs off to where it came from and is removed. Game ticks it; it moves itself every frame
/// toward the point StartRunning gave it. It is never entered into pathing.
/// </summary>
public class Wolf : GameEntity
{
    public bool isLeaving;
    public Vector3 velocity;
    public SheepFacing facing;
    public float runningSpeed = 60.0f;

    Vector3 _runGoal;
    List<NavGraphNode> _navPath;
    StateMachine<Wolf> _stateMachine;

    /// <summary>Where wolves come in and leave: the middle of the field's left edge.</summary>
    public static Vector3 GetStartingPosition()
    {
        return new Vector3(Grass.TILE_WIDTH / 2, (Grass.kWORLDSIZE + Grass.TILE_WIDTH) / 2, 0);
    }

    /// <summary>Makes a wolf from the wolf prefab; null when there is none.</summary>
    public static GameObject CreateWolf(Vector3 pos)
    {
        GameObject wolfObj = ObjectCache.Instance.LoadAndInstantiate("Prefabs/WolfPrefab") as GameObject;
        if (null == wolfObj || null == wolfObj.GetComponent<Wolf>()) {
            if (null != wolfObj) {
                Destroy(wolfObj);
            }
            return null;
        }
        Wolf wolf = wolfObj.GetComponent<Wolf>();
        wolfObj.transform.SetParent(Game.Instance.flockGroup.transform);
        wolfObj.transform.position = pos;
        wolf.type = ObjectType.Object_Wolf;
        wolf.isLeaving = false;
        wolf._runGoal = pos;
        wolf._navPath = new List<NavGraphNode>();
        wolf._SetAnimator();
        wolf._stateMachine = new StateMachine<Wolf>(wolf);
        wolf._stateMachine.ChangeState(SheepState.Wolf_LookForSheep.Instance());
        return wolfObj;
    }

    public void Tick()
    {
        _stateMachine.Update();
    }

    public StateMachine<Wolf> GetFSM()
    {
        return _stateMachine;
    }

    public List<NavGraphNode> GetNavPath()
    {
        return _navPath;
    }

    public void SetNavPath(List<NavGraphNode> path)
    {
        _navPath = path;
    }

    public void Runaway()
    {
        isLeaving = true;
        _stateMachine.ChangeState(SheepState.Wolf_Runaway.Instance());
    }

    public void Shot()
    {
        Game.Instance.AddGunShotAnim(transform.position);
        Runaway();
    }

    /// <summary>Runs in a straight line to dest and stops there; facing and flip follow the
    /// direction as for sheep and dogs.</summary>
    public void StartRunning(Vector3 dest)
    {
        Vector3 dir = dest - transform.position;
        dir.z = 0;
        dir.Normalize();
        velocity = dir * runningSpeed;
        _runGoal = new Vector3(dest.x, dest.y, transform.position.z);

        SheepFacing lastFacing = facing;
        facing = dir.y > 0.0f ? SheepFacing.Facing_Right : SheepFacing.Facing_Left;
        GetComponent<SpriteRenderer>().flipX = dir.x > 0.0f;
        if (facing != lastFacing) {
            _SetAnimator();
        }
        GetComponent<Animator>().SetBool("isRunning", true);
    }

    void _SetAnimator()
    {
        string animName = "Animators/wolf" + (facing == SheepFacing.Facing_Left ? "d" : "u");
        GetComponent<Animator>().runtimeAnimatorController = ObjectCache.Instance.Load(animName) as RuntimeAnimatorController;
    }

    void Update()
    {
        Vector3 toGoal = _runGoal - transform.position;
        toGoal.z = 0;
        float step = velocity.magnitude * Time.deltaTime;
        if (step > 0.0f && step >= toGoal.magnitude) {
            transform.position = _runGoal;
            velocity = Vector3.zero;
            GetComponent<Animator>().SetBool("isRunning", false);
        } else {
            transform.position += velocity * Time.deltaTime;
        }

        // Lower on screen draws on top, as for sheep and dogs.
        int sortingOrder = (int)Camera.main.WorldToScreenPoint(transform.position).y * -1;
        foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>()) {
            r.sortingOrder = sortingOrder;
        }
    }
}

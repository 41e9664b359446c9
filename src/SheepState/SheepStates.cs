/*
 * Drives each sheep through a finite state machine in which every state class has Enter, Execute
 * and Exit hooks and a GetStateType code. Execute raises or lowers the sheep's hunger, tireness,
 * dirtiness and loneliness, and switches state when a SheepConstants threshold is crossed. Walking
 * targets are found by breadth-first search over the grass navigation graph. Each GraphSearch
 * class supplies a Check predicate for the goal node and a CanVisit predicate for which nodes may
 * be crossed. States hand off a route through SetNavPath and the sheep's _goal, Walking follows it
 * node by node while claiming each node's occupier slot, and Arrive then picks eating or idling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SheepState
{
    /// <summary>
    /// Default passability rules for sheep searches: Check accepts every node, and subclasses
    /// override it to say which node ends a search while reaching this CanVisit for at least some
    /// nodes.
    /// </summary>
    public class GraphSearch_BasicWalk
    {
        public virtual bool Check(NavGraphNode node) { return true; }
        /// <summary>
        /// Allows a step only onto an unoccupied node. It then vetoes the step if both remaining
        /// corners of the square spanned by fromNode and node hold fence entities, so a diagonal
        /// move cannot slip between two fence pieces; the fence check can only turn true into
        /// false.
        /// </summary>
        public virtual bool CanVisit(NavGraphNode node, NavGraphNode fromNode)
        {
            bool canVisit = false;
            if (null == node.occupier)
            {
                canVisit = true;
            }

            // The corners are built by swapping coordinates, so a step from (0,0) to (1,1) tests
            // (1,0) and (0,1), while on a straight step one corner is node itself and the other is
            // fromNode.
            Vector2 v1 = new Vector2(node.transform.position.x, fromNode.transform.position.y);
            Vector2 v2 = new Vector2(fromNode.transform.position.x, node.transform.position.y);
            NavGraphNode node1 = Grass.Instance.GetGrassPatchAt(v1).Node;
            NavGraphNode node2 = Grass.Instance.GetGrassPatchAt(v2).Node;
            if(null != node1.OccupierEntity && null != node2.OccupierEntity)
            {
                GameEntity entity1 = node1.OccupierEntity;
                GameEntity entity2 = node2.OccupierEntity;
                if(null != entity1 && null != entity2 && entity1.IsFence && entity2.IsFence)
                {
                    canVisit = false;
                }
            }
            return canVisit;
        }
    }

    /// <summary>
    /// Wolf copy of the basic rules with one difference: a node occupied by an object carrying a
    /// Sheep component stays passable, so a route can reach the prey's own node. It does not derive
    /// from GraphSearch_BasicWalk.
    /// </summary>
    public class GraphSearch_Wolf_BasicWalk
    {
        public virtual bool Check(NavGraphNode node) { return true; }
        public virtual bool CanVisit(NavGraphNode node, NavGraphNode fromNode)
        {
            bool canVisit = false;
            if (null == node.occupier)
            {
                canVisit = true;
            }
            else
            {
                if(null != node.occupier.GetComponent<Sheep>())
                {
                    canVisit = true;
                }
            }

            Vector2 v1 = new Vector2(node.transform.position.x, fromNode.transform.position.y);
            Vector2 v2 = new Vector2(fromNode.transform.position.x, node.transform.position.y);
            NavGraphNode node1 = Grass.Instance.GetGrassPatchAt(v1).Node;
            NavGraphNode node2 = Grass.Instance.GetGrassPatchAt(v2).Node;
            if (null != node1.OccupierEntity && null != node2.OccupierEntity)
            {
                GameEntity entity1 = node1.OccupierEntity;
                GameEntity entity2 = node2.OccupierEntity;
                if (null != entity1 && null != entity2 && entity1.IsFence && entity2.IsFence)
                {
                    canVisit = false;
                }
            }
            return canVisit;
        }
    }

    /// <summary>
    /// The goal is a node with grass left (Health above 0) and nobody standing on it.
    /// </summary>
    public class GraphSearch_Food : GraphSearch_BasicWalk
    {
        public override bool Check(NavGraphNode node)
        {
            bool ok = false;
            if (node.grassPatch.Health > 0 && null == node.occupier)
            {
                ok = true;
            }
            return ok;
        }

        public override bool CanVisit(NavGraphNode node, NavGraphNode from)
        {
            return base.CanVisit(node, from);
        }
    }

    public class GraphSearch_BalesOfHay : GraphSearch_BasicWalk
    {
        /// <summary>
        /// Check sets this as a side effect to the occupier of the node it accepts, and LookForFood
        /// reads it after a successful search to learn which bale was found. It is null until Check
        /// has accepted a node.
        /// </summary>
        public GameObject hayBale;

        public override bool Check(NavGraphNode node)
        {
            bool ok = false;
            if (null != node.occupier)
            {
                GameEntity ge = node.occupier.GetComponent<GameEntity>();
                if (null != ge && ge.type == GameEntity.ObjectType.Object_Food)
                {
                    ok = true;
                    hayBale = node.occupier;
                }
            }
            return ok;
        }

        /// <summary>
        /// Bale nodes are passable despite being occupied, so the route can end on the bale itself;
        /// every other node gets the basic rules.
        /// </summary>
        public override bool CanVisit(NavGraphNode node, NavGraphNode from)
        {
            bool canVisit = false;
            if (null != node.occupier)
            {
                GameEntity ge = node.occupier.GetComponent<GameEntity>();
                if (null != ge && ge.type == GameEntity.ObjectType.Object_Food)
                {
                    canVisit = true;
                }
            }
            if(!canVisit)
            {
                canVisit = base.CanVisit(node, from);
            }
            return canVisit;
        }
    }


    /// <summary>
    /// Looks for a node held by any object other than the searching sheep within 1000 units of it;
    /// GroupTogether uses it to walk toward another sheep.
    /// </summary>
    public class GraphSearch_Sheep : GraphSearch_BasicWalk
    {
        public GameObject sheep;
        public GraphSearch_Sheep(GameObject s) { sheep = s; }
        public override bool Check(NavGraphNode node)
        {
            bool ok = false;
            if (null != node.occupier && sheep != node.occupier)
            {
                float dist = Vector3.Distance(sheep.transform.position, node.occupier.transform.position);
                if (dist < 1000)
                {
                    ok = true;
                }
            }
            return ok;
        }

        /// <summary>
        /// Occupied nodes are passable only when their occupier is typed as a sheep, letting a
        /// route run through other sheep, while free nodes get the basic rules including the
        /// fence-corner check.
        /// </summary>
        public override bool CanVisit(NavGraphNode node, NavGraphNode from)
        {
            bool canVisit = false;
            if (null != node.occupier)
            {
                if (node.OccupierEntity.type == GameEntity.ObjectType.Object_Sheep)
                {
                    canVisit = true;
                }
            }
            else
            {
                canVisit = base.CanVisit(node, from);
            }
            return canVisit;
        }
    }

    /// <summary>
    /// The goal for a wolf is a node holding a sheep that is not inside a building, with
    /// passability taken from the wolf rules.
    /// </summary>
    public class GraphSearch_Wolf : GraphSearch_Wolf_BasicWalk
    {
        public override bool Check(NavGraphNode node)
        {
            bool ok = false;
            if (null != node.occupier && null != node.occupier.GetComponent<Sheep>())
            {
                GameObject go = node.occupier;
                // Wolf can't hunt sheeps inside a building
                if (!go.GetComponent<Sheep>().isInBuilding)
                {
                    ok = true;
                }
            }
            return ok;
        }

        public override bool CanVisit(NavGraphNode node, NavGraphNode from)
        {
            return base.CanVisit(node, from);
        }
    }

    /// <summary>
    /// The goal is any node within 5 units of a bell in Game.Instance._bells, so with no bells
    /// Check never accepts.
    /// </summary>
    public class GraphSearch_Bell : GraphSearch_BasicWalk
    {
        public override bool Check(NavGraphNode node)
        {
            bool ok = false;
            List<BellObject> bells = Game.Instance._bells;
            foreach (BellObject bell in bells)
            {
                if (Vector3.Distance(bell.pos, node.transform.position) <= 5)
                {
                    ok = true;
                    break;
                }
            }
            return ok;
        }
    }

    
    /// <summary>
    /// The goal is exactly destNode, compared by reference, for routing to one chosen node.
    /// </summary>
    public class GraphSearch_DestPt : GraphSearch_BasicWalk
    {
        public NavGraphNode destNode;
        public GraphSearch_DestPt(NavGraphNode node) { destNode = node; }
        public override bool Check(NavGraphNode node)
        {
            bool ok = false;
            if (destNode == node)
            {
                ok = true;
            }
            return ok;
        }
    }


    /// <summary>
    /// Resting state in which the sheep stands still while hunger and tireness creep up each tick;
    /// Execute decides when to lie down, look for food or seek company.
    /// </summary>
    public class Idle : State<Sheep>
    {
        /// <summary>
        /// Every Instance call builds a new object, so no state data survives between visits, and
        /// Walking relies on this to start with running and useIntermediate false unless the caller
        /// sets them.
        /// </summary>
        public static Idle Instance()
        {
            return new Idle();
        }

        /// <summary>
        /// A sick sheep is handed on to Sick at once; otherwise it shows the idle animation and any
        /// movement is stopped.
        /// </summary>
        public override void Enter(Sheep s)
        {
            if (s.isSick)
            {
                s.GetFSM().ChangeState(Sick.Instance());
            }
            s.ChangeAnimState(SheepAnimState.SheepState_Idle, false);
            s.StopWalking();
        }

        /// <summary>
        /// Finds the nearest other sheep that is not in a building, and if it is under 200 units
        /// away, shows a happy face and lowers loneliness by 100, the whole MAX_LONELINESS range. A
        /// sheep in a building is skipped entirely, and with no other sheep minDist stays at its
        /// 10000 start and nothing happens.
        /// </summary>
        private void UpdateLoneliness(Sheep s)
        {
            if (s.isInBuilding)
            {
                return;
            }
            List<GameObject> flock = Game.Instance._flock;
            float minDist = 10000;
            foreach (GameObject otherSheep in flock)
            {
                if (otherSheep == s.gameObject || otherSheep.GetComponent<Sheep>().isInBuilding)
                {
                    continue;
                }

                Vector3 pos1 = s.transform.position;
                Vector3 pos2 = otherSheep.transform.position;
                float curDist = Vector3.Distance(pos2, pos1);
                minDist = Mathf.Min(curDist, minDist);
            }
            if (minDist < 200)
            {
                s.ShowEmoticon(SheepEmo.SheepEmo_Happy);
                s.IncreaseLoneliness(-100);
            }
        }

        /// <summary>
        /// Company is checked first, so a nearby sheep clears loneliness before the thresholds
        /// below are compared.
        /// </summary>
        public override void Execute(Sheep s)
        {
            UpdateLoneliness(s);

            if (s.tireness >= SheepConstants.SHEEP_LIE_DOWN_THRESHOLD)
            {
                s.ShakeHead();
                s.GetFSM().ChangeState(Lying.Instance());
            }

            // Hunger outranks loneliness, and loneliness only builds, by 0.5 a tick, when neither
            // is over its threshold, so a sheep with no company within 200 units goes from 0 to 50
            // in 100 ticks.
            if (s.hunger >= SheepConstants.SHEEP_HUNGER_THRESHOLD)
            {
                s.Look();
                s.GetFSM().ChangeState(LookForFood.Instance());
            }
            else if (s.loneliness >= SheepConstants.SHEEP_LONELINESS_THRESHOLD)
            {
                s.Look();
                s.GetFSM().ChangeState(GroupTogether.Instance());
            }
            else
            {
                s.IncreaseLoneliness(0.5f);
            }

            // Hunger rises 0.3 a tick and reaches 60 from 0 in 200 ticks, and tireness rises by
            // the walking rate of 0.1 a tick even while idle, reaching 70 in 700 ticks.
            s.IncreaseHunger(SheepConstants.SHEEP_HUNGER_INCREASE);
            s.IncreaseTireness(SheepConstants.SHEEP_TIRENESS_INCREASE_WALK);
        }

        public override void Exit(Sheep s) { }

        public override int GetStateType() { return (int)SheepStateEnum.SheepStateType_Idle; }
    }

    /// <summary>
    /// Seeks the nearest other sheep: Enter runs the search and hands off to Walking with
    /// Goal_Grouping, or to Idle when nothing is found.
    /// </summary>
    public class GroupTogether : State<Sheep>
    {
        public static GroupTogether Instance()
        {
            return new GroupTogether();
        }

        public override void Enter(Sheep s)
        {
            s.ChangeAnimState(SheepAnimState.SheepState_Idle, false);
            s.Look();
            s.ShowEmoticon(SheepEmo.SheepEmo_Sad);

            GraphSearch_Sheep search = new GraphSearch_Sheep(s.gameObject);
            SPathing pathing = Grass.Instance.Pathing;
            NavGraphNode startNode = pathing.FindNodeAt(new Vector2(s.transform.position.x, s.transform.position.y));
            List<NavGraphNode> path;
            bool found = Grass.Instance.Pathing.Search_BFS(startNode, out path, search.Check, search.CanVisit);
            
            if (found)
            {
                // The route is copied into a new list before it is stored on the sheep, so the
                // sheep holds a list separate from the one the search returned.
                List<NavGraphNode> route = new List<NavGraphNode>(path);
                s.SetNavPath(route);
                s._goal = SheepGoal.Goal_Grouping;
                s.GetFSM().ChangeState(Walking.Instance());
            }
            else
            {
                s.GetFSM().ChangeState(Idle.Instance());
            }
        }

        /// <summary>
        /// This runs only if Enter did not leave the state, and it falls back to Idle on the next
        /// tick.
        /// </summary>
        public override void Execute(Sheep s)
        {
            s.GetFSM().ChangeState(Idle.Instance());
        }

        public override void Exit(Sheep s) { }

        public override int GetStateType() { return (int)SheepStateEnum.SheepStateType_GroupTogether; }
    }

    /// <summary>
    /// Deep rest entered from Lying at night: tireness falls 0.1 a tick and the sheep wakes to Idle
    /// at 20, so a sheep at 80 sleeps 600 ticks.
    /// </summary>
    public class Sleeping : State<Sheep>
    {
        public static Sleeping Instance()
        {
            return new Sleeping();
        }

        public override void Enter(Sheep s)
        {
            // Random.Range with int bounds excludes the upper one, so each sleep animation has an
            // even chance.
            if (UnityEngine.Random.Range(0, 2) == 1)
            {
                s.ChangeAnimState(SheepAnimState.SheepState_Sleep1, false);
            }
            else
            {
                s.ChangeAnimState(SheepAnimState.SheepState_Sleep2, false);
            }
            s.ShowEmoticon(SheepEmo.SheepEmo_Sleepy);
            s.StopWalking();
        }

        public override void Execute(Sheep s)
        {
            if (s.tireness > SheepConstants.SHEEP_RESTED_THRESHOLD)
            {
                s.IncreaseTireness(-SheepConstants.SHEEP_TIRENESS_REDUCED_WHILE_SLEEPING);
            }
            else
            {
                s.GetFSM().ChangeState(Idle.Instance());
            }
        }

        public override void Exit(Sheep s) { }

        public override int GetStateType() { return (int)SheepStateEnum.SheepStateType_Sleeping; }
    }

    /// <summary>
    /// Follows the route stored on the sheep node by node, moving toward each node's position until
    /// within 5 units, snapping onto it and claiming the next node. It then ends in Arrive, or in
    /// LookForBell for a bell walk.
    /// </summary>
    public class Walking : State<Sheep>
    {
        /// <summary>
        /// True while the sheep heads for _intermediatePt instead of route[0], and cleared once it
        /// gets within 5 units of that point.
        /// </summary>
        public bool useIntermediate = false;
        /// <summary>
        /// The caller sets this between Instance and ChangeState, so Enter can pick the running
        /// animation and Execute the running tireness rate.
        /// </summary>
        public bool running = false;
        Vector3 _intermediatePt;
        public static Walking Instance()
        {
            return new Walking();
        }

        public override void Enter(Sheep s)
        {
            if (running)
            {
                s.ChangeAnimState(SheepAnimState.SheepState_Running, false);
            }
            else
            {
                s.ChangeAnimState(SheepAnimState.SheepState_Walking, false);
            }
        }

        /// <summary>
        /// Goal_Bell skips the tiredness check and every stat change, so a sheep answering the bell
        /// never lies down on the way.
        /// </summary>
        public override void Execute(Sheep s)
        {
            // check tireness
            bool handled = false;
            if (s._goal != SheepGoal.Goal_Bell)
            {
                if (s.tireness > SheepConstants.SHEEP_LIE_DOWN_THRESHOLD)
                {
                    s.GetFSM().ChangeState(Lying.Instance());
                    handled = true;
                }
                else
                {
                    s.IncreaseLoneliness(1);
                    s.IncreaseTireness(running ? SheepConstants.SHEEP_TIRENESS_INCREASE_RUN : SheepConstants.SHEEP_TIRENESS_INCREASE_WALK);
                    s.IncreaseDirtiness(SheepConstants.SHEEP_DIRTINESS_INCREASE_WALK);
                    s.IncreaseHunger(SheepConstants.SHEEP_HUNGER_INCREASE_WALK);
                    // Dirtiness grows 0.1 a walking tick, so from 0 the bath face first shows
                    // after about 500 ticks.
                    if (s.dirtiness > 50)
                    {
                        s.ShowEmoticon(SheepEmo.SheepEmo_Bath);
                    }
                    // Any goal other than food or grouping sends the sheep to LookForFood on its
                    // first walking tick.
                    switch (s._goal)
                    {
                        case SheepGoal.Goal_Food: break;
                        case SheepGoal.Goal_Grouping: break;
                        default:
                        {
                            s.GetFSM().ChangeState(LookForFood.Instance());
                            handled = true;
                            break;
                        }
                    }
                }
            }

            if (!handled)
            {
                List<NavGraphNode> route = s.GetNavPath();
                // An empty route means there is nowhere left to go.
                if (route.Count == 0)
                {
                    s.GetFSM().ChangeState(Arrive.Instance());
                }
                else
                {
                    NavGraphNode target = route[0];

                    // The intermediate leg leaves the route untouched, so when it ends the next
                    // tick walks on to route[0].
                    if (useIntermediate)
                    {
                        Vector3 destPos = _intermediatePt;
                        Vector3 position = s.transform.position;
                        destPos.z = 0;
                        position.z = 0;
                        float dist = Vector3.Distance(destPos, position);
                        if (dist > 5)
                        {
                            Vector3 direction = destPos - position;
                            direction.Normalize();
                            s.StartWalking(direction, destPos, running);
                        }
                        else
                        {
                            useIntermediate = false;
                        }
                    }
                    else
                    {
                        // z is zeroed on both points so only the XY distance decides arrival.
                        Vector3 destPos = target.transform.position;
                        Vector3 position = s.transform.position;
                        destPos.z = 0;
                        position.z = 0;
                        float dist = Vector3.Distance(destPos, position);               // check distance 
                        if (dist > 5)
                        {
                            Vector3 direction = destPos - position;
                            direction.Normalize();
                            s.StartWalking(direction, destPos, running);
                        }
                        else
                        {
                            // Snapping onto the node removes the leftover gap of up to 5 units
                            // while keeping the sheep's own z.
                            s.transform.position = new Vector3(destPos.x, destPos.y, s.transform.position.z);      // if we're close enough set the sheep's position to the destination

                            // With more nodes ahead, the visited one is dropped and the next is
                            // claimed only if it is free or already this sheep's.
                            if (route.Count > 1)
                            {
                                route.RemoveAt(0);   // remove the node we just visited                      
                                NavGraphNode nextNode = route[0];
                                if (null == nextNode.occupier || s.gameObject == nextNode.occupier)
                                {
                                    Grass.Instance.Pathing.RemoveSheep(s.gameObject);
                                    nextNode.occupier = s.gameObject;
                                    // A shared x or y means a straight step, and that leg bends
                                    // through a point 31.36 units to the side at the halfway mark.
                                    // For example, from (0,0) to (0,100) the sheep first heads for
                                    // (31.36, 50, 0), while diagonal steps go straight.
                                    if (nextNode.transform.position.x == destPos.x || nextNode.transform.position.y == destPos.y)
                                    {
                                        useIntermediate = true;
                                        if(nextNode.transform.position.x == destPos.x)
                                        {
                                            _intermediatePt = new Vector3(destPos.x + 31.36f, (destPos.y + nextNode.transform.position.y) * 0.5f, 0.0f);
                                        }
                                        else
                                        {
                                            _intermediatePt = new Vector3((destPos.x + nextNode.transform.position.x) * 0.5f, destPos.y + 31.36f, 0.0f);
                                        }
                                    }
                                    else
                                    {
                                        useIntermediate = false;
                                    }
                                }
                                else
                                {
                                    // The next node is held by something else, so the route is
                                    // dropped. A bell walk searches again; otherwise the sheep is
                                    // turned toward the blocked node and Arrive's Enter then calls
                                    // StopWalking.
                                    Vector3 dir = nextNode.transform.position - position;
                                    dir.z = 0;
                                    dir.Normalize();
                                    route.Clear();
                                    if (s._goal == SheepGoal.Goal_Bell)
                                    {
                                        s.GetFSM().ChangeState(LookForBell.Instance());
                                    }
                                    else
                                    {
                                        s.StartWalking(dir, nextNode.transform.position, running);
                                        s.GetFSM().ChangeState(Arrive.Instance());
                                    }
                                }
                            }
                            else
                            {
                                // On the last node the same split applies: a fresh bell search for
                                // a bell walk, Arrive for anything else.
                                route.Clear();
                                if (s._goal == SheepGoal.Goal_Bell)
                                {
                                    s.GetFSM().ChangeState(LookForBell.Instance());
                                }
                                else
                                {
                                    s.GetFSM().ChangeState(Arrive.Instance());
                                }
                            }
                        }
                    }
                }
            }
        }

        public override void Exit(Sheep s) { }

        public override int GetStateType() { return (int)SheepStateEnum.SheepStateType_Walking; }
    }

    /// <summary>
    /// Searches for a node near a bell and walks there with Goal_Bell, or clears the goal and idles
    /// when no bell is reachable; all the work is in Enter.
    /// </summary>
    public class LookForBell : State<Sheep>
    {
        public static LookForBell Instance()
        {
            return new LookForBell();
        }

        public override void Enter(Sheep s)
        {
            s.ChangeAnimState(SheepAnimState.SheepState_Idle, false);
            s.Look();
            s.ShowEmoticon(SheepEmo.SheepEmo_None);

            GraphSearch_Bell search = new GraphSearch_Bell();
            NavGraphNode startNode = Grass.Instance.Pathing.FindNodeAt(new Vector2(s.transform.position.x, s.transform.position.y));
            List<NavGraphNode> route;
            Grass.Instance.Pathing.Search_BFS(startNode, out route, search.Check, search.CanVisit);
            // The search result is copied and judged by its length rather than by the bool
            // Search_BFS returns.
            List<NavGraphNode> safeRoute = new List<NavGraphNode>(route);

            if (safeRoute.Count > 0)
            {
                s.SetNavPath(safeRoute);
                s._goal = SheepGoal.Goal_Bell;
                s.GetFSM().ChangeState(Walking.Instance());
            }
            else
            {
                s._goal = SheepGoal.Goal_None;
                s.GetFSM().ChangeState(Idle.Instance());
            }
        }

        public override void Execute(Sheep s)
        {
        }

        public override void Exit(Sheep s) { }

        public override int GetStateType() { return (int)SheepStateEnum.SheepStateType_LookForBell; }
    }


    /// <summary>
    /// Decides what happens at the end of a walk: a food walk leads to eating, and anything else to
    /// Idle.
    /// </summary>
    public class Arrive : State<Sheep>
    {
        public static Arrive Instance()
        {
            return new Arrive();
        }

        public override void Enter(Sheep s)
        {
            s.StopWalking();
        }

        public override void Execute(Sheep s)
        {
            if (SheepGoal.Goal_Food == s._goal)
            {
                // check to see if there are hay bales nearby
                GraphSearch_BalesOfHay search = new GraphSearch_BalesOfHay();
                List<NavGraphNode> route;
                NavGraphNode startNode = Grass.Instance.Pathing.FindNodeAt(new Vector2(s.transform.position.x, s.transform.position.y));
                bool ok = Grass.Instance.Pathing.Search_BFS(startNode, out route, search.Check, search.CanVisit);
                // A two-node route, the start plus one step, is read as standing next to a bale,
                // and route[1] is the bale's node whose occupier position goes to EatingHay. A
                // bale further away, or none at all, means grazing on the current patch.
                if (ok && route.Count == 2) // we are next to a bale
                {
                    NavGraphNode node = route[1];
                    s.GetFSM().ChangeState(EatingHay.Instance(node.occupier.transform.position));
                }
                else
                {
                    s.GetFSM().ChangeState(Eating.Instance());
                }
            }
            else
            {
                // Grouping and every other non-food goal end here in Idle.
                s.GetFSM().ChangeState(Idle.Instance());
            }
        }

        public override void Exit(Sheep s) { }

        public override int GetStateType() { return (int)SheepStateEnum.SheepStateType_Arrive; }
    }

    /// <summary>
    /// Light rest: dirtiness rises 0.01 a tick and tireness falls 0.01 a tick until it reaches 30,
    /// which from 70 takes 4000 ticks, and night switches the sheep to Sleeping.
    /// </summary>
    public class Lying : State<Sheep>
    {
        public static Lying Instance()
        {
            return new Lying();
        }

        public override void Enter(Sheep s)
        {
            s.ChangeAnimState(SheepAnimState.SheepState_Lie, false);
            s.StopWalking();
        }

        public override void Execute(Sheep s)
        {
            // The switch to Sleeping does not return, so the dirtiness and tireness updates below
            // still run on that tick.
            if (Weather.Instance.IsNight())
            {
                s.GetFSM().ChangeState(Sleeping.Instance());
            }
            s.IncreaseDirtiness(SheepConstants.SHEEP_DIRTINESS_INCREASE_LYING);
            if (s.tireness > SheepConstants.SHEEP_GET_UP_THRESHOLD)
            {
                s.IncreaseTireness(-SheepConstants.SHEEP_TIRENESS_REDUCED_WHILE_LYING_DOWN);
            }
            else
            {
                s.GetFSM().ChangeState(Idle.Instance());
            }
        }

        public override void Exit(Sheep s) { }

        public override int GetStateType() { return (int)SheepStateEnum.SheepStateType_Lying; }
    }

    /// <summary>
    /// Chooses food in order: a reachable hay bale first, then grass under the sheep, then the
    /// nearest grass elsewhere, else Idle.
    /// </summary>
    public class LookForFood : State<Sheep>
    {
        public static LookForFood Instance()
        {
            return new LookForFood();
        }

        public override void Enter(Sheep s)
        {
            GrassPatch patch = Grass.Instance.GetGrassPatchAt(new Vector2(s.transform.position.x, s.transform.position.y));
            s.ShowEmoticon(SheepEmo.SheepEmo_Hungry);
            s.StopWalking();

            // With no grass patch under the sheep, Enter does nothing more and the sheep stays in
            // this state.
            if (null != patch)
            {
                // Check for hay
                {
                    GraphSearch_BalesOfHay search = new GraphSearch_BalesOfHay();
                    List<NavGraphNode> path;
                    NavGraphNode startNode = Grass.Instance.Pathing.FindNodeAt(new Vector2(s.transform.position.x, s.transform.position.y));
                    bool ok = Grass.Instance.Pathing.Search_BFS(startNode, out path, search.Check, search.CanVisit);

                    if (ok && path.Count > 0)
                    {
                        List<NavGraphNode> route = new List<NavGraphNode>(path);
                        s.SetNavPath(route);
                        s._goal = SheepGoal.Goal_Food;
                        Walking walking = Walking.Instance();

                        // Sheep like it a lot, run faster to food, if it's their favorite
                        GameEntity foodEntity = search.hayBale.GetComponent<GameEntity>();
                        // running is set before ChangeState so Walking.Enter starts the running
                        // animation; hayBale is the bale Check recorded during the search.
                        if (s.favFoodTypeID == foodEntity.typeID || foodEntity.IsMulledWine)
                        {                            
                            walking.running = true;
                            s.ShowEmoticon(SheepEmo.SheepEmo_Overjoyed);
                        }
                        s.GetFSM().ChangeState(walking);
                        return;
                    }
                }

                // Grass under the sheep is eaten only when no bale route was found.
                if (patch.Health > 0)
                {
                    s.GetFSM().ChangeState(Eating.Instance());
                }
                else
                {
                    GraphSearch_Food search = new GraphSearch_Food();
                    List<NavGraphNode> path;
                    NavGraphNode startNode = Grass.Instance.Pathing.FindNodeAt(new Vector2(s.transform.position.x, s.transform.position.y));
                    bool ok = Grass.Instance.Pathing.Search_BFS(startNode, out path, search.Check, search.CanVisit);

                    if (ok && path.Count > 0)
                    {
                        List<NavGraphNode> route = new List<NavGraphNode>(path);
                        s.SetNavPath(route);
                        s._goal = SheepGoal.Goal_Food;
                        s.GetFSM().ChangeState(Walking.Instance());
                    }
                    else
                    {
                        // The Hungry face is shown again after the switch to Idle.
                        s.GetFSM().ChangeState(Idle.Instance());
                        s.ShowEmoticon(SheepEmo.SheepEmo_Hungry);
                    }
                }
            }
        }

        /// <summary>
        /// Marks a route's first node green and its last node blue; it needs a non-empty route
        /// whose nodes carry a MeshRenderer.
        /// </summary>
        void DebugShowRoute(List<NavGraphNode> route)
        {
            NavGraphNode node1 = route[0];
            NavGraphNode node2 = route[route.Count - 1];
            node1.GetComponent<MeshRenderer>().material.color = Color.green;
            node2.GetComponent<MeshRenderer>().material.color = Color.blue;
        }

        /// <summary>
        /// This runs only while the sheep stays here, as when no grass patch was under it: tireness
        /// climbs 0.1 a tick, and at 70 the sheep is sent to Eating.
        /// </summary>
        public override void Execute(Sheep s)
        {
            s.IncreaseTireness(SheepConstants.SHEEP_TIRENESS_INCREASE_WALK);
            if (s.tireness >= SheepConstants.SHEEP_LIE_DOWN_THRESHOLD)
            {
                s.GetFSM().ChangeState(Eating.Instance());
            }
        }

        public override void Exit(Sheep s) { }

        public override int GetStateType() { return (int)SheepStateEnum.SheepStateType_LookForFood; }
    }

    /// <summary>
    /// The sheep lies with the sick face until s.isSick turns false, then returns to Idle.
    /// </summary>
    public class Sick : State<Sheep>
    {
        public static Sick Instance()
        {
            return new Sick();
        }

        public override void Enter(Sheep s)
        {
            s.ChangeAnimState(SheepAnimState.SheepState_Lie, false);
            s.ShowEmoticon(SheepEmo.SheepEmo_Sick);
            s.StopWalking();
        }

        public override void Execute(Sheep s)
        {
            if (!s.isSick)
            {
                s.GetFSM().ChangeState(Idle.Instance());
            }
        }

        public override void Exit(Sheep s) { }

        public override int GetStateType() { return (int)SheepStateEnum.SheepStateType_Sick; }
    }

    /// <summary>
    /// Execute makes no transition, so leaving this state depends on a ChangeState from elsewhere.
    /// </summary>
    public class Dying : State<Sheep>
    {
        public static Dying Instance()
        {
            return new Dying();
        }

        public override void Enter(Sheep s)
        {
            s.ChangeAnimState(SheepAnimState.SheepState_Sleep1, false);
            s.ShowEmoticon(SheepEmo.SheepEmo_Dying);
            s.StopWalking();
        }

        public override void Execute(Sheep s)
        {
        }

        public override void Exit(Sheep s) { }

        public override int GetStateType() { return (int)SheepStateEnum.SheepStateType_Dying; }
    }

    /// <summary>
    /// Grazes the grass patch found at Enter: each tick the patch loses 1 health and hunger falls
    /// 0.5, while a mushroom on the node either restores the sheep or sickens it.
    /// </summary>
    public class Eating : State<Sheep>
    {
        public static Eating Instance()
        {
            return new Eating();
        }

        /// <summary>
        /// These are cached at Enter so every tick eats from the patch the sheep started on, and
        /// both stay null when no patch is at its position.
        /// </summary>
        private NavGraphNode node_ = null;
        private GrassPatch patch_ = null;

        public override void Enter(Sheep s)
        {
            s.ChangeAnimState(SheepAnimState.SheepState_Grazing, false);
            s.ShowEmoticon(SheepEmo.SheepEmo_Happy);
            patch_ = Grass.Instance.FindGrassPatchAt(new Vector2(s.transform.position.x, s.transform.position.y));
            if(patch_ != null)
            {
                node_ = Grass.Instance.Pathing.FindNodeAt(new Vector2(patch_.transform.position.x, patch_.transform.position.y));
            }
        }

        public override void Execute(Sheep s)
        {
            bool ate = false;
            bool bFoundMushroom = false;
            bool bEnergyMushroom = false;
            // Tireness over 80 sends the sheep to Idle, though the rest of this tick still runs.
            if (s.tireness > SheepConstants.SHEEP_SLEEP_THRESHOLD)
            {
                s.GetFSM().ChangeState(Idle.Instance());
            }
            if (s.hunger > 0)
            {
                GrassPatch patch = patch_;
                // With no patch to eat from, the sheep looks for food again.
                if(null == patch)
                {
                    s.GetFSM().ChangeState(LookForFood.Instance());
                }
                if (null != patch)
                {
                    if (patch.Health > 0)
                    {
                        NavGraphNode node = node_;
                        if (null != node)
                        {
                            // mushroom holds a decoration UID, with 0 meaning none, and the
                            // decoration is removed from the game once eaten.
                            if (node.mushroom > 0)
                            {
                                bFoundMushroom = true;
                                GameObject decoration = Game.Instance.GetDecorationWithUID(node.mushroom);
                                if (null != decoration)
                                {
                                    GameEntity entity = decoration.GetComponent<GameEntity>();
                                    if (entity.IsHealthyMushroom)
                                    {
                                        bEnergyMushroom = true;
                                    }
                                    Game.Instance.RemoveDecoration(decoration);
                                }
                            }
                            patch.DecreaseHealth(SheepConstants.SHEEP_EAT_DECREASE);
                            Grass.Instance.TouchTiles();
                            ate = true;
                        }

                        // Hunger drops whenever the patch still has health, even when node_ is
                        // null and nothing was taken; for example, hunger 60 reaches 0 after 120
                        // ticks.
                        s.IncreaseHunger(-SheepConstants.SHEEP_EAT_GRASS_RATE);
                    }

                    if (bFoundMushroom)
                    {
                        if (bEnergyMushroom)
                        {
                            // An energy mushroom fully rests the sheep, and it carries on eating.
                            s.tireness = 0;
                            HUD.Instance.DisplayMessage(s._name + " feels reenergized after eating an energy mushroom");
                        }
                        else
                        {
                            HUD.Instance.DisplayMessage(s._name + " has become sick from eating a poisonous mushroom");
                            // A poisonous mushroom adds 100 tireness, the whole MAX_TIREDNESS
                            // range, marks the sheep sick and moves it to Sick.
                            s.IncreaseTireness(100);
                            s.BecomeSick();
                            s.GetFSM().ChangeState(Sick.Instance());
                        }
                    }
                    else if (!ate)
                    {
                        // Nothing was eaten because the patch is bare or had no node, so grazing
                        // ends.
                        s.GetFSM().ChangeState(Idle.Instance());
                    }
                }
            }
            else
            {
                // Full: grazing ends.
                s.GetFSM().ChangeState(Idle.Instance());
            }
        }

        public override void Exit(Sheep s) { }

        public override int GetStateType() { return (int)SheepStateEnum.SheepStateType_Eating; }
    }
}

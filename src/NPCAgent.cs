/*
 * Schedule-driven NPC agent. While state is PASSIVE, an any-state transition leads back to
 * PassiveRoutine. FOLLOWPLAYER moves the machine to FollowPlayer, and it then swaps between
 * FollowPlayer and GoBehindPlayer as the player enters and leaves conversation. The schedule,
 * together with CurrentDayIndex and CurrentActivityIndex, selects the current activity.
 * CheckCorrectLocation compares the NPC's building with that of its target or of the scheduled
 * activity.
 */
using System;
using PixelCrushers;
using UnityEngine;
using UnityEngine.AI;

    [RequireComponent(typeof(NPCMovementController))]
    public class NPCAgent : AIAgent
    {
        [SerializeField] protected BuildingLocation home;
        public BuildingLocation Home { get { return home;} }
        
        public bool FinishedUsingDoor { get; set; }

        public int CurrentDayIndex { get; set; }
        public int CurrentActivityIndex { get; set; }

        [Space]
        public ScheduleDay[] schedule;

        /// <summary>
        /// Two values, lower then upper bound, defaulting to 4 and 10.
        /// </summary>
        public int[] WaitingTimeRange = { 4, 10 };

        protected override void Awake()
        {
            System.Func<bool> FollowPassiveRoutine() { return () => state == AgentState.PASSIVE; }
            System.Func<bool> FollowPlayer() { return () => state == AgentState.FOLLOWPLAYER; }
            
            System.Func<bool> GoBehindPlayer() { return () => PlayerController.Instance.CharacterState == CharacterController2D.State.CONVERSATION; }
            System.Func<bool> ReturnToFollowPlayer() { return () => PlayerController.Instance.CharacterState != CharacterController2D.State.CONVERSATION; }
            
            base.Awake();

            FinishedUsingDoor = false;

            defaultState = new PassiveRoutine(this, _npc);
         
            var followPlayer = new FollowPlayer(this);
            var behindPlayer = new GoBehindPlayer(this);
            
            // This is registered as an any-state transition guarded by state being PASSIVE, which
            // ReturnToPassive sets.
            _stateMachine.AddAnyTransition(defaultState, FollowPassiveRoutine());
            
            _stateMachine.AddTransition(defaultState, followPlayer, FollowPlayer());
            _stateMachine.AddTransition(followPlayer, behindPlayer, GoBehindPlayer());
            _stateMachine.AddTransition(behindPlayer, followPlayer, ReturnToFollowPlayer());
        }
        
        protected override void FixedUpdate()
        {
            if (_npc.CharacterState == CharacterController2D.State.NORMAL)
                _stateMachine.Tick();
            else if (_npc.CharacterState != CharacterController2D.State.DODGING)
                NPCController.StopMovement();
        }

        public void ReturnToPassive()
        {
            state = AgentState.PASSIVE;
            ClearTarget();
        }
        
        public void WaitAtTarget(GameObject t)
        {
            Target = t;
            state = AgentState.WAITAT;
        }

        public bool CheckCorrectLocation()
        {
            // Having no target counts as being in the correct location.
            if (target == null)
                return true;
  
            var usable = target.GetComponent<AIUsable>();
            if (usable != null)
            {
                // A location with neither entrance nor exit passes from anywhere. Otherwise the
                // usable must be in the NPC's own building.
                if (usable.LocatedIn != null && usable.LocatedIn.entrance == null && usable.LocatedIn.exit == null)
                    return true;
                return usable.LocatedIn == NPCController.LocatedIn;
            }
            
            var player = target.GetComponent<CharacterController2D>();
            if (player != null)
            {
                if (player.LocatedIn != null && player.LocatedIn.entrance == null && player.LocatedIn.exit == null)
                    return true;
                return player.LocatedIn == NPCController.LocatedIn;
            }
            
            // Out-of-range indices also pass. Example: with 2 schedule days and CurrentDayIndex 2,
            // this returns true.
            if (CurrentDayIndex >= schedule.Length || CurrentActivityIndex >= schedule[CurrentDayIndex].dailyActivities.Count)
                return true;
            
            var expectedSchedule = schedule[CurrentDayIndex].dailyActivities[CurrentActivityIndex];
       
            // Used for targets that are neither usables nor characters: the NPC's building is
            // compared with the scheduled activity's InLocation.
            return NPCController.LocatedIn == expectedSchedule.InLocation;
        }
    }

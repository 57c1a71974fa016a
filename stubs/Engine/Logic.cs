// Plain stand-in for the unavailable engine: state machines and entities.
using System;
using System.Collections.Generic;

namespace Engine.Logic
{
    #region TState

    // A state: its id (>= 0) and its callbacks, any of which may be null.
    public struct TState
    {
        public delegate void EnterCallback();
        public delegate int LoopCallback(TTime elapsed);
        public delegate void LeaveCallback();

        public TState(int id, EnterCallback onEnter, LoopCallback onLoop, LeaveCallback onLeave)
        {
            Id = id;
            OnEnter = onEnter;
            OnLoop = onLoop;
            OnLeave = onLeave;
        }

        internal int Id { get; }
        internal EnterCallback OnEnter { get; }
        internal LoopCallback OnLoop { get; }
        internal LeaveCallback OnLeave { get; }
    }

    #endregion

    #region CStateMachine

    // Rules:
    // - Begin and ChangeState switch at once: the current state's leave runs (if a state is current),
    //   then the new state becomes current with loop time and count reset, then its enter runs.
    //   ChangeState to the current id re-enters it; on a stopped machine it just enters the state.
    // - Update adds elapsed to the loop time, counts the loop and runs the loop callback, which
    //   returns the next state id: the current id (or any negative id) stays, another id changes
    //   state. The return value is ignored if the callback itself changed or ended the machine.
    // - End runs the current state's leave; afterwards CurrentStateId is -1.
    // - Unknown ids throw.
    public class CStateMachine
    {
        private readonly Dictionary<int, TState> mStates = new Dictionary<int, TState>();
        private int mCurrentStateId = -1;
        private TTime mLoopTime;
        private int mLoopCount;

        public int CurrentStateId { get { return mCurrentStateId; } }
        public TTime CurrentStateLoopTime { get { return mLoopTime; } }
        public int CurrentStateLoopCount { get { return mLoopCount; } }

        // A state added again under the same id replaces the earlier one.
        public void AddState(TState state)
        {
            if (state.Id < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(state), "State ids must be >= 0.");
            }
            mStates[state.Id] = state;
        }

        public void Begin(int stateId)
        {
            ChangeState(stateId);
        }

        public void ChangeState(int stateId)
        {
            TState next;
            if (!mStates.TryGetValue(stateId, out next))
            {
                throw new InvalidOperationException("State " + stateId + " was not added.");
            }
            End();
            mCurrentStateId = stateId;
            mLoopTime = TTime.Zero;
            mLoopCount = 0;
            next.OnEnter?.Invoke();
        }

        public void End()
        {
            if (mCurrentStateId < 0)
            {
                return;
            }
            TState current = mStates[mCurrentStateId];
            current.OnLeave?.Invoke();
            mCurrentStateId = -1;
            mLoopTime = TTime.Zero;
            mLoopCount = 0;
        }

        public void Update(TTime elapsed)
        {
            if (mCurrentStateId < 0)
            {
                return;
            }
            int loopedId = mCurrentStateId;
            mLoopTime += elapsed;
            ++mLoopCount;
            TState.LoopCallback onLoop = mStates[loopedId].OnLoop;
            if (onLoop == null)
            {
                return;
            }
            int nextId = onLoop(elapsed);
            if (mCurrentStateId == loopedId && nextId != loopedId && nextId >= 0)
            {
                ChangeState(nextId);
            }
        }
    }

    #endregion

    #region CEntity

    public class CEntity
    {
        // Registers the entity in World under its id.
        public CEntity(int entityId)
        {
            Id = entityId;
            API.World.Register(this);
        }

        public int Id { get; }

        // Unregisters the entity from World.
        public virtual void Release()
        {
            API.World.Unregister(this);
        }

        public virtual void Update(TTime elapsed)
        {
        }
    }

    #endregion
}

namespace Engine.Logic.API
{
    #region World

    // Registry of the live entities by id.
    public static class World
    {
        private static readonly Dictionary<int, CEntity> mEntities = new Dictionary<int, CEntity>();
        private static int mLastEntityId;

        // Increasing ids from 1, skipping ids already registered; Clear starts them again.
        public static int CreateEntityId()
        {
            do
            {
                ++mLastEntityId;
            }
            while (mEntities.ContainsKey(mLastEntityId));
            return mLastEntityId;
        }

        // The entity as T, or null when there is none under that id or it is not a T.
        public static T GetEntityAs<T>(int entityId) where T : CEntity
        {
            CEntity entity;
            return mEntities.TryGetValue(entityId, out entity) ? entity as T : null;
        }

        public static void Clear()
        {
            mEntities.Clear();
            mLastEntityId = 0;
        }

        // A later entity under the same id takes its place.
        internal static void Register(CEntity entity)
        {
            mEntities[entity.Id] = entity;
        }

        // Removes the entity only if it is the one registered under its id.
        internal static void Unregister(CEntity entity)
        {
            CEntity registered;
            if (mEntities.TryGetValue(entity.Id, out registered) && registered == entity)
            {
                mEntities.Remove(entity.Id);
            }
        }
    }

    #endregion
}

// Plain stand-in for the unavailable engine: state machines and entities.
using System.Collections.Generic;

namespace Engine.Logic
{
    #region TState

    // A state: its id and its callbacks, any of which may be null.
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

    // Changing state runs the current state's leave, resets the loop time and count, then runs the new state's enter;
    // a loop callback returns the next state id.
    public class CStateMachine
    {
        private readonly Dictionary<int, TState> mStates = new Dictionary<int, TState>();
        private int mCurrentStateId = -1;
        private TTime mLoopTime;
        private int mLoopCount;

        public int CurrentStateId { get { return mCurrentStateId; } }
        public TTime CurrentStateLoopTime { get { return mLoopTime; } }
        public int CurrentStateLoopCount { get { return mLoopCount; } }

        public void AddState(TState state)
        {
            mStates[state.Id] = state;
        }

        public void Begin(int stateId)
        {
            ChangeState(stateId);
        }

        public void ChangeState(int stateId)
        {
            TState next = mStates[stateId];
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
            if (mCurrentStateId == loopedId && nextId != loopedId)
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
        private static readonly Dictionary<int, CEntity> sEntities = new Dictionary<int, CEntity>();
        private static int sLastEntityId;

        // Increasing ids from 1; Clear starts them again.
        public static int CreateEntityId()
        {
            return ++sLastEntityId;
        }

        // The entity as T, or null when there is none under that id or it is not a T.
        public static T GetEntityAs<T>(int entityId) where T : CEntity
        {
            CEntity entity;
            return sEntities.TryGetValue(entityId, out entity) ? entity as T : null;
        }

        public static void Clear()
        {
            sEntities.Clear();
            sLastEntityId = 0;
        }

        // A later entity under the same id takes its place.
        internal static void Register(CEntity entity)
        {
            sEntities[entity.Id] = entity;
        }

        internal static void Unregister(CEntity entity)
        {
            sEntities.Remove(entity.Id);
        }
    }

    #endregion
}

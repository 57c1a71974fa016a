/*
 * StorePosition pushes a position only if it lies at least mMinDistance from the newest one kept,
 * and RetrievePosition pops that newest one, so the list works as a stack.
 */
using System.Collections.Generic;
using Engine;

namespace TaskForce
{
    #region CPositionBuffer

    // The bot's undo trail: positions kept at least a minimum distance apart, handed back newest first.
    public class CPositionBuffer
    {
        #region Constructors

        public CPositionBuffer(float minDistance)
        {
            mMinDistance = minDistance;
        }

        #endregion

        #region Methods

        public void Clear()
        {
            mPositions.Clear();
        }

        public void StorePosition(TVector3 position)
        {
            // The first position is always kept; with minDistance 2, a point 1.5 from the newest
            // one is dropped, while one 2.0 away is added.
            if (mPositions.Count == 0 || (position - mPositions[mPositions.Count - 1]).Length >= mMinDistance)
            {
                mPositions.Add(position);
            }
        }

        public bool RetrievePosition(ref TVector3 position)
        {
            // On an empty buffer, position is left untouched and false is returned.
            if (mPositions.Count == 0)
            {
                return false;
            }
            position = mPositions[mPositions.Count - 1];
            mPositions.RemoveAt(mPositions.Count - 1);
            return true;
        }

        #endregion

        #region Member Variables

        private float mMinDistance;
        private List<TVector3> mPositions = new List<TVector3>();

        #endregion
    }

    #endregion
}

// Plain stand-in for the unavailable engine: physics. Characters are vertical capsules on flat ground; rays hit the
// capsules whose collision group collides with the ray's group. There is no scenery geometry.
using System;
using System.Collections.Generic;

namespace Engine.Physics
{
    #region TCollisionGroups

    public struct TCollisionGroups
    {
        public const int Scenery = 0;
        public const int Player = 1;
        public const int Bots = 2;
        public const int Bullets = 4;
    }

    #endregion

    public interface ICollisionData
    {
        bool IsCharacterController { get; }
        int BodyId { get; }
    }

    public interface ICollisionDetector
    {
        int RayCollisionGroupId { get; set; }
        int DefaultRayCollisionGroupId { get; }
        bool RayIntersectsAnything(TVector3 origin, TVector3 direction, float distance);
    }

    #region CCapsuleBody

    // A character's capsule: its foot position, height, radius and collision group.
    internal class CCapsuleBody : ICollisionData
    {
        public bool IsCharacterController { get { return true; } }
        public int BodyId { get; set; }
        public TVector3 Position { get; set; }
        public float Height { get; set; }
        public float Radius { get; set; }
        public int GroupId { get; set; }
        public bool Enabled { get; set; }

        // Distance along the ray to the capsule (taken as an upright cylinder), or -1 when it misses.
        public float Intersect(TVector3 origin, TVector3 direction, float distance)
        {
            float dx = origin.X - Position.X, dz = origin.Z - Position.Z;
            float a = direction.X * direction.X + direction.Z * direction.Z;
            float b = 2f * (dx * direction.X + dz * direction.Z);
            float c = dx * dx + dz * dz - Radius * Radius;
            float t;
            if (a < 1e-6f)
            {
                t = c <= 0f ? 0f : -1f;
            }
            else
            {
                float discriminant = b * b - 4f * a * c;
                if (discriminant < 0f)
                {
                    return -1f;
                }
                float root = (float)Math.Sqrt(discriminant);
                t = (-b - root) / (2f * a);
                if (t < 0f)
                {
                    t = (-b + root) / (2f * a) >= 0f ? 0f : -1f;
                }
            }
            if (t < 0f || t > distance)
            {
                return -1f;
            }
            float y = origin.Y + direction.Y * t;
            return y >= Position.Y && y <= Position.Y + Height ? t : -1f;
        }
    }

    #endregion

    #region CCollisionDetector

    internal class CCollisionDetector : ICollisionDetector
    {
        public CCollisionDetector()
        {
            RayCollisionGroupId = DefaultRayCollisionGroupId;
        }

        public int RayCollisionGroupId { get; set; }
        public int DefaultRayCollisionGroupId { get { return TCollisionGroups.Bullets; } }

        public bool RayIntersectsAnything(TVector3 origin, TVector3 direction, float distance)
        {
            return CastRay(origin, direction, distance, out float hitDistance) != null;
        }

        // The nearest enabled capsule the ray hits, or null.
        public CCapsuleBody CastRay(TVector3 origin, TVector3 direction, float distance, out float hitDistance)
        {
            CCapsuleBody nearest = null;
            hitDistance = distance;
            foreach (CCapsuleBody body in Engine.Physics.API.Simulator.Bodies)
            {
                if (body.Enabled && Engine.Physics.API.Simulator.GroupsCollide(body.GroupId, RayCollisionGroupId))
                {
                    float t = body.Intersect(origin, direction, distance);
                    if (t >= 0f && t <= hitDistance)
                    {
                        hitDistance = t;
                        nearest = body;
                    }
                }
            }
            return nearest;
        }
    }

    #endregion
}

namespace Engine.Physics.API
{
    #region Simulator

    public static class Simulator
    {
        public static ICollisionDetector CollisionDetector { get { return sDetector; } }
        public static bool RigidBodyRendererEnabled { get; set; }

        public static void Reset()
        {
            sDisabled.Clear();
            sBodies.Clear();
            sDetector = new CCollisionDetector();
        }

        public static void EnableCollisions(int group1, int group2, bool enable)
        {
            long key = Key(group1, group2);
            if (enable) sDisabled.Remove(key);
            else sDisabled.Add(key);
        }

        // Groups collide unless disabled; the scenery group collides with no capsule (scenery-only rays).
        internal static bool GroupsCollide(int group1, int group2)
        {
            return group1 != TCollisionGroups.Scenery && group2 != TCollisionGroups.Scenery && !sDisabled.Contains(Key(group1, group2));
        }

        private static long Key(int group1, int group2)
        {
            return group1 < group2 ? ((long)group1 << 32) | (uint)group2 : ((long)group2 << 32) | (uint)group1;
        }

        internal static List<CCapsuleBody> Bodies { get { return sBodies; } }
        internal static CCollisionDetector Detector { get { return sDetector; } }

        private static HashSet<long> sDisabled = new HashSet<long>();
        private static List<CCapsuleBody> sBodies = new List<CCapsuleBody>();
        private static CCollisionDetector sDetector = new CCollisionDetector();
    }

    #endregion
}

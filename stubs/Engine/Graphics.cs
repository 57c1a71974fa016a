// Plain stand-in for the unavailable engine: graphics. Nothing is drawn; particle emitters keep their values and the
// cameras compute their vectors, frustum tests and projection onto a 1280x720 screen.
using System;

namespace Engine.Graphics
{
    public interface IParticleEmitter
    {
        float Rate { get; set; }
        TVector3 Position { get; set; }
    }

    internal class CParticleEmitter : IParticleEmitter
    {
        public float Rate { get; set; }
        public TVector3 Position { get; set; }
    }

    public interface IFreeCamera : ICamera
    {
    }

    public interface IThirdPersonCamera : ICamera
    {
        bool Enabled { get; }
        bool AutoUpdatePosition { get; set; }
        int ListenerIndex { get; set; }
        float ListenerDistanceFactor { get; set; }
        TVector3 Target { get; set; }
        float TargetHeightOffset { get; }
        TVector3 Position { get; }
        TVector3 LookAtVector { get; }
        TVector3 RightVector { get; }
        void ResetRotation();
        void LookHorizontal(TAngle angle, bool relative);
        void LookVertical(TAngle angle, bool relative, bool clamp);
        bool SphereInFrustum(TVector3 center, float radius);
        bool CapsuleInFrustum(TVector3 position, float height, float radius);
    }

    #region CThirdPersonCamera

    // A camera orbiting its target at a distance, turned by a horizontal and a vertical angle.
    internal class CThirdPersonCamera : IThirdPersonCamera
    {
        public CThirdPersonCamera(float distance, float pitchDegrees)
        {
            mDistance = distance;
            mDefaultPitch = pitchDegrees * (float)Math.PI / 180f;
            ResetRotation();
        }

        public bool Enabled { get; set; }
        public bool AutoUpdatePosition { get; set; }
        public int ListenerIndex { get; set; }
        public float ListenerDistanceFactor { get; set; }
        public TVector3 Target { get; set; }
        public float TargetHeightOffset { get { return 1.5f; } }
        public TVector3 Position { get { return Target - LookAtVector * mDistance; } }

        public TVector3 LookAtVector
        {
            get
            {
                TVector3 horizontal = new TAngle(mYaw, TAngle.EUnits.Radians).GetDirectionXZ();
                float cos = (float)Math.Cos(mPitch);
                return new TVector3(horizontal.X * cos, -(float)Math.Sin(mPitch), horizontal.Z * cos);
            }
        }

        public TVector3 RightVector { get { return LookAtVector.Cross(new TVector3(0f, 1f, 0f)).GetNormalized(); } }
        private TVector3 UpVector { get { return RightVector.Cross(LookAtVector).GetNormalized(); } }

        public void ResetRotation()
        {
            mYaw = 0f;
            mPitch = mDefaultPitch;
        }

        public void LookHorizontal(TAngle angle, bool relative)
        {
            float radians = angle.ToDegrees(false) * (float)Math.PI / 180f;
            mYaw = relative ? mYaw + radians : radians;
        }

        public void LookVertical(TAngle angle, bool relative, bool clamp)
        {
            float radians = angle.ToDegrees(false) * (float)Math.PI / 180f;
            mPitch = relative ? mPitch + radians : radians;
            if (clamp)
            {
                mPitch = Math.Clamp(mPitch, -1.4f, 1.4f);
            }
        }

        // In front of the camera, within the field of view (90 degrees) and 100 m.
        public bool SphereInFrustum(TVector3 center, float radius)
        {
            TVector3 toCenter = center - Position;
            float distance = toCenter.Length;
            if (distance <= radius)
            {
                return true;
            }
            if (distance - radius > 100f)
            {
                return false;
            }
            float along = Dot(toCenter, LookAtVector);
            float angle = (float)Math.Acos(Math.Clamp(along / distance, -1f, 1f));
            float spread = (float)Math.Asin(Math.Min(1f, radius / distance));
            return angle - spread <= HalfFieldOfView;
        }

        public bool CapsuleInFrustum(TVector3 position, float height, float radius)
        {
            return SphereInFrustum(position + new TVector3(0f, height * 0.5f, 0f), Math.Max(radius, height * 0.5f));
        }

        public TVector2 Project3dTo2d(TVector3 position)
        {
            TVector3 d = position - Position;
            float z = Math.Max(0.01f, Dot(d, LookAtVector));
            float scale = 640f / (float)Math.Tan(HalfFieldOfView);
            return new TVector2(640f + Dot(d, RightVector) / z * scale, 360f - Dot(d, UpVector) / z * scale);
        }

        private static float Dot(TVector3 a, TVector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        private const float HalfFieldOfView = (float)(Math.PI / 4);

        private float mDistance;
        private float mDefaultPitch;
        private float mYaw;
        private float mPitch;
    }

    #endregion
}

namespace Engine.Graphics.API
{
    public static class SceneManager
    {
        public static TVector3 FlatShadowsDirection { get; set; }

        public static IParticleEmitter CreateParticleEmitter(string particleSystemName, TVector3 position)
        {
            return new CParticleEmitter { Position = position };
        }

        public static void DrawLine(TVector3 start, TVector3 end, TColor startColor, TColor endColor)
        {
        }
    }

    public static class CameraManager
    {
        // The text renderer has no free camera.
        public static T GetCamera<T>(string name) where T : class, ICamera
        {
            return null;
        }
    }
}

/*
 * Particle emitter ids: Blood is 1 and Smoke is 2.
 */
namespace TaskForce
{
    public enum EParticleEmitterId
    {
        Blood = 1,
        Smoke
    }
}

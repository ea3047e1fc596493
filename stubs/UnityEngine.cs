// A stand-in for the game's engine, not the engine: only what the mod calls.
namespace UnityEngine
{
    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int CeilToInt(float value) => (int)System.Math.Ceiling(value);
    }
}

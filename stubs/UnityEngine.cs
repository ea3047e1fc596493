// A stand-in for the game, not the game.

namespace UnityEngine;

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
    public static int CeilToInt(float value) => (int)Math.Ceiling(value);
}

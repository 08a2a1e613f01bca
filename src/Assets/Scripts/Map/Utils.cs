using UnityEngine;

public static class Utils
{
    /// <summary>Brick files place bricks by their lowest corner, with Z up.</summary>
    public static class BB
    {
        /// <summary>A quarter turn (90 or 270 degrees) swaps the file's X and Y size.</summary>
        public static Vector3 CorrectScale(Vector3 scale, int rotation)
        {
            int r = ((rotation % 360) + 360) % 360;
            return r == 90 || r == 270 ? new Vector3(scale.y, scale.x, scale.z) : scale;
        }

        /// <summary>Unity's centre position to the file's corner position, given the file-space scale.</summary>
        public static Vector3 ToBB(Vector3 position, Vector3 scale)
        {
            return Math.SwapYZ(position) - scale / 2f;
        }
    }

    public static class Math
    {
        public static Vector3 SwapYZ(Vector3 v)
        {
            return new Vector3(v.x, v.z, v.y);
        }
    }
}

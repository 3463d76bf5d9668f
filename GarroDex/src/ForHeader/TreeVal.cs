using System;

namespace ForHeader
{
    /// <summary>
    /// Three float components (Lab as L, a, b or XYZ as X, Y, Z).
    /// </summary>
    [Serializable]
    public struct TreeVal
    {
        public float x;
        public float y;
        public float z;

        public TreeVal(double x, double y, double z)
        {
            this.x = (float)x;
            this.y = (float)y;
            this.z = (float)z;
        }
    }
}

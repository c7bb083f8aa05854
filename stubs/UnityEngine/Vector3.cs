/*
 * Stand-in for the engine's Vector3: three float fields, formatted as (x, y, z) in invariant
 * culture with the format given to each component.
 */
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector3 : IFormattable
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString() => ToString("F2", CultureInfo.InvariantCulture);

        public string ToString(string format, IFormatProvider formatProvider) =>
            "(" + x.ToString(format, CultureInfo.InvariantCulture) + ", " +
            y.ToString(format, CultureInfo.InvariantCulture) + ", " +
            z.ToString(format, CultureInfo.InvariantCulture) + ")";
    }
}

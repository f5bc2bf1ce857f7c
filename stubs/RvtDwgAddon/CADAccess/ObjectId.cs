// Stand-in for the steel modeler's database access (Autodesk.AdvanceSteel.CADLink.Database): object ids.
using System;

namespace Autodesk.AdvanceSteel.CADLink.Database
{
    /// <summary>
    /// Id of an object in a steel model database; kNull stands for no object.
    /// </summary>
    public struct ObjectId : IEquatable<ObjectId>
    {
        internal ObjectId(long value)
        {
            Value = value;
        }

        public static ObjectId kNull => new ObjectId(0);

        internal long Value { get; }

        public bool Equals(ObjectId other) => Value == other.Value;

        public override bool Equals(object obj) => obj is ObjectId && Equals((ObjectId)obj);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString("X");

        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);

        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
    }
}

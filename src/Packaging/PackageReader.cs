/*
 * Extends BinaryReader with readers for engine value types, each read as a fixed sequence of
 * primitives. Every array has the same layout: an Int32 count, then the elements. ReadUnityType
 * chooses among these readers by type, and it throws for any type it does not list.
 */
using System;
using System.IO;
using System.Text;

using UnityEngine;

namespace ColossalFramework.Packaging
{
    /// <summary>
    /// Reads what PackageWriter writes, in the same order.
    /// </summary>
    public class PackageReader : BinaryReader
    {
        /// <summary>
        /// The encoding applies to ReadString's length-prefixed strings, so the writer must use
        /// UTF-8 as well.
        /// </summary>
        public PackageReader(Stream stream)
            : base(stream, Encoding.UTF8)
        {
        }

        /// <summary>
        /// The checksum of a referenced asset, empty for none.
        /// </summary>
        public string ReadAsset()
        {
            // A checksum is just a length-prefixed string, so an empty string costs a single byte.
            return ReadString();
        }

        public Vector2 ReadVector2()
        {
            // C# evaluates arguments from left to right, so the components are read in x, y order.
            return new Vector2(ReadSingle(), ReadSingle());
        }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Vector4 ReadVector4()
        {
            return new Vector4(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Quaternion ReadQuaternion()
        {
            // The values are read as x, y, z, w and are not normalized.
            return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Color ReadColor()
        {
            // The channels are read as floats in r, g, b, a order.
            return new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Matrix4x4 ReadMatrix4x4()
        {
            var m = new Matrix4x4();
            for (var i = 0; i < 16; ++i)
            {
                // i / 4 is the row and i % 4 is the column, so the values are read row by row. For
                // example, i = 6 fills m[1, 2].
                m[i / 4, i % 4] = ReadSingle();
            }
            return m;
        }

        public BoneWeight ReadBoneWeight()
        {
            var w = new BoneWeight();
            // The four bone indices come first, then the four weights.
            w.boneIndex0 = ReadInt32();
            w.boneIndex1 = ReadInt32();
            w.boneIndex2 = ReadInt32();
            w.boneIndex3 = ReadInt32();
            w.weight0 = ReadSingle();
            w.weight1 = ReadSingle();
            w.weight2 = ReadSingle();
            w.weight3 = ReadSingle();
            return w;
        }

        public DateTime ReadDateTime()
        {
            // The Int64 is the DateTime.ToBinary form, so the DateTimeKind is restored along with
            // the ticks.
            return DateTime.FromBinary(ReadInt64());
        }

        private T[] ReadArray<T>(Func<T> read)
        {
            // A count of zero gives an empty array, not null. A negative count makes the
            // allocation throw OverflowException.
            var array = new T[ReadInt32()];
            for (var i = 0; i < array.Length; ++i)
            {
                array[i] = read();
            }
            return array;
        }

        public bool[] ReadBooleanArray() { return ReadArray(ReadBoolean); }
        /// <summary>
        /// ReadBytes may return fewer bytes than the count when the stream ends early.
        /// </summary>
        public byte[] ReadByteArray() { return ReadBytes(ReadInt32()); }
        public int[] ReadInt32Array() { return ReadArray(ReadInt32); }
        public float[] ReadSingleArray() { return ReadArray(ReadSingle); }
        public string[] ReadStringArray() { return ReadArray(ReadString); }
        public Vector2[] ReadVector2Array() { return ReadArray(ReadVector2); }
        public Vector3[] ReadVector3Array() { return ReadArray(ReadVector3); }
        public Vector4[] ReadVector4Array() { return ReadArray(ReadVector4); }
        public Quaternion[] ReadQuaternionArray() { return ReadArray(ReadQuaternion); }
        public Color[] ReadColorArray() { return ReadArray(ReadColor); }
        public Matrix4x4[] ReadMatrix4x4Array() { return ReadArray(ReadMatrix4x4); }
        public BoneWeight[] ReadBoneWeightArray() { return ReadArray(ReadBoneWeight); }

        /// <summary>
        /// The reverse of PackageWriter.WriteUnityType. A Package.Asset comes back as its checksum,
        /// which only the package can resolve.
        /// </summary>
        public object ReadUnityType(Type type)
        {
            // Enums are tested first and always read as an Int32, whatever their underlying type.
            if (type.IsEnum) return Enum.ToObject(type, ReadInt32());
            if (type == typeof(bool)) return ReadBoolean();
            if (type == typeof(byte)) return ReadByte();
            if (type == typeof(int)) return ReadInt32();
            if (type == typeof(uint)) return ReadUInt32();
            if (type == typeof(ulong)) return ReadUInt64();
            if (type == typeof(float)) return ReadSingle();
            if (type == typeof(string)) return ReadString();
            if (type == typeof(bool[])) return ReadBooleanArray();
            if (type == typeof(byte[])) return ReadByteArray();
            if (type == typeof(int[])) return ReadInt32Array();
            if (type == typeof(float[])) return ReadSingleArray();
            if (type == typeof(string[])) return ReadStringArray();
            if (type == typeof(DateTime)) return ReadDateTime();
            // Only the checksum string is returned here; turning it into an asset takes the
            // package.
            if (type == typeof(Package.Asset)) return ReadAsset();
            if (type == typeof(Vector2)) return ReadVector2();
            if (type == typeof(Vector3)) return ReadVector3();
            if (type == typeof(Vector4)) return ReadVector4();
            if (type == typeof(Color)) return ReadColor();
            if (type == typeof(Matrix4x4)) return ReadMatrix4x4();
            if (type == typeof(Quaternion)) return ReadQuaternion();
            if (type == typeof(Vector2[])) return ReadVector2Array();
            if (type == typeof(Vector3[])) return ReadVector3Array();
            if (type == typeof(Vector4[])) return ReadVector4Array();
            if (type == typeof(Color[])) return ReadColorArray();
            if (type == typeof(Matrix4x4[])) return ReadMatrix4x4Array();
            if (type == typeof(Quaternion[])) return ReadQuaternionArray();
            // A type with no matching case throws NotSupportedException.
            throw new NotSupportedException("Cannot read " + type + " as an engine type");
        }
    }
}

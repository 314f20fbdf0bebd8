/*
 * Turns package asset data into bytes on a stream by extending BinaryWriter with overloads for
 * engine structs, typed arrays, dates and asset references. Every struct overload breaks its value
 * down to BinaryWriter's float or int writes. Each array overload goes through WriteArray with the
 * matching element overload. WriteUnityType receives a boxed value whose type is only known at run
 * time and picks the overload for it by testing the type.
 */
using System;
using System.IO;
using System.Text;

using UnityEngine;

namespace ColossalFramework.Packaging
{
    /// <summary>
    /// Writes an asset's contents: BinaryWriter's little-endian values, engine value types as their
    /// floats in declaration order, arrays as their length and then each element, and an asset reference
    /// as the referenced asset's checksum (empty for none), which PackageReader.ReadAsset and
    /// Package.InstantiateByChecksum resolve again in the same package.
    /// </summary>
    public class PackageWriter : BinaryWriter
    {
        /// <summary>
        /// Strings are written as UTF-8 after BinaryWriter's variable-length byte count, so
        /// whatever reads them back must use the same encoding; disposing the writer also closes
        /// the stream.
        /// </summary>
        public PackageWriter(Stream stream)
            : base(stream, Encoding.UTF8)
        {
        }

        public void Write(Package.Asset asset)
        {
            // The cast to object makes this a plain reference test, so no == operator defined on
            // Asset takes part; a missing asset still writes a string, an empty one, so the field
            // always takes space in the stream.
            Write((object)asset == null ? string.Empty : asset.checksum);
        }

        public void Write(Vector2 v)
        {
            // Each float is 4 bytes, so a Vector2 takes 8 bytes: x first, then y.
            Write(v.x);
            Write(v.y);
        }

        public void Write(Vector3 v)
        {
            // 12 bytes in x, y, z order.
            Write(v.x);
            Write(v.y);
            Write(v.z);
        }

        public void Write(Vector4 v)
        {
            // 16 bytes in x, y, z, w order.
            Write(v.x);
            Write(v.y);
            Write(v.z);
            Write(v.w);
        }

        public void Write(Quaternion q)
        {
            // The components go in x, y, z, w order, with w last, in the same layout as Vector4.
            Write(q.x);
            Write(q.y);
            Write(q.z);
            Write(q.w);
        }

        public void Write(Color c)
        {
            // Channels are the floats r, g, b, a (16 bytes), not 0-255 bytes.
            Write(c.r);
            Write(c.g);
            Write(c.b);
            Write(c.a);
        }

        public void Write(Matrix4x4 m)
        {
            // Writes 16 floats (64 bytes) row by row.
            for (var i = 0; i < 16; ++i)
            {
                // The indexer is [row, column], so i / 4 selects the row and i % 4 the column; for
                // example i = 6 writes m[1, 2], and i = 0 to 3 cover row 0.
                Write(m[i / 4, i % 4]);
            }
        }

        public void Write(BoneWeight w)
        {
            // The four int bone indices come first, then the four float weights, 32 bytes in all,
            // rather than each index next to its weight.
            Write(w.boneIndex0);
            Write(w.boneIndex1);
            Write(w.boneIndex2);
            Write(w.boneIndex3);
            Write(w.weight0);
            Write(w.weight1);
            Write(w.weight2);
            Write(w.weight3);
        }

        public void Write(DateTime d)
        {
            // ToBinary packs the ticks and the DateTime kind into one 64-bit value, so the local,
            // UTC or unspecified kind is kept alongside the time.
            Write(d.ToBinary());
        }

        /// <summary>
        /// The array must not be null, because its Length is read first; an empty array writes only
        /// the 4-byte count 0.
        /// </summary>
        private void WriteArray<T>(T[] array, Action<T> write)
        {
            // The count is a 4-byte int written before the elements, so a reader knows how many
            // follow; for example a Vector3[] of 2 takes 4 + 2 * 12 = 28 bytes.
            Write(array.Length);
            foreach (var item in array)
            {
                write(item);
            }
        }

        /// <summary>
        /// The method group Write is resolved by the Action&lt;T&gt; it has to match, so each array
        /// overload passes the element overload of the same type. For example, bool[] passes
        /// Write(bool).
        /// </summary>
        public void Write(bool[] array) { WriteArray(array, Write); }
        public void Write(int[] array) { WriteArray(array, Write); }
        public void Write(float[] array) { WriteArray(array, Write); }
        public void Write(string[] array) { WriteArray(array, Write); }
        public void Write(Vector2[] array) { WriteArray(array, Write); }
        public void Write(Vector3[] array) { WriteArray(array, Write); }
        public void Write(Vector4[] array) { WriteArray(array, Write); }
        public void Write(Quaternion[] array) { WriteArray(array, Write); }
        public void Write(Color[] array) { WriteArray(array, Write); }
        public void Write(Matrix4x4[] array) { WriteArray(array, Write); }
        public void Write(BoneWeight[] array) { WriteArray(array, Write); }

        /// <summary>
        /// A value of one of the types that PackageSerializer.IsUnityType accepts; an enum as its int
        /// value and a byte array with its length. A GameObject never comes here: the serializer stores
        /// it as an asset of its own and writes the reference.
        /// </summary>
        public void WriteUnityType(object value)
        {
            // The enum test has to come first: a boxed enum does not match "is int", so it would
            // otherwise reach the throw at the end. Convert.ToInt32 throws on a null value or on
            // an enum value outside the int range. A byte[] gets its length written by hand
            // because BinaryWriter's own Write(byte[]) writes only the raw bytes.
            if (value.GetType().IsEnum) Write(Convert.ToInt32(value));
            else if (value is bool) Write((bool)value);
            else if (value is byte) Write((byte)value);
            else if (value is int) Write((int)value);
            else if (value is uint) Write((uint)value);
            else if (value is ulong) Write((ulong)value);
            else if (value is float) Write((float)value);
            else if (value is string) Write((string)value);
            else if (value is bool[]) Write((bool[])value);
            else if (value is byte[]) { Write(((byte[])value).Length); Write((byte[])value); }
            else if (value is int[]) Write((int[])value);
            else if (value is float[]) Write((float[])value);
            else if (value is string[]) Write((string[])value);
            else if (value is DateTime) Write((DateTime)value);
            else if (value is Package.Asset) Write((Package.Asset)value);
            else if (value is Vector2) Write((Vector2)value);
            else if (value is Vector3) Write((Vector3)value);
            else if (value is Vector4) Write((Vector4)value);
            else if (value is Color) Write((Color)value);
            else if (value is Matrix4x4) Write((Matrix4x4)value);
            else if (value is Quaternion) Write((Quaternion)value);
            else if (value is Vector2[]) Write((Vector2[])value);
            else if (value is Vector3[]) Write((Vector3[])value);
            else if (value is Vector4[]) Write((Vector4[])value);
            else if (value is Color[]) Write((Color[])value);
            else if (value is Matrix4x4[]) Write((Matrix4x4[])value);
            else if (value is Quaternion[]) Write((Quaternion[])value);
            else throw new NotSupportedException("Cannot write " + value.GetType() + " as an engine type");
        }
    }
}

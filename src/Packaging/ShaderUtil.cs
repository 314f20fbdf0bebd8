using UnityEngine;

namespace ColossalFramework.Packaging
{
    /// <summary>
    /// The shader properties that a packaged material keeps, by kind.
    /// </summary>
    public static class ShaderUtil
    {
        public static readonly string[] colorProps = { "_Color", "_SpecColor", "_EmissionColor", "_ReflectColor" };
        public static readonly string[] vectorProps = { "_TilingOffset", "_ScrollSpeed" };
        public static readonly string[] floatProps = { "_Cutoff", "_Glossiness", "_Metallic", "_Shininess", "_BumpScale" };
        public static readonly string[] textureProps = { "_MainTex", "_BumpMap", "_SpecGlossMap", "_EmissionMap", "_XYSMap", "_ACIMap", "_XYCAMap", "_APRMap" };

        /// <summary>
        /// How many of the listed properties the material has: the entries that PackageSerializer writes.
        /// </summary>
        public static int CountBoundProperties(Material material)
        {
            return Count(material, colorProps) + Count(material, vectorProps) + Count(material, floatProps) + Count(material, textureProps);
        }

        private static int Count(Material material, string[] props)
        {
            var count = 0;
            for (var i = 0; i < props.Length; ++i)
            {
                if (material.HasProperty(props[i]))
                {
                    ++count;
                }
            }
            return count;
        }
    }
}

/*
 * Lets callers replace the Output of compiler results, which CompilerResults exposes read-only, by
 * writing its private field through reflection.
 */
namespace ColossalFramework.Plugins
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Specialized;
    using System.Reflection;

    [Serializable]
    internal class SettableOutputCompilerResults : CompilerResults
    {
        public SettableOutputCompilerResults(TempFileCollection tempFiles) : base(tempFiles)
        {
        }

        public new StringCollection Output
        {
            get => base.Output;
            set
            {
                var fieldInfo = typeof(CompilerResults).GetField("output", BindingFlags.NonPublic | BindingFlags.Instance);
                // Throws MissingFieldException if CompilerResults has no such field.
                if (fieldInfo == null)
                {
                    throw new MissingFieldException("output");
                }
                fieldInfo.SetValue(this, value);
            }
        }
    }
}

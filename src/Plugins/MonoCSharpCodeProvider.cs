/*
 * Supplies a C# code provider whose obsolete CreateCompiler returns a MonoCSharpCompiler instead
 * of the base compiler.
 */
namespace ColossalFramework.Plugins
{
    using Microsoft.CSharp;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;

    [DesignerCategory("")]
    internal class MonoCSharpCodeProvider : CSharpCodeProvider
    {
        [Obsolete("Use CodeDomProvider class")]
        public override ICodeCompiler CreateCompiler()
        {
            return new MonoCSharpCompiler();
        }
    }
}

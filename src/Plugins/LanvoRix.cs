namespace ColossalFramework.Plugins
{
    using Microsoft.CSharp;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;

    [DesignerCategory("")]
    internal class LanvoRix : CSharpCodeProvider
    {
        [Obsolete("Use CodeDomProvider class")]
        public override ICodeCompiler CreateCompiler()
        {
            return new CalraTor();
        }
    }
}

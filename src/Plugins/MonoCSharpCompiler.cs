/*
 * Compiles C# for the code-provider interface by starting the external mcs compiler as a child
 * process. The file-batch method does all the real work: the single-file call wraps it, and the
 * source overloads first write each string to a temporary .cs file. It builds mcs arguments from
 * CompilerParameters, collects every output line, and turns the lines the message pattern matches
 * into CompilerErrors. It returns the assembly only when mcs exits with 0 and the output file
 * exists.
 */
namespace ColossalFramework.Plugins
{
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// The C# compiler behind MonoCSharpCodeProvider: runs the machine's Mono C# compiler (mcs) in a child process and
    /// reads its messages back into a SettableOutputCompilerResults.
    /// </summary>
    internal class MonoCSharpCompiler : ICodeCompiler
    {
        static readonly Regex kMessage = new Regex(@"^(?<file>.*?)\((?<line>\d+),(?<column>\d+)\): (?<kind>error|warning) (?<number>\w+): (?<text>.*)$");

        public CompilerResults CompileAssemblyFromFile(CompilerParameters options, string fileName)
        {
            return CompileAssemblyFromFileBatch(options, new[] { fileName });
        }

        public CompilerResults CompileAssemblyFromFileBatch(CompilerParameters options, string[] fileNames)
        {
            // The results share the options' TempFileCollection, so temporary sources and outputs
            // are deleted together with them.
            SettableOutputCompilerResults results = new SettableOutputCompilerResults(options.TempFiles);
            // The keep flag is the opposite of GenerateInMemory: a DLL meant for disk stays when
            // the temp files are deleted, while a DLL loaded into memory is treated as disposable.
            if (string.IsNullOrEmpty(options.OutputAssembly))
                options.OutputAssembly = options.TempFiles.AddExtension(options.GenerateExecutable ? "exe" : "dll", !options.GenerateInMemory);

            StringBuilder args = new StringBuilder();
            args.Append(options.GenerateExecutable ? "-target:exe" : "-target:library");
            args.Append(" -nologo -out:").Append(Quote(options.OutputAssembly));
            if (options.IncludeDebugInformation)
                args.Append(" -debug");
            if (options.TreatWarningsAsErrors)
                args.Append(" -warnaserror");
            // A negative level, which is CompilerParameters' default, leaves the choice to mcs.
            if (options.WarningLevel >= 0)
                args.Append(" -warn:").Append(options.WarningLevel);
            foreach (string reference in options.ReferencedAssemblies)
                args.Append(" -r:").Append(Quote(reference));
            // Extra options are added unquoted and unchanged, so they can hold several switches.
            if (!string.IsNullOrEmpty(options.CompilerOptions))
                args.Append(' ').Append(options.CompilerOptions);
            foreach (string fileName in fileNames)
                args.Append(' ').Append(Quote(fileName));

            ProcessStartInfo startInfo = new ProcessStartInfo("mcs", args.ToString());
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            using (Process process = Process.Start(startInfo))
            {
                // The whole output is read before WaitForExit; stdout comes first, then stderr.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                results.NativeCompilerReturnValue = process.ExitCode;
                // Splitting on both characters and dropping empty entries turns CRLF endings into
                // single lines with no blank ones between them.
                foreach (string line in output.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Every line goes into Output, even ones that are not messages, while only
                    // lines that match the pattern also become errors or warnings.
                    results.Output.Add(line);
                    Match match = kMessage.Match(line);
                    if (match.Success)
                    {
                        CompilerError error = new CompilerError(match.Groups["file"].Value, int.Parse(match.Groups["line"].Value), int.Parse(match.Groups["column"].Value), match.Groups["number"].Value, match.Groups["text"].Value);
                        error.IsWarning = match.Groups["kind"].Value == "warning";
                        results.Errors.Add(error);
                    }
                }
            }

            // A non-zero exit code or a missing output file leaves both CompiledAssembly and
            // PathToAssembly unset, and the caller has to look at Errors.
            if (results.NativeCompilerReturnValue == 0 && File.Exists(options.OutputAssembly))
            {
                // Loading from bytes does not hold the file open, so the temporary DLL can still
                // be deleted.
                if (options.GenerateInMemory)
                    results.CompiledAssembly = Assembly.Load(File.ReadAllBytes(options.OutputAssembly));
                else
                    results.PathToAssembly = options.OutputAssembly;
            }
            return results;
        }

        public CompilerResults CompileAssemblyFromSource(CompilerParameters options, string source)
        {
            return CompileAssemblyFromSourceBatch(options, new[] { source });
        }

        public CompilerResults CompileAssemblyFromSourceBatch(CompilerParameters options, string[] sources)
        {
            string[] fileNames = new string[sources.Length];
            for (int i = 0; i < sources.Length; i++)
            {
                // Each source gets its own temp name from its index, such as base.0.cs and
                // base.1.cs, and the files are kept only when the collection keeps files.
                fileNames[i] = options.TempFiles.AddExtension(i + ".cs", options.TempFiles.KeepFiles);
                File.WriteAllText(fileNames[i], sources[i]);
            }
            return CompileAssemblyFromFileBatch(options, fileNames);
        }

        public CompilerResults CompileAssemblyFromDom(CompilerParameters options, CodeCompileUnit compilationUnit)
        {
            // Only file and source input are supported; both code-DOM overloads throw.
            throw new NotSupportedException("Compiling from a code DOM is not supported.");
        }

        public CompilerResults CompileAssemblyFromDomBatch(CompilerParameters options, CodeCompileUnit[] compilationUnits)
        {
            throw new NotSupportedException("Compiling from a code DOM is not supported.");
        }

        static string Quote(string path)
        {
            // Wrapping the path in quotes keeps a path that contains spaces as one argument.
            return "\"" + path + "\"";
        }
    }
}

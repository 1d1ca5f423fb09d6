/*
 * These tests start the example under mono from a fresh temporary copy of its build output. They
 * check its exit code, its printed lines, its error text and the proxy DLL left beside it. xUnit
 * builds a new instance for each test, so the constructor and Dispose give every test its own
 * folder. Most tests run the example once to build the proxy. They then change the template,
 * delete it or reset file times, and run it again to see whether the proxy is reused, rebuilt or
 * refused.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests
{
    // Runs the example, the host's stand-in, under mono in a fresh folder, as a host would start the plug-in.
    public class ExampleRunTests : IDisposable
    {
        private const string ProxyDllName = "6535aeba01d84cf58c05233a022650b3_Proxy.dll";

        /// <summary>
        /// Each of the four jobs is expected to print one line: its name plus the same fixed
        /// suffix, in the order the example calls them.
        /// </summary>
        private static readonly string[] ExpectedLines = new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" }
            .Select(methodName => methodName + " 6535aeba01d84cf58c05233a022650b3 13.0.613.0").ToArray();

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "example-" + Guid.NewGuid().ToString("N"));

        public ExampleRunTests()
        {
            // Single throws if the ExampleOutput metadata is missing or repeated, so the test
            // fails before any folder is created.
            string exampleOutput = typeof(ExampleRunTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .Single(attribute => attribute.Key == "ExampleOutput").Value;
            Directory.CreateDirectory(_folder);
            // A proxy left by an earlier start of the example is not copied: each test starts without one.
            foreach (string file in Directory.GetFiles(exampleOutput).Where(file => !file.Contains("_Proxy.dll")))
            {
                File.Copy(file, Path.Combine(_folder, Path.GetFileName(file)));
            }
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string ProxyDllPath => Path.Combine(_folder, ProxyDllName);

        private string TemplatePath => Path.Combine(_folder, "ProxyDllTemplate.tpl");

        private (int ExitCode, string[] Lines, string Error) RunExample()
        {
            // Started from another working folder: the plug-in and the template are found beside the executable.
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", Path.Combine(_folder, "Example.exe"))
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // RemoveEmptyEntries drops the empty entry after the final newline, so the count
                // matches the printed lines.
                return (process.ExitCode, output.Split('\n', StringSplitOptions.RemoveEmptyEntries), error);
            }
        }

        [Fact]
        public void FirstStartBuildsProxyAndCallsEveryJob()
        {
            var run = RunExample();

            Assert.True(run.ExitCode == 0, run.Error);
            Assert.Equal(ExpectedLines, run.Lines);
            Assert.True(File.Exists(ProxyDllPath));
        }

        [Fact]
        public void BuiltProxyIsLoadedWhenTemplateIsGone()
        {
            RunExample();
            // With the template gone, the second run can only succeed by loading the proxy the
            // first run built.
            File.Delete(TemplatePath);

            var run = RunExample();

            Assert.True(run.ExitCode == 0, run.Error);
            Assert.Equal(ExpectedLines, run.Lines);
        }

        private void ChangeTemplate(string oldText, string newText)
        {
            // If oldText is absent, the file is rewritten unchanged, but its last write time still
            // moves.
            File.WriteAllText(TemplatePath, File.ReadAllText(TemplatePath).Replace(oldText, newText));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ProxyIsRebuiltOnlyWhenOlderThanTemplate(bool proxyIsOlder)
        {
            RunExample();
            // The "new " prefix shows in the output when the proxy was built from the changed
            // template.
            ChangeTemplate("Console.WriteLine(\"", "Console.WriteLine(\"new ");
            // Both times are set explicitly, so the outcome rests on their order and not on write
            // timing. Proxy a day older gives "new GetLogicalNames …"; a day newer gives unchanged
            // lines.
            DateTime templateTime = new DateTime(2026, 1, 1);
            File.SetLastWriteTime(TemplatePath, templateTime);
            File.SetLastWriteTime(ProxyDllPath, templateTime.AddDays(proxyIsOlder ? -1 : 1));

            var run = RunExample();

            Assert.True(run.ExitCode == 0, run.Error);
            Assert.Equal(ExpectedLines.Select(line => (proxyIsOlder ? "new " : "") + line), run.Lines);
        }

        [Fact]
        public void TemplateThatDoesNotCompileFailsStartAndLeavesNoProxy()
        {
            RunExample();
            File.WriteAllText(TemplatePath, "not C#");
            // Backdating the proxy below the broken template forces a rebuild attempt.
            File.SetLastWriteTime(ProxyDllPath, File.GetLastWriteTime(TemplatePath).AddDays(-1));

            var run = RunExample();

            Assert.NotEqual(0, run.ExitCode);
            // The failure is expected as a type initialization error wrapping the compile failure.
            Assert.Contains("System.TypeInitializationException: ", run.Error);
            Assert.Contains("---> System.ApplicationException: Failed to compile assembly from source!", run.Error);
            Assert.False(File.Exists(ProxyDllPath));
        }

        [Fact]
        public void ProxyWithoutExpectedTypeFailsStartWithItsCause()
        {
            // This is changed before the first run, so the proxy is built but lacks the type in
            // the expected namespace.
            ChangeTemplate("namespace Autodesk.SubassemblyComposer.CivilRuntime", "namespace Other");

            var run = RunExample();

            Assert.NotEqual(0, run.ExitCode);
            // No job line is printed, because the failure comes before the first call.
            Assert.Empty(run.Lines);
            Assert.Contains("System.TypeInitializationException: ", run.Error);
            Assert.Contains("---> System.ApplicationException: Failed to load the proxy from " + ProxyDllPath + "!", run.Error);
            Assert.Contains("---> System.TypeLoadException", run.Error);
            // The cause must be reported as a type load failure rather than a null dereference.
            Assert.DoesNotContain("System.NullReferenceException", run.Error);
        }
    }
}

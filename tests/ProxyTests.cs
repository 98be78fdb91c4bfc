/*
 * Tests run Host.exe under mono in a fresh temporary folder holding copies of the host, the proxy
 * dll and the template, then check the exit code and combined output. Each invoked method should
 * print its name followed by the Tokens line. A proxy dll appears in the folder after a run, and
 * between runs the tests edit the template's content and timestamp to see when that dll is
 * rebuilt.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class ProxyTests
    {
        /// <summary>
        /// Expected text after each method name, with a leading space and a closing newline; the
        /// last token is what the template's %Version_Proxy% yields, which the timestamp test swaps
        /// for "changed".
        /// </summary>
        private const string Tokens = " Fill_With_StonePitching d568eec014d7498291bebcb80234e8f3 13.3.854.0\n";

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own random folder and starts
        /// with no compiled proxy.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _templateFile;
        private readonly string _proxyDllFile;

        public ProxyTests()
        {
            // Lay out Host.exe, the subassembly dll and the template as Civil 3D has them
            Directory.CreateDirectory(_folder);
            foreach (string file in new string[] { "Host.exe", "__SubassemblyProxy.dll", "ProxyDllTemplate.tpl" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_folder, file));

            _templateFile = Path.Combine(_folder, "ProxyDllTemplate.tpl");
            _proxyDllFile = Path.Combine(_folder, "d568eec014d7498291bebcb80234e8f3_Proxy.dll");
        }

        // Runs Host.exe in a process of its own, so that the static constructor runs again
        private int RunHost(string methodNames, out string output)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "Host.exe " + methodNames);
            startInfo.WorkingDirectory = _folder;
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            using (Process host = Process.Start(startInfo))
            {
                // Standard error is drained concurrently so that neither redirected pipe can fill
                // and block the child while standard output is read to its end.
                System.Threading.Tasks.Task<string> error = host.StandardError.ReadToEndAsync();
                output = host.StandardOutput.ReadToEnd() + error.Result;
                host.WaitForExit();
                return host.ExitCode;
            }
        }

        [Fact]
        public void CallsReachTheProxyCompiledFromTheTemplate()
        {
            string output;
            Assert.Equal(0, RunHost("GetInputParameters GetOutputParameters GetLogicalNames Draw", out output));
            Assert.Equal("GetInputParameters" + Tokens + "GetOutputParameters" + Tokens + "GetLogicalNames" + Tokens + "Draw" + Tokens, output);
            Assert.True(File.Exists(_proxyDllFile));
        }

        [Fact]
        public void ProxyIsCompiledAgainOnlyWhenTheTemplateIsNewer()
        {
            string output;
            RunHost("Draw", out output);
            File.WriteAllText(_templateFile, File.ReadAllText(_templateFile).Replace("%Version_Proxy%", "changed"));

            // Dated a minute before the dll, so the edited template is ignored and the old version
            // still prints.
            File.SetLastWriteTime(_templateFile, File.GetLastWriteTime(_proxyDllFile).AddMinutes(-1));
            RunHost("Draw", out output);
            Assert.Equal("Draw" + Tokens, output);

            File.SetLastWriteTime(_templateFile, File.GetLastWriteTime(_proxyDllFile).AddMinutes(1));
            RunHost("Draw", out output);
            Assert.Equal("Draw" + Tokens.Replace("13.3.854.0", "changed"), output);

            // With the template gone, the dll compiled in the previous run is still used.
            File.Delete(_templateFile);
            RunHost("Draw", out output);
            Assert.Equal("Draw" + Tokens.Replace("13.3.854.0", "changed"), output);
        }

        [Fact]
        public void TemplateThatDoesNotCompileFailsTheRun()
        {
            File.WriteAllText(_templateFile, "not C#");

            string output;
            Assert.NotEqual(0, RunHost("Draw", out output));
            Assert.Contains("Failed to compile assembly from source!", output);
        }
    }
}

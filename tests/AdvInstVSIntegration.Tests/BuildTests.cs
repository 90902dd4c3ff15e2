using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AdvInstHost;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Xunit;

namespace AdvInstVSIntegration.Tests
{
    public class BuildTests
    {
        [Fact]
        public void BuildCommandSavesTheAipAndRunsTheToolOnIt()
        {
            using (var tool = new InstalledTool())
            {
                var location = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Setup");
                var node = new VisualStudio().Create(location, "Setup");
                var aip = node.AdvInstFileNodes.Single();
                aip.AdvinstProject.AddBuild("Beta", AdvInstConsts.MSIBUILDTYPE);
                // The added build lives only in memory so far; the file on disk gains it only if
                // the build saves the .aip first.
                Assert.DoesNotContain("\"Beta\"", File.ReadAllText(aip.Url));

                // Visual Studio's Build command: the solution build manager starts the build of the
                // project's configuration and waits for its status callback.
                IVsCfgProvider provider;
                node.GetCfgProvider(out provider);
                IVsCfg cfg;
                ((IVsCfgProvider2)provider).GetCfgOfName(AdvInstConsts.DefaultCfgName, null, out cfg);
                IVsBuildableProjectCfg buildable;
                ((IVsProjectCfg)cfg).get_BuildableProjectCfg(out buildable);
                var output = new StringBuilder();
                // BuildEnd's first argument is its success flag; the task hands it to the test
                // thread, which waits on it.
                var ended = new TaskCompletionSource<int>();
                uint cookie;
                buildable.AdviseBuildStatusCallback(Fake.Of<IVsBuildStatusCallback>(new Dictionary<string, Func<object[], object>>
                {
                    { "BuildEnd", a => { ended.SetResult((int)a[0]); return 0; } }
                }), out cookie);
                // The pane records each string the build writes, under a lock because writes may
                // come from another thread; the text becomes the assertion message if the build
                // fails.
                buildable.StartBuild(Fake.Of<IVsOutputWindowPane>(new Dictionary<string, Func<object[], object>>
                {
                    { "OutputStringThreadSafe", a => { lock (output) output.Append(a[0]); return 0; } }
                }), 0);

                // A result of 1 means the build succeeded; two minutes bounds the wait if BuildEnd
                // never comes.
                Assert.True(ended.Task.Wait(TimeSpan.FromMinutes(2)) && ended.Task.Result == 1, output.ToString());
                Assert.Contains("\"/build\" \"" + aip.Url + "\"", tool.Runs);
                // The tool saw the new build: the .aip holds it and was written before the tool's run.
                Assert.Contains("\"Beta\"", File.ReadAllText(aip.Url));
                // The tool's log time stands for its run, and equal times still pass.
                Assert.True(File.GetLastWriteTimeUtc(aip.Url) <= File.GetLastWriteTimeUtc(Path.Combine(tool.Root, "bin", "x86", "advinst.log")));
            }
        }
    }
}

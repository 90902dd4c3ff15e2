using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Project.AdvInstVSIntegration;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using Selbedex.AdvInstVSIntegration;
using Selbedex.AdvInstVSIntegration.VsIntegration;

namespace AdvInstHost
{
    /// <summary>
    /// Visual Studio's part: the site with the services the extension asks for, each answering
    /// plainly, the loaded package, and projects opened or created through the package's project
    /// factory.
    /// </summary>
    public sealed class VisualStudio
    {
        private const BindingFlags kPrivate = BindingFlags.Instance | BindingFlags.NonPublic;

        public VisualStudio(IVsSolution aSolution = null, DTE aDte = null)
        {
            Site = new FakeSite()
                .Add(typeof(IVsDebugger), Fake.Of<IVsDebugger>())
                .Add(typeof(DTE), aDte ?? Fake.Of<DTE>())
                .Add(typeof(SVsSolution), aSolution ?? Fake.Of<IVsSolution>())
                .Add(typeof(SVsUIShell), Fake.Of<IVsUIShell5>());
            // AsyncPackage's constructor needs WPF, which Mono lacks: an unconstructed package is
            // given what its constructor (the importer service, through its own callback) and its
            // siting (the site's services) give. The shell's own service provider over the site
            // needs WPF too: the package hands the site's services on itself.
            Package = (AdvInstVSIntegrationPackage)FormatterServices.GetUninitializedObject(typeof(AdvInstVSIntegrationPackage));
            foreach (var field in new[] { typeof(AsyncPackage).GetField("asyncServices", kPrivate), typeof(Package).GetField("_services", kPrivate),
                typeof(Package).GetField("_servicesLock", kPrivate), typeof(Package).GetField("_providerLock", kPrivate) })
                field.SetValue(Package, Activator.CreateInstance(field.FieldType));
            ((IServiceContainer)Package).AddService(typeof(SAdvInstImporter),
                (ServiceCreatorCallback)Delegate.CreateDelegate(typeof(ServiceCreatorCallback), Package, "CreateAdvInstServices"));
            foreach (var type in new[] { typeof(IOleServiceProvider), typeof(DTE), typeof(SVsSolution), typeof(SVsUIShell), typeof(IVsDebugger) })
                ((IServiceContainer)Package).AddService(type, (c, t) => Site.GetService(t));
        }

        public FakeSite Site { get; private set; }

        public AdvInstVSIntegrationPackage Package { get; private set; }

        /// <summary>
        /// Opens a project file, or with a location and a name creates a project there from it.
        /// </summary>
        public AdvInstProjectNode Open(string aFile, string aLocation = null, string aName = null)
        {
            IVsProjectFactory factory = new AdvInstProjectFactory(Package);
            factory.SetSite(Site);
            var iid = VSConstants.IID_IUnknown;
            IntPtr project;
            int canceled;
            ErrorHandler.ThrowOnFailure(factory.CreateProject(aFile, aLocation, aName,
                aLocation == null ? (uint)__VSCREATEPROJFLAGS.CPF_OPENFILE : (uint)__VSCREATEPROJFLAGS.CPF_CLONEFILE, ref iid, out project, out canceled));
            try
            {
                return (AdvInstProjectNode)Marshal.GetObjectForIUnknown(project);
            }
            finally
            {
                Marshal.Release(project);
            }
        }

        /// <summary>
        /// The project's configuration names, sorted, as its configuration provider gives them.
        /// </summary>
        public static string[] ConfigurationNames(ProjectNode aProject)
        {
            IVsCfgProvider provider;
            aProject.GetCfgProvider(out provider);
            var count = new uint[1];
            ((IVsCfgProvider2)provider).GetCfgNames(0, null, count);
            var names = new string[count[0]];
            ((IVsCfgProvider2)provider).GetCfgNames(count[0], names, count);
            return names.OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// File > New: the template's parameters are replaced in a scratch folder, and the project is
        /// created from there into aLocation. aTemplate is the template's project file, under
        /// Templates/Projects/AIBaseProject.
        /// </summary>
        public AdvInstProjectNode Create(string aLocation, string aName, string aTemplate = "AIBaseProject.aiproj", string aImportPath = "")
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "AdvInstVSIntegration.sln")))
                root = Path.GetDirectoryName(root);
            var template = Path.Combine(root, "src", "Selbedex", "AdvInstVSIntegration", "Templates", "Projects", "AIBaseProject", aTemplate);
            var scratch = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(scratch, aName + ".aiproj"), File.ReadAllText(template)
                .Replace("$safeprojectname$", aName).Replace("$guid1$", Guid.NewGuid().ToString("B")).Replace("$importpath$", aImportPath));
            File.Copy(Path.Combine(Path.GetDirectoryName(template), "Project.aip"), Path.Combine(scratch, aName + ".aip"));
            return Open(Path.Combine(scratch, aName + ".aiproj"), aLocation, aName);
        }
    }
}

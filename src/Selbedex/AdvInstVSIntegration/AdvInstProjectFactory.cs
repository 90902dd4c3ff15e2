/*
 * Creates the Advinst project nodes for the package. CreateProject gives each new
 * AdvInstProjectNode the package's OLE service provider before calling Initialize.
 * CanCreateProject accepts every file name and flag.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell.Interop;
using Selbedex.AdvInstVSIntegration.VsIntegration;

namespace Selbedex.AdvInstVSIntegration
{
    [GuidAttribute("840c416c-b8f3-42bc-b0dd-f6bb14c9f8cb")]
    public class AdvInstProjectFactory: ProjectFactory
    {
        public AdvInstProjectFactory(AdvInstVSIntegrationPackage package)
            : base(package)
        {
        }
        
        protected override ProjectNode CreateProject()
        {
            AdvInstProjectNode node = new AdvInstProjectNode((AdvInstVSIntegrationPackage)Package); 
            // The node is sited before Initialize, so it has its service provider once
            // initialization runs.
            node.SetSite((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)((IServiceProvider)Package).GetService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider)));
            node.Initialize();
            return node;
        }
        
        protected override bool CanCreateProject(string fileName, uint flags)
        {
            return true;
        }
        
        public Version GetFactoryVersion()
        {
            return new Version( "23.3" );
        }
    }
}

using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using Microsoft.VisualStudio.Shell;

[assembly: AssemblyTitle("AdvInstExtensionVSIntegration")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("AdvInstVSIntegration")]
[assembly: AssemblyCopyright("Copyright © Advanced Installer 2010-2024")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyVersion("23.3.0")]
[assembly: AssemblyFileVersion("23.3.0")]

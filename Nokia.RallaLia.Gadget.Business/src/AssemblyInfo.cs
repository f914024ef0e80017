#region Using Directives

using System;
using System.Reflection;
using log4net.Config;

#endregion

// The assembly is CLS - compliant
[assembly: CLSCompliant(true)]

// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyDescription("Nokia Map Gadget Business")]
[assembly: AssemblyCompany("Nokia")]
[assembly: AssemblyProduct("Nokia Map Gadget")]
[assembly: AssemblyVersion("1.0.0.18")]
[assembly: XmlConfigurator(ConfigFile = @"configuration/log4net.xml")]

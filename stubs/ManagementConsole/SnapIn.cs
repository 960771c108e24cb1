// Stand-in for the management console's snap-in registration: the SnapIn base class, its
// settings attribute, and the installer that InstallUtil runs to register the snap-ins of an
// assembly in the registry (Mono keeps the registry in files), where ConsoleWindow finds them.
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Microsoft.ManagementConsole
{
    public abstract class SnapIn
    {
        public ScopeNode RootNode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SnapInSettingsAttribute : Attribute
    {
        public SnapInSettingsAttribute(string guid)
        {
            Guid = guid;
        }

        public string Guid { get; private set; }
        public string DisplayName { get; set; }
    }

    public class SnapInInstaller : Installer
    {
        internal const string SnapInsKey = @"SOFTWARE\Microsoft\MMC\SnapIns";

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            Assembly assembly = GetType().Assembly;
            foreach (Type type in assembly.GetTypes())
            {
                SnapInSettingsAttribute settings = Settings(type);
                if (settings == null)
                    continue;
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SnapInsKey + @"\FX:" + settings.Guid))
                {
                    key.SetValue("ApplicationBase", Path.GetDirectoryName(assembly.Location));
                    key.SetValue("AssemblyName", Path.GetFileName(assembly.Location));
                    key.SetValue("Type", type.FullName);
                    key.SetValue("NameString", settings.DisplayName ?? type.Name);
                }
            }
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            foreach (Type type in GetType().Assembly.GetTypes())
            {
                SnapInSettingsAttribute settings = Settings(type);
                if (settings != null)
                    Registry.LocalMachine.DeleteSubKeyTree(SnapInsKey + @"\FX:" + settings.Guid, false);
            }
        }

        private static SnapInSettingsAttribute Settings(Type type)
        {
            if (!typeof(SnapIn).IsAssignableFrom(type) || type.IsAbstract)
                return null;
            return (SnapInSettingsAttribute)Attribute.GetCustomAttribute(type, typeof(SnapInSettingsAttribute));
        }
    }
}

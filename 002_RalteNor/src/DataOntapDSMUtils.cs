/*
 * Static helpers shared by the forms and the control: the log, the history size setting, the
 * mapping of event and history types to levels, typed reads of PSObject properties, DsmId
 * decoding, and commands run through PowerShell. Each command runs in a runspace opened and closed
 * for that call alone, and its errors reach the caller. GetDSMProperties copies the matching
 * result columns into a DataOntapDSMProperties by reflection, and GetDSMVersion joins four of its
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Reflection;

namespace RalteNor
{
    public static class DataOntapDSMUtils
    {
        /// <summary>
        /// One static log that all the forms and the control write to.
        /// </summary>
        public static LogUtility logUtility = new LogUtility("DataOntapDSMManagement.log");

        /// <summary>How many entries a disk's history keeps; set by the Settings dialog.</summary>
        public static int MaxHistoryEntries = 50;

        /// <summary>The snap-in assembly's folder, with a trailing '\' as LogUtility builds paths.</summary>
        public static string InstallDir
        {
            // An assembly in C:\X\snapin.dll gives "C:\X\".
            get { return Path.GetDirectoryName(typeof(DataOntapDSMUtils).Assembly.Location) + "\\"; }
        }

        public static DataOntapDSMConstants.Event_Level GetLevelByEventType(DataOntapDSMConstants.ER_Type type)
        {
            // Only PATH_FAILED is an error; path state changes and property changes are
            // information.
            return type == DataOntapDSMConstants.ER_Type.PATH_FAILED ? DataOntapDSMConstants.Event_Level.error
                                                                     : DataOntapDSMConstants.Event_Level.information;
        }

        public static DataOntapDSMConstants.Event_Level GetLevelByHistoryType(DataOntapDSMConstants.History_Type type)
        {
            switch (type)
            {
                case DataOntapDSMConstants.History_Type.PATH_FAILED:
                    return DataOntapDSMConstants.Event_Level.error;
                case DataOntapDSMConstants.History_Type.IO_ERROR:
                    return DataOntapDSMConstants.Event_Level.warning;
                default:
                    return DataOntapDSMConstants.Event_Level.information;
            }
        }

        /// <summary>
        /// The named property converted to T, or default(T) when the object has no such property
        /// or its value is null.
        /// </summary>
        public static T GetPropertyValue<T>(PSObject psObject, string name)
        {
            // Properties[name] gives null when the object has no such property, which leads to
            // default(T).
            PSPropertyInfo property = psObject.Properties[name];
            if (property == null || property.Value == null)
                return default(T);
            // Converts with the invariant culture, and throws when the value cannot become T;
            // LoadErrors catches that for each row.
            return (T)Convert.ChangeType(property.Value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A DsmId is 8 hex digits, with or without "0x": one byte each of port, bus, target and
        /// lun, so "0x03000100" is port 3, bus 0, target 1, lun 0. Null for anything else.
        /// </summary>
        public static PathPortBusTargetLun GetPBTLFromDsmId(string dsmId)
        {
            uint id;
            if (dsmId == null)
                return null;
            // The prefix check ignores case, so "0X" is stripped too, because AllowHexSpecifier
            // does not accept the prefix itself.
            string digits = dsmId.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? dsmId.Substring(2) : dsmId;
            // Exactly 8 digits are required, so a 7-digit "0x3000100" returns null instead of
            // being padded.
            if (digits.Length != 8 || !uint.TryParse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out id))
                return null;
            // The top byte needs no mask because id is unsigned and the shift fills with zeros.
            return new PathPortBusTargetLun(id >> 24, (id >> 16) & 0xff, (id >> 8) & 0xff, id & 0xff);
        }

        /// <summary>Runs one of the multipath device's commands.</summary>
        public static Collection<PSObject> RunCommand(Command command)
        {
            // A new runspace for each call; the finally closes it even when Invoke throws.
            Runspace runspace = RunspaceFactory.CreateRunspace();
            runspace.Open();
            try
            {
                Pipeline pipeline = runspace.CreatePipeline();
                pipeline.Commands.Add(command);
                return pipeline.Invoke();
            }
            finally
            {
                runspace.Close();
            }
        }

        public static Collection<PSObject> GetSanDisks()
        {
            return RunCommand(new Command("Get-SanDisk"));
        }

        public static Collection<PSObject> GetSanPaths(string diskId)
        {
            Command command = new Command("Get-SanPath");
            // The disk id is passed as the -Disk parameter; GetSanPathErrors does the same.
            command.Parameters.Add("Disk", diskId);
            return RunCommand(command);
        }

        public static Collection<PSObject> GetSanPathErrors(string diskId)
        {
            Command command = new Command("Get-SanPathError");
            command.Parameters.Add("Disk", diskId);
            return RunCommand(command);
        }

        /// <summary>The DSM and MPIO parameters from Get-DSMParams, by property name.</summary>
        public static DataOntapDSMProperties GetDSMProperties()
        {
            DataOntapDSMProperties properties = new DataOntapDSMProperties();
            // Every returned row is applied, so a later row overwrites an earlier one for the same
            // property.
            foreach (PSObject row in RunCommand(new Command("Get-DSMParams")))
            {
                foreach (PropertyInfo info in typeof(DataOntapDSMProperties).GetProperties())
                {
                    // Properties missing from a row keep their current values.
                    if (row.Properties[info.Name] != null)
                        info.SetValue(properties, Convert.ChangeType(row.Properties[info.Name].Value, info.PropertyType, CultureInfo.InvariantCulture));
                }
            }
            return properties;
        }

        public static void SetDSMParams(IDictionary<string, object> values)
        {
            Command command = new Command("Set-DSMParams");
            // Each key becomes a named parameter, so keys must be Set-DSMParams parameter names.
            foreach (KeyValuePair<string, object> value in values)
                command.Parameters.Add(value.Key, value.Value);
            // The command's output is discarded; only an exception reports failure.
            RunCommand(command);
        }

        public static string GetDSMVersion(DataOntapDSMProperties properties)
        {
            return properties.MajorVersion + "." + properties.MinorVersion + "." + properties.ProductBuild + "." + properties.QfeNumber;
        }
    }
}

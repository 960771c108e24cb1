// Stand-in for a PowerShell runspace with the multipath driver's commands. A command runs
// against the CSV files of the folder that SANHOST_DIR names, whose header row holds the property
// names: "Get-X -P v" returns the rows of Get-X.csv whose column P is v, and "Set-X -P v" writes v
// to column P of every row of Get-X.csv. A command without its file is unknown and throws. Values
// are plain comma-separated text, without quoting.
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace System.Management.Automation.Runspaces
{
    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace()
        {
            return new Runspace();
        }
    }

    public class Runspace
    {
        /// <summary>
        /// This stub keeps no state, so pipelines run whether or not Open was called. PowerShell
        /// throws when a pipeline is invoked on a runspace that is not open.
        /// </summary>
        public void Open()
        {
        }

        public void Close()
        {
        }

        public Pipeline CreatePipeline()
        {
            return new Pipeline();
        }
    }

    public class Command
    {
        public Command(string command)
        {
            CommandText = command;
            Parameters = new CommandParameterCollection();
        }

        public string CommandText { get; private set; }
        public CommandParameterCollection Parameters { get; private set; }
    }

    public class CommandParameter
    {
        public CommandParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public class CommandParameterCollection : Collection<CommandParameter>
    {
        public void Add(string name, object value)
        {
            Add(new CommandParameter(name, value));
        }
    }

    public class Pipeline
    {
        public Pipeline()
        {
            Commands = new Collection<Command>();
        }

        public Collection<Command> Commands { get; private set; }

        public Collection<PSObject> Invoke()
        {
            Collection<PSObject> output = new Collection<PSObject>();
            // In this stub each command runs alone and only the last command's output is returned.
            // PowerShell instead passes each command's output as input to the next.
            foreach (Command command in Commands)
                output = Run(command);
            return output;
        }

        private static Collection<PSObject> Run(Command command)
        {
            string name = command.CommandText;
            int dash = name.IndexOf('-');
            string verb = dash < 0 ? "" : name.Substring(0, dash);
            string file = Path.Combine(Environment.GetEnvironmentVariable("SANHOST_DIR") ?? ".", "Get-" + name.Substring(dash + 1) + ".csv");
            if ((verb != "Get" && verb != "Set") || !File.Exists(file))
                throw new InvalidOperationException("The term '" + name + "' is not recognized as the name of a cmdlet.");

            string[] lines = File.ReadAllLines(file).Where(l => l.Length > 0).ToArray();
            string[] header = lines[0].Split(',');
            string[][] rows = lines.Skip(1).Select(l => l.Split(',')).ToArray();
            int[] columns = command.Parameters.Select(p => Column(header, p.Name, name)).ToArray();

            Collection<PSObject> output = new Collection<PSObject>();
            if (verb == "Set")
            {
                foreach (string[] row in rows)
                    for (int i = 0; i < columns.Length; i++)
                        row[columns[i]] = Convert.ToString(command.Parameters[i].Value);
                File.WriteAllLines(file, new[] { lines[0] }.Concat(rows.Select(r => string.Join(",", r))));
                return output;
            }
            foreach (string[] row in rows)
            {
                if (Enumerable.Range(0, columns.Length).Any(i => row[columns[i]] != Convert.ToString(command.Parameters[i].Value)))
                    continue;
                PSObject item = new PSObject();
                for (int i = 0; i < header.Length && i < row.Length; i++)
                    item.Properties.Add(new PSNoteProperty(header[i], row[i]));
                output.Add(item);
            }
            return output;
        }

        private static int Column(string[] header, string parameter, string command)
        {
            int column = Array.FindIndex(header, h => string.Equals(h, parameter, StringComparison.OrdinalIgnoreCase));
            if (column < 0)
                throw new ArgumentException("A parameter cannot be found that matches parameter name '" + parameter + "' of " + command + ".");
            return column;
        }
    }
}

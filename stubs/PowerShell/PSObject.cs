// Stand-in for PowerShell's PSObject: an object whose members are named values, reached by name
// through Members or Properties (null for a name it does not have).
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Management.Automation
{
    public class PSObject
    {
        private readonly List<PSPropertyInfo> properties = new List<PSPropertyInfo>();

        public PSObject()
        {
            Members = new PSMemberInfoCollection<PSMemberInfo>(properties);
            Properties = new PSMemberInfoCollection<PSPropertyInfo>(properties);
        }

        public PSMemberInfoCollection<PSMemberInfo> Members { get; private set; }
        public PSMemberInfoCollection<PSPropertyInfo> Properties { get; private set; }
    }

    public abstract class PSMemberInfo
    {
        public string Name { get; protected set; }
        public object Value { get; set; }
    }

    public abstract class PSPropertyInfo : PSMemberInfo
    {
    }

    public class PSNoteProperty : PSPropertyInfo
    {
        public PSNoteProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }

    public class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSMemberInfo
    {
        private readonly List<PSPropertyInfo> members;

        internal PSMemberInfoCollection(List<PSPropertyInfo> members)
        {
            this.members = members;
        }

        public T this[string name]
        {
            get { return (T)(PSMemberInfo)members.Find(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>
        /// In this stub a name that is already present is added again, and the indexer then finds
        /// the first one. PowerShell instead throws when a member name is added twice.
        /// </summary>
        public void Add(T member)
        {
            members.Add((PSPropertyInfo)(PSMemberInfo)member);
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (PSPropertyInfo member in members)
                yield return (T)(PSMemberInfo)member;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

using System;
using System.Collections.Generic;

namespace BaseUtility
{
    /// <summary>
    /// A list of ids kept under a name, with one object carried along (e.g. a native handle).
    /// Two lists are equal when their names are, so a new instance finds the stored one.
    /// </summary>
    [Serializable]
    public class NamedList : List<string>
    {
        public string _Name;
        public object _Ob;

        public NamedList(string name, object ob)
        {
            _Name = name;
            _Ob = ob;
        }

        public override bool Equals(object obj)
        {
            NamedList nl = obj as NamedList;
            return nl != null && string.Equals(_Name, nl._Name);
        }

        public override int GetHashCode()
        {
            return _Name == null ? 0 : _Name.GetHashCode();
        }
    }
}

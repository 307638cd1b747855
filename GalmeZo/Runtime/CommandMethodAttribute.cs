using System;

namespace GalmeZo.Runtime
{
    /// <summary>
    /// Marks a public method as a command, typed on the command line under globalName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        private string _globalName;

        public CommandMethodAttribute(string globalName)
        {
            _globalName = globalName;
        }

        public string GlobalName
        {
            get
            {
                return _globalName;
            }
            set
            {
                _globalName = value;
            }
        }
    }
}

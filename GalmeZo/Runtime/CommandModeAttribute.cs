using System;

namespace GalmeZo.Runtime
{
    /// <summary>
    /// The mode a command runs in, such as "modal".
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandModeAttribute : Attribute
    {
        private string _mode;

        public CommandModeAttribute(string mode)
        {
            _mode = mode;
        }

        public string Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
            }
        }
    }
}

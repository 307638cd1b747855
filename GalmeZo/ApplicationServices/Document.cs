using System.Collections.Generic;
using GalmeZo.DatabaseServices;
using GalmeZo.EditorInput;

namespace GalmeZo.ApplicationServices
{
    /// <summary>
    /// One drawing: its database, its editor and the command-line input queued for it, which
    /// commands and the host read before the keyboard.
    /// </summary>
    public class Document
    {
        private Database _database;
        private Editor _editor;
        private Queue<string> _input = new Queue<string>();

        public Document()
        {
            _database = new Database();
            _editor = new Editor(this);
        }

        public Database Database
        {
            get
            {
                return _database;
            }
        }

        public Editor Editor
        {
            get
            {
                return _editor;
            }
        }

        internal Queue<string> Input
        {
            get
            {
                return _input;
            }
        }

        /// <summary>
        /// Queues a command, or an answer to a prompt, to run after the current command.
        /// </summary>
        public void SendStringToExecute(string s)
        {
            _input.Enqueue(s);
        }

        public void SendStringToCmdLine(string s)
        {
            _input.Enqueue(s);
        }

        /// <summary>
        /// The name of the index-th block definition in the order appended, "" where there is none.
        /// </summary>
        public string GetBlockName(int index)
        {
            IList<Block> blocks = _database.Blocks;
            return (index >= 0 && index < blocks.Count) ? blocks[index].BlockName : "";
        }
    }
}

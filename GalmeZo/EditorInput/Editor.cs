using System;
using System.Collections.Generic;
using GalmeZo.ApplicationServices;
using GalmeZo.DatabaseServices;

namespace GalmeZo.EditorInput
{
    /// <summary>
    /// The command line of one drawing, and its view windows.
    /// </summary>
    public class Editor
    {
        private Document _document;
        private double[] _modelView;
        private SortedDictionary<int, double[]> _viewportWindows = new SortedDictionary<int, double[]>();

        internal Editor(Document doc)
        {
            _document = doc;
        }

        /// <summary>
        /// The model-space view window as x, y and height; null until set.
        /// </summary>
        internal double[] ModelView
        {
            get
            {
                return _modelView;
            }
        }

        /// <summary>
        /// The window of each paper-space viewport by its number, as x, y and height.
        /// </summary>
        internal SortedDictionary<int, double[]> ViewportWindows
        {
            get
            {
                return _viewportWindows;
            }
        }

        public void WriteMessage(string s)
        {
            Console.Write(s);
        }

        /// <summary>
        /// Writes the prompt and returns the next command-line input: queued strings first, echoed
        /// after the prompt, then a line of standard input; null at the end of input.
        /// </summary>
        public string GetString(string prompt)
        {
            Console.Write(prompt);
            if (_document.Input.Count > 0)
            {
                string s = _document.Input.Dequeue();
                Console.WriteLine(s);
                return s;
            }
            return Console.ReadLine();
        }

        /// <summary>
        /// Records a view window: mode 0 the model-space view, mode 1 paper-space viewport viewNo.
        /// </summary>
        public void SetViewportWindow(double x, double y, double height, int mode, int viewNo)
        {
            double[] window = new double[] { x, y, height };
            if (mode == 0)
            {
                _modelView = window;
            }
            else
            {
                _viewportWindows[viewNo] = window;
            }
        }

        /// <summary>
        /// The CAD program redraws the drawing here; the stand-in host draws nothing, so there is
        /// nothing to do.
        /// </summary>
        public void Regen()
        {
        }

        /// <summary>
        /// The selection that commands get: every model-space entity of the drawing that is not
        /// erased, in id order, since the stand-in host has no picking.
        /// </summary>
        internal SelectionSet SelectAll()
        {
            List<int> ids = new List<int>();
            foreach (Entity e in _document.Database.ModelSpace)
            {
                ids.Add(e.ObjectId);
            }
            return new SelectionSet(ids);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using GalmeZo.ApplicationServices;
using GalmeZo.EditorInput;

namespace GalmeZo.Runtime
{
    /// <summary>
    /// Loads plug-in assemblies and runs their commands, as the CAD program does: each command
    /// runs through ThreadClass on a thread of its own.
    /// </summary>
    public static class CommandManager
    {
        private static readonly Dictionary<string, MethodInfo> _commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<Assembly> _plugins = new List<Assembly>();

        /// <summary>
        /// Registers every public method carrying CommandMethod under its name and returns how many
        /// the assembly brought.
        /// </summary>
        public static int LoadAssembly(string path)
        {
            Assembly assembly = Assembly.LoadFrom(path);
            _plugins.Add(assembly);
            int count = 0;
            foreach (Type type in assembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
                {
                    CommandMethodAttribute attribute = (CommandMethodAttribute)Attribute.GetCustomAttribute(method, typeof(CommandMethodAttribute));
                    if (attribute != null)
                    {
                        _commands[attribute.GlobalName] = method;
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Runs a registered command on a new STA thread and waits for it to end; false for a name
        /// that is not registered.
        /// </summary>
        public static bool Execute(string name)
        {
            MethodInfo method;
            if (!_commands.TryGetValue(name, out method))
            {
                return false;
            }
            Module1.g_NetCommandStatus = 0;
            Thread thread = new Thread(() => Run(method));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return true;
        }

        /// <summary>
        /// Runs, on the calling thread, the loaded plug-ins' public method of this name that takes a
        /// SelectionSet. Where none has it, says so on the command line and still ends the command.
        /// </summary>
        internal static void RunPluginMethod(string name)
        {
            foreach (Assembly assembly in _plugins)
            {
                foreach (Type type in assembly.GetTypes())
                {
                    MethodInfo method = type.GetMethod(name, new Type[] { typeof(SelectionSet) });
                    if (method != null)
                    {
                        Run(method);
                        return;
                    }
                }
            }
            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nNo loaded plug-in has " + name + ".");
            Module1.g_NetCommandStatus = 99;
        }

        /// <summary>
        /// Runs the method on a new instance of its class through ThreadClass. A method that takes a
        /// SelectionSet is bound to the selection first, since ThreadClass invokes with no
        /// arguments.
        /// </summary>
        private static void Run(MethodInfo method)
        {
            object instance = method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType);
            ThreadClass runner;
            if (method.GetParameters().Length == 1)
            {
                SelectionSet selection = Application.DocumentManager.MdiActiveDocument.Editor.SelectAll();
                Action bound = () => method.Invoke(instance, new object[] { selection });
                runner = new ThreadClass(bound, bound.GetType().GetMethod("Invoke"));
            }
            else
            {
                runner = new ThreadClass(instance, method);
            }
            try
            {
                runner.DoExecute();
            }
            catch (TargetInvocationException e)
            {
                Exception error = e.InnerException is TargetInvocationException ? e.InnerException.InnerException : e.InnerException;
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + error.Message);
            }
        }
    }
}

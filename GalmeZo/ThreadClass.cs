using System.Reflection;

internal class ThreadClass
{
    public object instance;

    public MethodInfo method;

    public ThreadClass(object obj, MethodInfo mi)
    {
        instance = obj;
        method = mi;
    }

    /// <summary>
    /// Marks the command active and waits while g_NetCommandStatus is 98. It then calls method with
    /// no arguments and sets the status to 99, also when the method throws.
    /// </summary>
    public void DoExecute()
    {
        Module1.SetNetCommandActive(true);
        while (Module1.g_NetCommandStatus == 98)
        {
        }
        try
        {
            method.Invoke(instance, null);
        }
        finally
        {
            Module1.g_NetCommandStatus = 99;
            Module1.SetNetCommandActive(false);
        }
    }
}

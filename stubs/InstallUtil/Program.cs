// Stand-in for the .NET Framework's InstallUtil.exe, which is not here (Mono's installutil leaves
// the installers' Context empty, and Mono's Installer.Install calls no OnBeforeInstall or
// OnAfterInstall). Usage: mono InstallUtil.exe ASSEMBLY [/Key=Value ...]
// It makes each [RunInstaller(true)] Installer of the assembly, gives it an InstallContext from
// the command line, and runs OnBeforeInstall, Install, OnAfterInstall, then Commit; on a failure,
// Rollback.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: InstallUtil.exe ASSEMBLY [/Key=Value ...]");
            return 2;
        }
        Assembly assembly = Assembly.LoadFrom(args[0]);
        // Mono's InstallContext parses the command line unlike InstallUtil (it keeps the leading / and
        // turns 1 into true), so the parameters are set here as InstallUtil sets them.
        InstallContext context = new InstallContext();
        foreach (string argument in args.Skip(1))
        {
            string[] pair = argument.TrimStart('/', '-').Split(new[] { '=' }, 2);
            context.Parameters[pair[0]] = pair.Length > 1 ? pair[1] : "true";
        }
        foreach (Type type in assembly.GetTypes().Where(t => typeof(Installer).IsAssignableFrom(t) && !t.IsAbstract))
        {
            RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
            if (run == null || !run.RunInstaller) continue;
            Installer installer = (Installer)Activator.CreateInstance(type);
            installer.Context = context;
            IDictionary state = new Hashtable();
            try
            {
                Step(installer, "OnBeforeInstall", state);
                installer.Install(state);
                Step(installer, "OnAfterInstall", state);
                installer.Commit(state);
                Console.WriteLine("Installed " + type.FullName);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Install of " + type.FullName + " failed: " + (ex.InnerException ?? ex).Message);
                installer.Rollback(state);
                return 1;
            }
        }
        return 0;
    }

    static void Step(Installer installer, string name, IDictionary state)
    {
        typeof(Installer).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { state });
    }
}

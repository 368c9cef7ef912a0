using System.Runtime.CompilerServices;

namespace BravoTo.Tests;

/// <summary>
/// Testler gerçek kullanıcı klasörlerine dokunmasın: HOME, TMPDIR, XDG klasörleri ve
/// çalışma dizini, herhangi bir test (ve Logger'ın statik kurulumu) başlamadan önce
/// geçici bir klasöre yönlendirilir.
/// </summary>
internal static class TestEnvironment
{
    public static string Root { get; private set; } = string.Empty;

    /// <summary>
    /// Runs before any other code in the test assembly, so even static setup sees the redirected
    /// folders.
    /// </summary>
    [ModuleInitializer]
    internal static void Init()
    {
        // A fresh GUID folder per run keeps concurrent runs from sharing files.
        Root = Path.Combine(Path.GetTempPath(), "BravoTo.Tests-" + Guid.NewGuid().ToString("N"));
        string tmp = Path.Combine(Root, "tmp");
        Directory.CreateDirectory(tmp);
        Environment.SetEnvironmentVariable("HOME", Root);
        Environment.SetEnvironmentVariable("TMPDIR", tmp + Path.DirectorySeparatorChar);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, ".config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, ".local", "share"));
        Directory.SetCurrentDirectory(Root);
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            try { Directory.Delete(Root, true); } catch { /* geçici klasör; silinemezse kalır */ }
        };
    }
}

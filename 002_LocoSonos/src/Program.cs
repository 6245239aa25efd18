using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Velopack;

namespace LocoSonos;

/// <summary>The entry point in place of the XAML compiler's: Velopack handles its install and
/// update hooks, and sets up its locator, before anything of the app runs.</summary>
public static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        VelopackApp.Build().Run();
        WinRT.ComWrappersSupport.InitializeComWrappers();
        Application.Start(p =>
        {
            var context = new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread());
            SynchronizationContext.SetSynchronizationContext(context);
            _ = new App();
        });
    }
}

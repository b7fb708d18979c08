using System;
using System.Threading;
using Microsoft.UI.Dispatching;
using Microsoft.Windows.AppLifecycle;

namespace ZendeRio
{
    // Main próprio (DISABLE_XAML_GENERATED_MAIN no .csproj) para haver uma só instância: um segundo arranque
    // (ex.: a tecla de atalho com a app aberta) passa a ativação à primeira, que traz a janela para a frente, e sai.
    public static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            WinRT.ComWrappersSupport.InitializeComWrappers();

            var mainInstance = AppInstance.FindOrRegisterForKey("ZendeRio");
            if (!mainInstance.IsCurrent)
            {
                mainInstance.RedirectActivationToAsync(AppInstance.GetCurrent().GetActivatedEventArgs()).AsTask().Wait();
                return;
            }

            // O evento chega numa thread de fundo: a janela só se mexe na thread de UI.
            AppInstance.GetCurrent().Activated += (s, e) => App.MainDispatcherQueue?.TryEnqueue(App.BringMainWindowToFront);

            Microsoft.UI.Xaml.Application.Start(p =>
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread()));
                new App();
            });
        }
    }
}

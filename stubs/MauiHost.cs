// Stand-in for the MAUI platform host (the Windows app window), which plain net10.0 lacks: one
// dispatcher that runs work in place, an app data folder, a window with a Shell, and an alert
// display that writes to the console and answers as a press of the alert's button.
using System.Reflection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace VidSafeProject.Utils.Host
{
    public static class MauiHost
    {
        /// <summary>Title, message and button of every alert shown, oldest first.</summary>
        public static List<string> Alerts { get; } = new();

        /// <summary>Starts the host; after it Shell.Current is the window's Shell.</summary>
        public static void Start()
        {
            DispatcherProvider.SetCurrent(new InPlaceDispatcher());
            typeof(FileSystem).GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new AppDataFileSystem() });

            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>().ConfigureMauiHandlers(handlers =>
            {
                handlers.AddHandler<Window, WindowHandler>();
                handlers.AddHandler<Shell, ShellHandler>();
            });
            builder.Services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert", (_, _) => (page, alert) =>
            {
                string line = $"{alert.Title}: {alert.Message} [{alert.Cancel}]";
                Console.WriteLine(line);
                lock (Alerts)
                {
                    Alerts.Add(line);
                }
                // Answers at once with false, as a press of the cancel button, where MAUI shows a
                // dialog and waits for the user.
                return Task.FromResult(false);
            });
            var app = builder.Build();

            var window = (Window)app.Services.GetRequiredService<IApplication>().CreateWindow(null);
            var context = new MauiContext(app.Services);
            window.ToHandler(context);
            window.Page.ToHandler(context);
        }

        private class App : Application
        {
            protected override Window CreateWindow(IActivationState activationState) => new Window(new Shell());
        }

        private class WindowHandler() : ElementHandler<IElement, object>(ElementHandler.ElementMapper)
        {
            protected override object CreatePlatformElement() => new object();
        }

        private class ShellHandler() : ViewHandler<IView, object>(ViewHandler.ViewMapper)
        {
            protected override object CreatePlatformView() => new object();
        }

        private class InPlaceDispatcher : IDispatcher, IDispatcherProvider
        {
            public bool IsDispatchRequired => false;
            /// <summary>
            /// Runs the action at once on the calling thread, where MAUI's dispatcher queues it for
            /// the UI thread.
            /// </summary>
            public bool Dispatch(Action action) { action(); return true; }
            public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => action()); return true; }
            /// <summary>
            /// Timers throw here, unlike MAUI, whose dispatcher returns a working timer.
            /// </summary>
            public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
            public IDispatcher GetForCurrentThread() => this;
        }

        private class AppDataFileSystem : IFileSystem
        {
            public string AppDataDirectory { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), Assembly.GetEntryAssembly().GetName().Name, "Data");
            public string CacheDirectory => Path.GetTempPath();
            public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
            public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
        }
    }
}

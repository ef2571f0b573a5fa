// Stand-in for the Android host: MAUI's Android application and activity bases, and MAUI's
// platform layer without a screen (bare handlers carrying the MauiContext, the alert seam).
using Android.App;
using Android.OS;
using Android.Runtime;
using HeadlessPhone;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace Microsoft.Maui
{
    public abstract class MauiApplication(IntPtr handle, JniHandleOwnership ownership)
        : Android.App.Application(handle, ownership), IPlatformApplication
    {
        protected abstract MauiApp CreateMauiApp();

        public IServiceProvider Services { get; private set; } = null!;

        public IApplication Application { get; private set; } = null!;

        public override void OnCreate()
        {
            DependencyService.Register<IFontNamedSizeService, NamedSizes>();
            var mauiApp = CreateMauiApp();
            Services = mauiApp.Services;
            IPlatformApplication.Current = this;
            Application = Services.GetRequiredService<IApplication>();
            var context = new MauiContext(new Headless.Services(Services));
            // As on Android, the handler factory (and so each ConfigureMauiHandlers callback) is
            // made before the first handler.
            _ = context.Handlers;
            Headless.Attach(Application, new BareElementHandler(), context);
            base.OnCreate();
        }
    }

    public class MauiAppCompatActivity : Activity
    {
        IWindow? window;

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var application = IPlatformApplication.Current!.Application;
            var context = application.Handler!.MauiContext!;
            window = application.CreateWindow(new ActivationState(context));
            Headless.Attach(window, new BareElementHandler(), context);
            // The window and its content get bare handlers with no native view, where MAUI's
            // Android activity builds and shows real Android views.
            Headless.Attach(window.Content!, new BareViewHandler(), context);
            window.Created();
        }

        /// <summary>The window is on screen: its first page is made and appears.</summary>
        protected override void OnResume()
        {
            base.OnResume();
            // Appearing is raised only when the content is a Shell, and then only for its current
            // page, while MAUI raises it for the page that is shown.
            if (window?.Content is Shell shell && shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                ((IPageController)content.GetOrCreateContent()).SendAppearing();
        }
    }

    static class Headless
    {
        public static void Attach(IElement element, IElementHandler handler, IMauiContext context)
        {
            handler.SetMauiContext(context);
            element.Handler = handler;
        }

        /// <summary>The app's services, with the platform's answer to MAUI's alert seam.</summary>
        public sealed class Services(IServiceProvider services) : IKeyedServiceProvider
        {
            public object? GetService(Type serviceType) => services.GetService(serviceType);

            public object? GetKeyedService(Type serviceType, object? serviceKey) =>
                serviceKey is "Microsoft.Maui.Controls.DisplayAlert" && serviceType == typeof(Func<Page, AlertArguments, Task<bool>>)
                    ? new Func<Page, AlertArguments, Task<bool>>(Phone.ShowAlert)
                    : (services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

            public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
                GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service for {serviceType}.");
        }
    }

    /// <summary>Android's sizes, in sp, for the named font sizes.</summary>
    sealed class NamedSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Body => 16, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16,
            NamedSize.Caption => 12, _ => 14
        };
    }

    /// <summary>
    /// This handler has no mappings and a plain object as its platform element, so property changes
    /// reach no native view, unlike MAUI's Android handlers.
    /// </summary>
    sealed class BareElementHandler() : ElementHandler<IElement, object>(new PropertyMapper<IElement, IElementHandler>())
    {
        protected override object CreatePlatformElement() => new object();
    }

    sealed class BareViewHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, IViewHandler>())
    {
        protected override object CreatePlatformView() => new object();
    }
}

/*
 * Hosts a WebView2 browser inside an Avalonia layout through a native child window, and mirrors
 * the browser's state into Avalonia direct properties that bindings and generated relay commands
 * read. When Avalonia asks for a native handle, CreateNativeControlCore starts InitializeWebView2
 * once. That method builds or reuses an environment and controller, subscribes to browser events,
 * can install and map browser extensions per profile, and then navigates to Source. The browser
 * event handlers push title, favicon, status text, source and navigation flags into the
 * properties, and each CanXxx setter re-evaluates its matching command. Removing the control from
 * the visual tree only unparents the native window; Dispose closes the controller and frees the
 * window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.LogicalTree;
using Avalonia.Platform;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Versioning;

namespace VELMENIX.WebView2;

public partial class WebView2 : NativeControlHost, IDisposable
{
    /// <summary>
    /// Created in InitializeWebView2 and closed in Dispose. It is null before initialization
    /// reaches it and after disposal, so the visibility handler checks it first.
    /// </summary>
    private CoreWebView2Controller _webViewController;
    /// <summary>
    /// Native window whose handle is given to Avalonia. Being non-null marks initialization as
    /// started, so CreateNativeControlCore calls InitializeWebView2 only while this is null.
    /// </summary>
    private CoreWebView2HostWindow _webViewWindow;
    private bool _isInitialized;
    public bool EnableFocus { set; get; } = true;

    /// <summary>
    /// Keeps the given environment and options so CreateNativeControlCore can pass them into
    /// InitializeWebView2. The control stays hidden until a controller exists.
    /// </summary>
    public WebView2(CoreWebView2Environment environment, CoreWebView2ControllerOptions controllerOptions)
    {
        IsVisible = false;
        Environment = environment;
        ControllerOptions = controllerOptions;
        
        PropertyChanged += WebView2_PropertyChanged;
        this.GetPropertyChangedObservable(SourceProperty).AddClassHandler<WebView2>((target, args) => target.OnSourceChanged(args));
    }

    /// <summary>
    /// Reacts only to changes of WebViewIsVisible. True to false hides the control, and hides the
    /// browser controller as well only when DownCpuMode is set, so otherwise the page keeps running
    /// while hidden. False to true shows both and tells the controller its parent may have moved so
    /// its position is recomputed.
    /// </summary>
    private void WebView2_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if(e.Property == WebViewIsVisibleProperty)
        {
            if ((bool)e.OldValue! && !(bool)e.NewValue!)
            {
                IsVisible = false;
                if (_webViewController != null && _downCpuMode )
                {
                    _webViewController.IsVisible = false;
                }
            }
            else if (!(bool)e.OldValue && (bool)e.NewValue)
            {
                IsVisible = true;
                if (_webViewController != null)
                {
                    _webViewController.IsVisible = true;
                    _webViewController.NotifyParentWindowPositionChanged();
                }
            }
        }
    }

    public WebView2(CoreWebView2Environment environment) : this(environment, null)
    {
    }

    /// <summary>
    /// Leaves Environment and ControllerOptions null, so InitializeWebView2 builds a default
    /// environment and options from UserDataFolder, ProfileName and IsInPrivateMode.
    /// </summary>
    public WebView2()
    {
        IsVisible = false;
        PropertyChanged += WebView2_PropertyChanged;
        this.GetPropertyChangedObservable(SourceProperty).AddClassHandler<WebView2>((target, args) => target.OnSourceChanged(args));
    }

    private void OnSourceChanged(EventArgs e)
    {
    }

    private string? _source;

    /// <summary>
    /// Holds the browser's current address: written from the browser's SourceChanged event, and
    /// read by InitializeWebView2 and Reload to navigate.
    /// </summary>
    public static readonly DirectProperty<WebView2, string?> SourceProperty = 
        AvaloniaProperty.RegisterDirect<WebView2, string?>(nameof(Source), x => x.Source, (x, y) => x.Source = y, null, BindingMode.OneWay);
    
    public string? Source
    {
        set => SetAndRaise(SourceProperty, ref _source, value);
        get => _source;
    }
    
    public static readonly DirectProperty<WebView2, string?> TitleProperty = 
        AvaloniaProperty.RegisterDirect<WebView2, string?>(nameof(Title), x => x.Title, (x, y) => x.Title = y, null, BindingMode.OneWay);

    private string? _statusBarText;

    public static readonly DirectProperty<WebView2, string?> StatusBarTextProperty = 
        AvaloniaProperty.RegisterDirect<WebView2, string?>(nameof(StatusBarText), x => x.StatusBarText, (x, y) => x.StatusBarText = y);
    
    public string? StatusBarText
    {
        set => SetAndRaise(StatusBarTextProperty, ref _statusBarText, value);
        get => _statusBarText;
    }
    
    private bool _canGoBack;
    
    public static readonly DirectProperty<WebView2,bool> CanGoBackProperty = 
        AvaloniaProperty.RegisterDirect<WebView2, bool>(nameof(CanGoBack), x => x.CanGoBack, (x, y) => x.CanGoBack = y);
    
    /// <summary>
    /// Each navigation flag setter re-evaluates its generated command, so bound buttons update as
    /// soon as SetBtnState copies the browser state.
    /// </summary>
    public bool CanGoBack
    {
        set
        {
            SetAndRaise(CanGoBackProperty, ref _canGoBack, value);
            GoBackCommand.NotifyCanExecuteChanged();
        }
        get => _canGoBack;
    }

    private bool _canGoForward;
    
    public static readonly  DirectProperty<WebView2,bool> CanGoForwardProperty = 
        AvaloniaProperty.RegisterDirect<WebView2, bool>(nameof(CanGoForward), x => x.CanGoForward, (x, y) => x.CanGoForward = y);
    public bool CanGoForward
    {
        set
        {
            SetAndRaise(CanGoForwardProperty, ref _canGoForward, value);
            GoForwardCommand.NotifyCanExecuteChanged();
        }
        get => _canGoForward;
    }
    private string? _title;
    
    public string? Title
    {
        set => SetAndRaise(TitleProperty, ref _title, value);
        get => _title;
    }

    private bool _isLoading;
    
    public static readonly DirectProperty<WebView2,bool> IsLoadingProperty = 
        AvaloniaProperty.RegisterDirect<WebView2, bool>(nameof(IsLoading), x => x.IsLoading, (x, y) => x.IsLoading = y);
    public bool IsLoading
    {
        set => SetAndRaise(IsLoadingProperty, ref _isLoading, value);
        get => _isLoading;
    }
    
    /// <summary>
    /// Starts true, so the Reload command is enabled before the first navigation updates it.
    /// </summary>
    private bool _canReload = true;
    
    public static readonly DirectProperty<WebView2,bool> CanReloadProperty = 
        AvaloniaProperty.RegisterDirect<WebView2, bool>(nameof(CanReload), x => x.CanReload, (x, y) => x.CanReload = y);
    public bool CanReload
    {
        set { SetAndRaise(CanReloadProperty, ref _canReload, value); ReloadCommand.NotifyCanExecuteChanged();}
        get => _canReload;
    }

    private bool _canStop;

    public static readonly DirectProperty<WebView2, bool> CanStopProperty =
        AvaloniaProperty.RegisterDirect<WebView2, bool>(nameof(CanStop), x => x.CanStop, (x, y) => x.CanStop = y);

    public bool CanStop
    {
        set
        {
            SetAndRaise(CanStopProperty, ref _canStop, value);
            StopCommand.NotifyCanExecuteChanged();
        }
        get => _canStop;
    }

    private string? _faviconUri;
    
    public static readonly DirectProperty<WebView2,string?> FaviconUriProperty = 
        AvaloniaProperty.RegisterDirect<WebView2, string?>(nameof(FaviconUri), x => x.FaviconUri, (x, y) => x.FaviconUri = y, null, BindingMode.OneWay);
    
    public string? FaviconUri
    {
        set => SetAndRaise(FaviconUriProperty, ref _faviconUri, value);
        get => _faviconUri;
    }

    private bool _webViewIsVisible;
    public static readonly DirectProperty<WebView2, bool> WebViewIsVisibleProperty = 
        AvaloniaProperty.RegisterDirect<WebView2, bool>(nameof(WebViewIsVisible), x => x.WebViewIsVisible, (x, y) => x.WebViewIsVisible = y);
    public bool WebViewIsVisible
    {
        set => SetAndRaise(WebViewIsVisibleProperty, ref _webViewIsVisible, value);
        get => _webViewIsVisible;
    }
    /// <summary>
    /// Read directly by the visibility handler to decide whether hiding the control also hides the
    /// browser controller.
    /// </summary>
    private bool _downCpuMode;
    public static readonly DirectProperty<WebView2, bool> DownCpuModeProperty = 
        AvaloniaProperty.RegisterDirect<WebView2, bool>(nameof(DownCpuMode), x => x.DownCpuMode, (x, y) => x.DownCpuMode = y);
    public bool DownCpuMode
    {
        set => SetAndRaise(DownCpuModeProperty, ref _downCpuMode, value);
        get => _downCpuMode;
    }
    /// <summary>
    /// Raised after the controller is ready with a null exception, or from the failure path with
    /// the caught exception, in which case CoreWebView2 may be unusable.
    /// </summary>
    public event EventHandler<CoreWebView2InitializationCompletedEventArgs>? CoreWebView2InitializationCompleted;
    /// <summary>
    /// Raised with ExtensionPlugs once extensions are enabled and mapped. This happens only when
    /// EnableExtension is set and the extension setup didn't throw before reaching it.
    /// </summary>
    public event EventHandler<IList<ExtensionPlug>>? ExtensionPlugInitializationCompleted;

    public event EventHandler<Point>? MouseDownEvent;

    public event EventHandler<Point>? MouseUpEvent;
    public void OnMouseDown(Point p)
    {
        MouseDownEvent?.Invoke(this, p);
    }

    public void OnMouseUp(Point p)
    {
        MouseUpEvent?.Invoke(this, p);
    }

    /// <summary>
    /// These settings are read only by InitializeWebView2, so they must be set before the native
    /// control is created. ProfileName and IsInPrivateMode apply only when no ControllerOptions was
    /// supplied, and UserDataFolder only when no Environment was supplied.
    /// </summary>
    public bool IsInPrivateMode { get; set; } = false;
    public string ProfileName { get; set; }
    public string UserDataFolder { get; set; }
    public bool EnableExtension { get; set; } = false;
    public string ExtensionFolder { get; set; }
    public CoreWebView2 CoreWebView2 { get; set; } = null;
    public  CoreWebView2Environment? Environment { get; set; } = null;
    public  CoreWebView2ControllerOptions? ControllerOptions { get; set; } = null;
    /// <summary>
    /// Appended to by initialization. Each entry pairs an installed extension with the folder its
    /// files and manifest were read from.
    /// </summary>
    public  IList<ExtensionPlug> ExtensionPlugs { get; set; } = new List<ExtensionPlug>();

    /// <summary>
    /// When the browser sits on about:blank but Source holds an address, this navigates there
    /// instead of reloading the blank page. The null-conditional calls make it do nothing before
    /// initialization.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanReload))]
    public void Reload()
    {
        if (CoreWebView2?.Source == "about:blank" && Source != null)
        {
            CoreWebView2.Navigate(Source);
            return;
        }
        CoreWebView2?.Reload();

    }

    /// <summary>
    /// Requires an initialized CoreWebView2. Through the command it runs only while CanGoForward is
    /// true, which SetBtnState sets only once a controller exists; the same holds for GoBack and
    /// Stop.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanGoForward))]
    public void GoForward()
    {
        CoreWebView2.GoForward();
    }

    [RelayCommand(CanExecute = nameof(CanGoBack))]
    public void GoBack()
    {
        CoreWebView2.GoBack();
    }

    [RelayCommand(CanExecute = nameof(CanStop))]
    public void Stop()
    {
        CoreWebView2.Stop();
    }

    /// <summary>
    /// Static, so shared by every control in the process. A profile name present here means its
    /// extension folder was already scanned, and later controls of that profile go straight to
    /// enabling and mapping.
    /// </summary>
    private static Dictionary<string,bool> _initDictionary = new Dictionary<string,bool>();
    /// <summary>
    /// Sets Environment and ControllerOptions from its arguments, replacing earlier values, so
    /// callers wanting the constructor's values must pass them back, as CreateNativeControlCore
    /// does. The host window is created before the first await, so a caller that doesn't await
    /// still sees _webViewWindow set when the call returns.
    /// </summary>
    public async Task InitializeWebView2(CoreWebView2Environment? environment = null, CoreWebView2ControllerOptions? controllerOptions = null)
    {
        try
        {
            Environment = environment;
            ControllerOptions   = controllerOptions;
            _webViewWindow = new CoreWebView2HostWindow();
            // Without an environment, builds one stored under UserDataFolder that registers the
            // custom scheme named extension, allows browser extensions and turns tracking
            // prevention off.
            if (Environment == null)
            {
                var environmentOptions = new CoreWebView2EnvironmentOptions(null, null, null, false,
                    new List<CoreWebView2CustomSchemeRegistration>([
                        new CoreWebView2CustomSchemeRegistration("extension") { }
                    ]));
                environmentOptions.AreBrowserExtensionsEnabled = true;
                environmentOptions.EnableTrackingPrevention = false;
                Environment = await CoreWebView2Environment.CreateAsync(null, UserDataFolder, environmentOptions);

            }

            // Options built here carry the private-mode flag and profile name, which select the
            // browser profile. Options that were supplied are used as given.
            if (ControllerOptions == null)
            {
                ControllerOptions = Environment.CreateCoreWebView2ControllerOptions();
                ControllerOptions.IsInPrivateModeEnabled = IsInPrivateMode;
                ControllerOptions.ProfileName =  ProfileName ;
            }
            _webViewController = ControllerOptions == null
            ? await Environment!.CreateCoreWebView2ControllerAsync(_webViewWindow.Handle)
            : await Environment!.CreateCoreWebView2ControllerAsync(_webViewWindow.Handle, ControllerOptions);

            CoreWebView2 = _webViewController.CoreWebView2;
            
            CoreWebView2.Settings.IsWebMessageEnabled = true;
            _webViewWindow.WebView2Controller = _webViewController;
            // The control becomes visible only now that there is a controller to show; the child
            // window is then sized to fit.
            IsVisible = true;
            _webViewWindow.WebView2Controller.IsVisible = true;
            _webViewWindow.ResizeChildWindow();
            // These handlers feed the mirrored properties; Dispose removes exactly this set.
            CoreWebView2.NavigationStarting += _coreWebView2_NavigationStarting;
            CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
            CoreWebView2.SourceChanged += _coreWebView2_SourceChanged;
            CoreWebView2.HistoryChanged += CoreWebView2_HistoryChanged;
            CoreWebView2.DocumentTitleChanged += CoreWebView2_DocumentTitleChanged;
            CoreWebView2.FaviconChanged += CoreWebView2_FaviconChanged;
            
            CoreWebView2.StatusBarTextChanged += CoreWebView2_StatusBarTextChanged;
            CoreWebView2.ServerCertificateErrorDetected += CoreWebView2_ServerCertificateErrorDetected;
            
            // Raised synchronously before extensions load and before the first navigation, so
            // handlers can configure CoreWebView2 beforehand.
            CoreWebView2InitializationCompleted?.Invoke(this,
                new CoreWebView2InitializationCompletedEventArgs(null));

            if (EnableExtension)
            {
                try
                {
                    // The installed list decides which folders to install. Each subfolder of
                    // ExtensionFolder is named by extension id and holds the unpacked extension in
                    // its first child folder. For example, ExtensionFolder/abc/1.0 is installed
                    // from 1.0 when no installed extension has id abc.
                    var exts = await CoreWebView2.Profile.GetBrowserExtensionsAsync();

                    if (!string.IsNullOrWhiteSpace(ProfileName) && !_initDictionary.ContainsKey(ProfileName))
                    {
                        if (Directory.Exists(ExtensionFolder))
                        {
                            var extDirs = Directory.GetDirectories(ExtensionFolder);
                            foreach (var directory in extDirs)
                            {
                                // A failed install, including a folder with no child folder, is
                                // swallowed so the remaining folders are still tried.
                                try
                                {
                                    if (!exts.Any(ext=> ext.Id  == Path.GetFileNameWithoutExtension(directory)))
                                    {
                                        await CoreWebView2.Profile.AddBrowserExtensionAsync(Directory.GetDirectories(directory)[0]);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                
                            }
                            // Recorded even when some installs failed, so failed ones are not
                            // retried until the process restarts.
                            // Another control of the same profile may have recorded it across the
                            // awaits above, so the entry is set rather than added.
                            _initDictionary[ProfileName] = true;
                        }
                       
                    }
                    
                    // Re-read after installing so newly added extensions are also enabled and
                    // mapped.
                    exts = await CoreWebView2.Profile.GetBrowserExtensionsAsync();
                   
                    foreach (var browserExtension in exts)
                    {
                        try
                        {
                            // Every extension in the profile is enabled, even ones not under
                            // ExtensionFolder. Only those with a matching folder get an
                            // ExtensionPlug.
                            await browserExtension.EnableAsync(true);

                            var extensionPath = Path.Combine(ExtensionFolder, browserExtension.Id);

                            if (Directory.Exists(extensionPath))
                            {
                                ExtensionPlug extension = new ExtensionPlug()
                                {
                                    Id = browserExtension.Id,
                                    Name = browserExtension.Name,
                                    BasePath = Directory.GetDirectories(extensionPath).First()
                                };


                                // A missing or unparsable manifest.json throws into the
                                // per-extension catch, so that extension gets no host mapping and
                                // no ExtensionPlug.
                                extension.Manifest = JsonConvert.DeserializeObject<JObject>(
                                    await File.ReadAllTextAsync(
                                        Path.Combine(extension.BasePath, "manifest.json")));

                                // Maps a virtual host named after the extension id onto its files,
                                // so pages can request them under that host name.
                                CoreWebView2.SetVirtualHostNameToFolderMapping(extension.Id,extension.BasePath ,Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.Allow);
                                ExtensionPlugs.Add(extension);
                            }

                            
                        }
                        catch (Exception)
                        {
                        }
                        
                    }

                    if (ExtensionPlugInitializationCompleted != null)
                    {
                        ExtensionPlugInitializationCompleted(this,ExtensionPlugs);
                    }
                }
                catch (Exception ex)
                {
                    // Extension problems are only logged and leave the browser usable; navigation
                    // to Source below still happens.
                    Console.WriteLine("Failed to set up the extensions: " + ex.Message);
                }
                
            }
            // Navigates last, after the handlers are attached, so the first navigation already
            // updates IsLoading, the command flags and Source.
            if (Source != null)
            {
                CoreWebView2.Navigate(Source);
            }   
            
        }
        catch (Exception e)
        {
            // Failures are logged and reported to the handlers. The control can remain without a
            // controller, and CoreWebView2 may still be null.
            Console.WriteLine("Failed to initialize WebView2: " + e.Message);
            CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(e));
        }
    }

    /// <summary>
    /// Hands every certificate error back to the runtime's default handling instead of choosing an
    /// action here.
    /// </summary>
    private void CoreWebView2_ServerCertificateErrorDetected(object? sender, CoreWebView2ServerCertificateErrorDetectedEventArgs e)
    {
        e.Action = CoreWebView2ServerCertificateErrorAction.Default;
    }

    /// <summary>
    /// The status text, favicon and title handlers read the value from CoreWebView2, because these
    /// events pass no data of their own.
    /// </summary>
    private void CoreWebView2_StatusBarTextChanged(object? sender, object e)
    {
        StatusBarText = CoreWebView2?.StatusBarText;
    }

    private void CoreWebView2_FaviconChanged(object? sender, object e)
    {
        FaviconUri = CoreWebView2?.FaviconUri;
    }

    private void CoreWebView2_HistoryChanged(object? sender, object e)
    {
        SetBtnState();
    }

    /// <summary>
    /// Clears IsLoading before SetBtnState, so Reload re-enables and Stop disables whether the
    /// navigation succeeded or not.
    /// </summary>
    private void CoreWebView2_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        IsLoading = false;
        SetBtnState();
    }

    private void CoreWebView2_DocumentTitleChanged(object? sender, object e)
    {
        Title = CoreWebView2?.DocumentTitle;
    }

    /// <summary>
    /// Writes the normalized absolute form, so a host with no path gains a trailing slash. An
    /// address that doesn't parse as an absolute URI leaves Source unchanged.
    /// </summary>
    private void _coreWebView2_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
    {   
        if (Uri.TryCreate(CoreWebView2.Source, UriKind.Absolute, out Uri webViewSourceUri))
        {
                Source = webViewSourceUri!.AbsoluteUri;

        }
        SetBtnState();
    }

    /// <summary>
    /// Sets IsLoading before SetBtnState so the flags derived from it flip in the same step.
    /// </summary>
    private void _coreWebView2_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
    {
        IsLoading = true;
        SetBtnState();
    }

    /// <summary>
    /// Copies the history flags from the browser and derives the rest from IsLoading: while
    /// loading, Reload is off and Stop is on, and the reverse when idle. Does nothing before
    /// initialization.
    /// </summary>
    void SetBtnState()
    {
        if (CoreWebView2 != null)
        {
            CanGoBack = CoreWebView2.CanGoBack;
            CanGoForward = CoreWebView2.CanGoForward;
            CanReload = !IsLoading;
            CanStop = IsLoading;
        }
    }
    /// <summary>
    /// Clears the browsing data of the controller's whole profile, which other controls on the same
    /// profile also use, then reloads the page.
    /// </summary>
    [RelayCommand]
    public async void ClearCache()
    {
        if (CoreWebView2 != null)
        {
           
                await CoreWebView2.Profile.ClearBrowsingDataAsync();
                CoreWebView2.Reload();

        }

    }

    /// <summary>
    /// Toggles only the Avalonia control's visibility and leaves the browser controller's IsVisible
    /// untouched, unlike the WebViewIsVisible handler.
    /// </summary>
    [RelayCommand]
    public async Task VisibleChange()
    {
        IsVisible = !IsVisible;
    }
    
    /// <summary>
    /// Writes the page as PNG into memory, then rewinds the stream because writing left its
    /// position at the end, so Bitmap decodes from the start. Returns null before initialization.
    /// </summary>
    public async Task<Avalonia.Media.Imaging.Bitmap?> CapturePreview()
    {
        if (CoreWebView2 != null)
        {

            using (MemoryStream stream = new MemoryStream())
            {
                await CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, stream);
                stream.Seek(0, SeekOrigin.Begin);
                return new Avalonia.Media.Imaging.Bitmap(stream);
            }
        }

        return null;
    }

    /// <summary>
    /// On the first request, starts initialization without awaiting it. The host window already
    /// exists when that call returns, so it can be parented at once while the browser arrives
    /// later. After DestroyNativeControlCore, a later call reuses the same window and browser.
    /// </summary>
    protected override IPlatformHandle CreateNativeControlCore(IPlatformHandle parent)
    {
        if (_webViewWindow == null)
        {
            InitializeWebView2(Environment!, ControllerOptions!);
        }

        if (_webViewWindow != null)
        {
            // Set the CoreWebView2HostWindow as the child of the parent window
            _webViewWindow.SetParentHandle(parent.Handle);

            // Return the handle of the WebView2 window to Avalonia
            return new PlatformHandle(_webViewWindow.Handle, "HWND");
        }

        // Fallback to the default parent handle if WebView2 is not initialized
        return parent;
    }


    /// <summary>
    /// Only unparents the host window, so the browser and its page survive removal from the visual
    /// tree until Dispose releases them.
    /// </summary>
    protected override void DestroyNativeControlCore(IPlatformHandle control)
    {
        if (_webViewWindow != null)
        {
            _webViewWindow.SetParentHandle(IntPtr.Zero);
        }

        base.DestroyNativeControlCore(control);
    }

    protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e)
    {
        base.OnAttachedToLogicalTree(e);
    }
    

    protected override void OnUnloaded(Avalonia.Interactivity.RoutedEventArgs e)
    {
        // 不销毁 WebView2 的核心资源
    }

    /// <summary>
    /// Detaches the handlers InitializeWebView2 attached, then closes the controller and disposes
    /// the host window, nulling both so a repeated call skips them. CoreWebView2 keeps its
    /// reference afterwards.
    /// </summary>
    public void Dispose()
    {
        if (CoreWebView2 != null)
        {
            CoreWebView2.NavigationStarting -= _coreWebView2_NavigationStarting;
            CoreWebView2.NavigationCompleted -= CoreWebView2_NavigationCompleted;
            CoreWebView2.SourceChanged -= _coreWebView2_SourceChanged;
            CoreWebView2.HistoryChanged -= CoreWebView2_HistoryChanged;
            CoreWebView2.DocumentTitleChanged -= CoreWebView2_DocumentTitleChanged;
            CoreWebView2.FaviconChanged -= CoreWebView2_FaviconChanged;
            CoreWebView2.StatusBarTextChanged -= CoreWebView2_StatusBarTextChanged;
            CoreWebView2.ServerCertificateErrorDetected -= CoreWebView2_ServerCertificateErrorDetected;

        }
        
        
        

        if (_webViewController != null)
        {
            _webViewController.Close();
            _webViewController = null;
        }

        if (_webViewWindow != null)
        {
            _webViewWindow.Dispose();
            _webViewWindow = null;
        }
    }
    
    /// <summary>
    /// Throws if the host window has not been created yet or has already been disposed.
    /// </summary>
    public IntPtr Handle => _webViewWindow!.Handle;
}

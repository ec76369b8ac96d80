// Stand-in for a Xamarin.Forms platform head's services (what Forms.Init installs on a phone): the
// main-thread dispatcher, timers, font sizes, text measuring, the screen, system styles, storage.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();
        readonly MainLoop loop;
        readonly string storage;
        readonly Action quit;

        public PlatformServices(MainLoop loop, string storage, Action quit)
        {
            this.loop = loop;
            this.storage = storage;
            this.quit = quit;
        }

        public bool IsInvokeRequired => !loop.IsMainThread;

        /// <summary>
        /// Always Light in this stub; on a phone it follows the system's dark or light setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Enqueue(action);

        public Ticker CreateTicker() => new PhoneTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        // Android's sizes (sp) for named font sizes.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default:
                    return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType)
                        || typeof(SearchBar).IsAssignableFrom(targetElementType) ? 18 : 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default in this stub, where a phone head maps known platform
        /// colour names.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new StorageFolder(storage);

        /// <summary>
        /// This stub only writes a trace line; on a phone the system opens the URI.
        /// </summary>
        public void OpenUriAction(Uri uri) => Trace.WriteLine("open " + uri, "Device");

        public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.StartTimer(interval, callback);

        public void QuitApplication() => quit();

        // No native views: text is measured plainly (a character is half the font size wide, a line 1.3
        // times its height), other leaf views get a fixed touch-sized box.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = null;
            double font = 14;
            switch (view)
            {
                case Label l: text = l.FormattedText?.ToString() ?? l.Text; font = l.FontSize; break;
                case Button b: text = b.Text; font = b.FontSize; break;
                case Entry e: text = e.Text ?? e.Placeholder ?? " "; font = e.FontSize; break;
                case Editor e: text = e.Text ?? " "; font = e.FontSize; break;
                case SearchBar s: text = s.Text ?? s.Placeholder ?? " "; font = s.FontSize; break;
                case Picker p: text = p.SelectedItem?.ToString() ?? p.Title ?? " "; font = p.FontSize; break;
                case DatePicker d: text = d.Date.ToString(string.IsNullOrWhiteSpace(d.Format) ? "d" : d.Format); font = d.FontSize; break;
                case TimePicker t: text = t.Time.ToString(); font = t.FontSize; break;
                case ListView lv: return new SizeRequest(new Size(Fit(widthConstraint, 360), Fit(heightConstraint, 640)));
                case WebView _: return new SizeRequest(new Size(Fit(widthConstraint, 360), Fit(heightConstraint, 640)));
            }
            // A view without text, such as an image, gets 40 x 40 whatever its source. A 14-size
            // label "Hello" measures 5 × 7 = 35 wide and 1 × 14 × 1.3 = 18.2 high, with no
            // padding.
            if (text == null)
                return new SizeRequest(new Size(40, 40));
            var charWidth = Math.Max(font, 1) * 0.5;
            var lines = text.Split('\n');
            var widest = lines.Max(line => line.Length) * charWidth;
            var width = Math.Min(widest, double.IsInfinity(widthConstraint) ? widest : widthConstraint);
            var rows = lines.Sum(line => Math.Max(1, Math.Ceiling(line.Length * charWidth / Math.Max(width, charWidth))));
            var padding = view is Label ? 0 : 16;
            return new SizeRequest(new Size(width + padding, rows * font * 1.3 + padding));
        }

        static double Fit(double constraint, double size) => double.IsInfinity(constraint) ? size : Math.Min(constraint, size);
    }

    /// <summary>The animation clock: a 60 Hz tick on the main thread while an animation runs.</summary>
    sealed class PhoneTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;

        public PhoneTicker(MainLoop loop) => this.loop = loop;

        protected override void EnableTimer() =>
            timer = new Timer(_ => loop.Enqueue(() => SendSignals(16), quiet: true), null, 16, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>A phone screen of 360 x 640 (1080 x 1920 pixels), upright.</summary>
    sealed class PhoneDeviceInfo : DeviceInfo
    {
        public PhoneDeviceInfo() => CurrentOrientation = DeviceOrientation.Portrait;

        /// <summary>
        /// The screen size is fixed in this stub; a phone reports its real display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    /// <summary>The platform's own text styles (Device.Styles), which Application asks for.</summary>
    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            void Add(string key, double size) =>
                resources[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            Add(Device.Styles.TitleStyleKey, 24);
            Add(Device.Styles.SubtitleStyleKey, 16);
            Add(Device.Styles.BodyStyleKey, 16);
            Add(Device.Styles.CaptionStyleKey, 12);
            Add(Device.Styles.ListItemTextStyleKey, 16);
            Add(Device.Styles.ListItemDetailTextStyleKey, 14);
            return resources;
        }
    }

    /// <summary>Keeps Application.Properties in the app's storage between runs.</summary>
    sealed class PropertyStore : IDeserializer
    {
        readonly string path;
        readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

        public PropertyStore(string path) => this.path = path;

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            try
            {
                if (File.Exists(path))
                    using (var stream = File.OpenRead(path))
                        return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
            }
            catch (Exception ex) when (ex is SerializationException || ex is IOException)
            {
                Trace.WriteLine("could not read the properties: " + ex.Message, "Forms");
            }
            return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
                serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }

    /// <summary>The app's private storage, a folder under the device storage.</summary>
    sealed class StorageFolder : IIsolatedStorageFile
    {
        readonly string root;

        public StorageFolder(string root) => this.root = root;

        string Full(string path) => Path.Combine(root, path.TrimStart('/'));

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}

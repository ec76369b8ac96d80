// Stand-in for the zxing.portable assembly (not served here): XAML names it for
// ZXing.Common.EncodingOptions; the types live in the served ZXing.Net (assembly zxing).
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(ZXing.BarcodeFormat))]
[assembly: TypeForwardedTo(typeof(ZXing.Common.EncodingOptions))]

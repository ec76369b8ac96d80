// Stand-in for ZXing.Net.Mobile.Forms' ZXingBarcodeImageView (not served here): the value is
// encoded with the served ZXing.Net and shown as a BMP image; EncodedValue and Bitmap let a text
// host see what the image holds.
using System;
using System.IO;
using Xamarin.Forms;
using ZXing;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarcodeFormatProperty = BindableProperty.Create(
            nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView), BarcodeFormat.QR_CODE,
            propertyChanged: Regenerate);

        public static readonly BindableProperty BarcodeValueProperty = BindableProperty.Create(
            nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), null,
            propertyChanged: Regenerate);

        public static readonly BindableProperty BarcodeOptionsProperty = BindableProperty.Create(
            nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView), null,
            propertyChanged: Regenerate);

        public BarcodeFormat BarcodeFormat
        {
            get => (BarcodeFormat)GetValue(BarcodeFormatProperty);
            set => SetValue(BarcodeFormatProperty, value);
        }

        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }

        public EncodingOptions BarcodeOptions
        {
            get => (EncodingOptions)GetValue(BarcodeOptionsProperty);
            set => SetValue(BarcodeOptionsProperty, value);
        }

        /// <summary>The value the current image encodes; null when there is no image.</summary>
        public string EncodedValue { get; private set; }

        /// <summary>The current image as BMP file bytes; null when there is no image.</summary>
        public byte[] Bitmap { get; private set; }

        static void Regenerate(BindableObject bindable, object oldValue, object newValue) =>
            ((ZXingBarcodeImageView)bindable).Regenerate();

        /// <summary>Encodes the value; a value the format cannot hold leaves no image, as a failed render would.</summary>
        void Regenerate()
        {
            byte[] bitmap = null;
            var value = BarcodeValue;
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    var writer = new BarcodeWriterPixelData { Format = BarcodeFormat, Options = BarcodeOptions ?? new EncodingOptions() };
                    var pixels = writer.Write(value);
                    bitmap = ToBmp(pixels.Width, pixels.Height, pixels.Pixels);
                }
                catch (Exception e) when (e is ArgumentException || e is WriterException || e is IndexOutOfRangeException)
                {
                    // ZXing's pixel renderer also fails (IndexOutOfRange) on a 1D height too small for its text row.
                }
            }
            Bitmap = bitmap;
            EncodedValue = bitmap == null ? null : value;
            Source = bitmap == null ? null : ImageSource.FromStream(() => new MemoryStream(bitmap));
        }

        /// <summary>A 32-bit top-down BMP of BGRA pixels (the layout ZXing's PixelData uses).</summary>
        static byte[] ToBmp(int width, int height, byte[] bgra)
        {
            const int headerSize = 14 + 40;
            var bmp = new byte[headerSize + bgra.Length];
            using (var w = new BinaryWriter(new MemoryStream(bmp)))
            {
                w.Write((byte)'B');
                w.Write((byte)'M');
                w.Write(bmp.Length);
                w.Write(0);
                w.Write(headerSize);
                w.Write(40);
                w.Write(width);
                w.Write(-height);
                w.Write((short)1);
                w.Write((short)32);
                w.Write(0);
                w.Write(bgra.Length);
                w.Write(2835);
                w.Write(2835);
                w.Write(0);
                w.Write(0);
                w.Write(bgra);
            }
            return bmp;
        }
    }
}

using Syncfusion.Pdf;
using Syncfusion.Presentation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.Licensing;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

namespace BrabeBex.Presentation
{
    public partial class ViewDocumentContentPage : ContentPage
    {
        private readonly byte[] _documentData;
        private readonly string _fileName;
        public ViewDocumentContentPage(string documentData, string fileName, bool isModal = false)
        {
            // Throws FormatException if the string is not valid Base64. This happens before
            // InitializeComponent, so the page is never built.
            _documentData = Convert.FromBase64String(documentData);
            _fileName = fileName;

            InitializeComponent();

            // The custom back bar is shown only when the page is pushed modally, because its
            // button pops a modal page.
            navigationGrid.IsVisible = isModal;

            SetPlatformSpecificAppearance();
        }

        /// <summary>
        /// This overload never styles or wires the navigation bar. With isModal defaulting to false
        /// elsewhere, the bar stays as declared in XAML.
        /// </summary>
        public ViewDocumentContentPage(byte[] documentData, string fileName)
        {
            _documentData = documentData;
            _fileName = fileName;

            InitializeComponent();
        }

        private void SetPlatformSpecificAppearance()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Sizes 44 and 56 give iOS a light bar with a tinted title and other platforms a
                // tinted bar with a white, start-aligned title.
                navigationGrid.HeightRequest = 44;
                navigationGrid.BackgroundColor = Color.FromHex("#F8F8F8");
                headingLabel.TextColor = Color.FromHex("#E75158");
                headingLabel.HorizontalOptions = LayoutOptions.Center;
            }
            else
            {
                navigationGrid.HeightRequest = 56;
                navigationGrid.BackgroundColor = Color.FromHex("#E75158");
                headingLabel.TextColor = Color.White;
                headingLabel.Margin = new Thickness(0, 15, 0, 0);
                imgBack.Margin = new Thickness(0, 15, 0, 1);
                headingLabel.HorizontalOptions = LayoutOptions.Start;
            }

            imgBack.Source = "backButton.png";
            btnBack.Clicked += BtnBack_Clicked; 
        }
        async void BtnBack_Clicked(object sender, EventArgs e)
        {
            // Assumes the page was presented with PushModalAsync; otherwise there is no modal page
            // to pop.
            await Navigation.PopModalAsync();
        }
        private async Task PrepareDocumentAsync()
        {
            // Run the synchronous method in a background task
            await Task.Run(() =>
            {
                // The extension is taken from the last dot, so "report.final.DOCX" gives ".docx"
                // after lowering. A name without a dot yields the whole name, which matches no
                // case.
                string[] parts = _fileName.Split('.');
                string fileExtension = '.' + parts[parts.Length - 1];
                fileExtension = fileExtension.ToLower();
                switch (fileExtension)
                {
                    case ".doc":
                    case ".docx":
                        DisplayWordDocument();
                        break;
                    case ".xls":
                    case ".xlsx":
                        DisplayExcelDocument();
                        break;
                    case ".pdf":
                        DisplayPDFDocument();
                        break;
                    case ".ppt":
                    case ".pptx":
                        DisplayPowerPointDocument();
                        break;
                }
            });
        }
    
        /// <summary>
        /// Declared async void because it overrides a void lifecycle method. Exceptions are caught
        /// here so they do not escape to the caller.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Shown before the await so the indicator is visible for the whole background
            // conversion.
            DependencyService.Get<IProgressInterface>().Show("Loading...");

            try
            {
                // An extension that matches no case loads nothing, and the open is still recorded
                // for analytics.
                await PrepareDocumentAsync();
                var events = new Dictionary<string, string>
                        {
                            { "FileName", this._fileName }
                        };

                Analytics.TrackEvent("Document Opened", events);

            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
            
            // Runs on both the success and the failure path, so the loading indicator is hidden
            // even when conversion throws.
            DependencyService.Get<IProgressInterface>().Hide();
        }
        private void DisplayPowerPointDocument()
        {
            var memoryStream = new MemoryStream(this._documentData);

            // Load the existing presentation from a memory stream
            var pptxStream = memoryStream;



            // Load an existing presentation
            IPresentation presentation = Syncfusion.Presentation.Presentation.Open(pptxStream);



            // Create memory stream to assign PDF document stream
            MemoryStream pdfStream = new MemoryStream();




            // Convert PowerPoint presentation to PDF document
            PdfDocument doc = Syncfusion.PresentationToPdfConverter.PresentationToPdfConverter.Convert(presentation);




            // Save the PDF stream


            doc.Save(pdfStream);




            // Set the position at the beginning of the stream





            // Set loaded PDF document stream to PdfViewer control and view the document
            pdfStream.Position = 0;
            // The viewer is a UI control and must be touched on the main thread. The stream is
            // captured by the closure and stays open for the viewer.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                pdfViewerControl.LoadDocument(pdfStream);
            });



            
        }
        private void DisplayExcelDocument()
        {
            MemoryStream memoryStream = new MemoryStream(this._documentData);

            //Instantiate the Excel Engine.
            Syncfusion.XlsIO.ExcelEngine excelEngine = new Syncfusion.XlsIO.ExcelEngine();

            //Get the application instance.
            Syncfusion.XlsIO.IApplication application = excelEngine.Excel;

            // Load an existing Excel workbook.
            Syncfusion.XlsIO.IWorkbook workbook = application.Workbooks.Open(memoryStream);


            //Instantiates the XlsIORenderer.
            Syncfusion.XlsIORenderer.XlsIORenderer render = new Syncfusion.XlsIORenderer.XlsIORenderer();

            // Convert Excel document is converted to PDF document
            Syncfusion.Pdf.PdfDocument pdfDocument = render.ConvertToPDF(workbook);


            //Create the stream for PDF document and save
            MemoryStream stream = new MemoryStream();

            // Save the PDF stream


            pdfDocument.Save(stream);

            // Set the position at the beginning of the stream
            stream.Position = 0;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                pdfViewerControl.LoadDocument(stream);
            });
        }
        private  void DisplayPDFDocument()
        {
            // PDFs need no conversion. The viewer reads the original bytes directly.
            MemoryStream documentStream = new MemoryStream(this._documentData);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                pdfViewerControl.LoadDocument(documentStream);
            });
        }
        private void DisplayWordDocument()
        {
            MemoryStream stream = new MemoryStream(this._documentData);
            Syncfusion.DocIO.DLS.WordDocument document = new Syncfusion.DocIO.DLS.WordDocument(stream, _fileName.ToLower().EndsWith(".doc") ? Syncfusion.DocIO.FormatType.Doc : Syncfusion.DocIO.FormatType.Docx);


            //Instantiate the Word to PDF converter.
            Syncfusion.DocIORenderer.DocIORenderer render = new Syncfusion.DocIORenderer.DocIORenderer();
            // Charts in the document are rasterised as JPEG images in the generated PDF.
            render.Settings.ChartRenderingOptions.ImageFormat = Syncfusion.OfficeChart.ExportImageFormat.Jpeg;

            //Convert Word document into PDF document
            PdfDocument pdfDocument = render.ConvertToPDF(document);

            //Releases all resources used by the Word to PDF converter
            render.Dispose();

            //Releases all resources used by the Word document
            document.Dispose();
            
            MemoryStream outputStream = new MemoryStream();

            // Save the PDF stream


            pdfDocument.Save(outputStream);
            outputStream.Position = 0;

            //Close the PDF document
            pdfDocument.Close();

            MainThread.BeginInvokeOnMainThread(() =>
            {
                pdfViewerControl.LoadDocument(outputStream);
            });
        }
    }
}

namespace BrimerelValvovia.LibraryManager
{
    using System;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;


    /// <summary>
    /// The About box: title, copyright and license over the about background.
    /// </summary>
    public partial class AboutBox
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AboutBox"/> class.
        /// </summary>
        public AboutBox()
        {
            this.InitializeComponent();
            this.AboutImage.Source = Imaging.CreateBitmapSourceFromHBitmap(Properties.Resources.AboutBackground.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}

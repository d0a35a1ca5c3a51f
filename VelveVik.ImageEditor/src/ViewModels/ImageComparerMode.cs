/*
 * Declares the two image comparer modes, Slider and DiffView.
 */
namespace VelveVik.ImageEditor.Presentation.ViewModels
{
    public enum ImageComparerMode
    {
        /// <summary>
        /// As the first member, Slider has value zero and is the enum's default.
        /// </summary>
        Slider,
        DiffView
    }
}

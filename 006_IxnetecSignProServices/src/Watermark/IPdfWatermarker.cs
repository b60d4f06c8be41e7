namespace Ixnetec.SignPro.Services.Watermark
{
    /// <summary>
    /// Adds a watermark to the affected document.
    /// </summary>
    public interface IPdfWatermarker<T>
    {
        /// <summary>
        /// Adds a given <paramref name="watermarkString"/> to a given <typeparamref name="T"/>.
        /// </summary>
        /// <param name="document">The target <typeparamref name="T"/> PDF object.</param>
        /// <param name="watermarkString">The watermark string.</param>
        /// <param name="lcid">The target language localisation.</param>
        /// <returns>A boolean value indicating if the given <paramref name="watermarkString"/> has been added successfully.</returns>
        bool AddWatermark(T document, string watermarkString, int lcid);
    }
}

using System.Collections.Generic;

namespace Ixnetec.SignPro.Services.Rotation
{
    /// <summary>
    /// The possible clockwise rotations.
    /// </summary>
    public enum Rotate
    {
        /// <summary>
        /// No rotation. Specifies the default state of the page.
        /// </summary>
        Rotate0 = 0,

        /// <summary>
        /// 90 degrees rotation. Results in a 'landscape' rotation.
        /// </summary>

        Rotate90 = 1,

        /// <summary>
        /// 180 degrees rotation. Results in a upside-down orientation of the page.
        /// </summary>
        Rotate180 = 2,

        /// <summary>
        /// 270 degrees rotation. Results in a 'portrait' orientation.
        /// Usually used to restore page orientation after 90 degrees were applied.
        /// </summary>
        Rotate270 = 3
    }

    /// <summary>
    /// Rotates given PDF pages received as <typeparamref name="T"/> by a certain clockwise angle.
    /// </summary>
    public interface IPageRotationService<in T>
    {
        /// <summary>
        /// Rotates a given <see cref="T"/> page with a certain <see cref="Rotate"/> clockwise angle.
        /// </summary>
        /// <param name="document">The target <see cref="T"/> PDF.</param>
        /// <param name="pageIndex">The index of the <see cref="T"/> page to rotate.</param>
        /// <param name="rotation">The <see cref="Rotate"/> angle.</param>
        void RotatePageClockwise(T document, int pageIndex, Rotate rotation);

        /// <summary>
        /// Rotates a given <see cref="T"/> page range with a certain <see cref="Rotate"/> clockwise angle.
        /// </summary>
        /// <param name="document">The target <see cref="T"/> PDF.</param>
        /// <param name="pageIndices">The indices of the <see cref="T"/> pages to rotate.</param>
        /// <param name="rotation">The <see cref="Rotate"/> angle.</param>
        void RotatePageRangeClockwise(T document, List<int> pageIndices, Rotate rotation);

        /// <summary>
        /// Rotates all pages from a given <see cref="T"/> document clockwise with a certain <see cref="Rotate"/> angle.
        /// </summary>
        /// <param name="document">The target <see cref="T"/> PDF.</param>
        /// <param name="rotation">The <see cref="Rotate"/> angle.</param>
        void RotateAllPagesClockwise(T document, Rotate rotation);
    }
}

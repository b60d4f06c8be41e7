using System.Collections.Generic;
using System.Threading.Tasks;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Annotations;
using Patagames.Pdf.Net.Exceptions;
using Patagames.Pdf.Net.Wrappers.DocumentForms;
using Ixnetec.SignPro.Models;

namespace Ixnetec.SignPro.Services.FormFields
{
    /// <summary>
    /// Reads and edits the form fields of a document of type T.
    /// </summary>
    public interface IFormFieldService<T>
    {
        IEnumerable<GeneralFormFieldModel> LoadFormFields(T document);

        [System.Obsolete("Please use AddFormField instead.")]
        Task<T> AddFormFields(T pdfDocument, IEnumerable<GeneralFormFieldModel> formFields);

        /// <summary>
        /// The document is passed by ref, so an implementation may replace the caller's reference
        /// with a new document object.
        /// </summary>
        void AddFormField(GeneralFormFieldModel formField, ref T pdfDocument);

        /// <summary>
        /// Shows or hides the fields with the given ids on the document.
        /// </summary>
        void SetFormFieldViewStatus(bool isFormVisible, int[] formFieldIds, ref T pdfDocument);

        [System.Obsolete("Please use RemoveFormField instead.")]
        Task<T> RemoveFormFields(T pdfDocument, IEnumerable<GeneralFormFieldModel> formFields);

        void RemoveFormField(GeneralFormFieldModel formField, ref T pdfDocument);

        void ActivateFormField(GeneralFormFieldModel formField, ref T pdfDocument);

        /// <summary>
        /// Applies the given list of field models to the document; the ref parameter may be
        /// reassigned.
        /// </summary>
        void SetFormFields(List<GeneralFormFieldModel> formFields, ref T pdfDocument);

        /// <summary>
        /// Sets multiple form values at once.
        /// </summary>
        /// <param name="fieldValues">The key - value dictionary representing the form values. The key is the field's name, the value is the field's new value.</param>
        /// <param name="pdfDocumentModel">The pdfium document object.</param>
        void SetFormFieldValues(IDictionary<string, string> fieldValues, ref T pdfDocumentModel);
    }
}

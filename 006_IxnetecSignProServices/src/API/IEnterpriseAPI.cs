using System.IO;
using System.Threading.Tasks;
using Ixnetec.SignPro.Models.Enterprise;
using Ixnetec.SignPro.Models.Enums;

namespace Ixnetec.SignPro.Services.API
{
    /// <summary>
    /// Drives a document through an encoded JSON parameter set: ProcessAPIParameters opens it, and
    /// FinishAPI or FinishAPIAsync saves it and captures signatures.
    /// </summary>
    public interface IEnterpriseAPI<T>
    {
        /// <summary>
        /// Expecting a valid Base64 parameter string
        /// </summary>
        /// <param name="base64JsonApi">The JSON API parameters in Base64</param>
        /// <param name="apiParameters">The decoded and deserialised parameter structure</param>
        /// <returns>A PDF document object</returns>
        T ProcessAPIParameters(string base64JsonApi, out ApiParameterModel apiParameters);
        /// <summary>
        /// Performs saving and signature capture (where specified) and returns the PDF document
        /// object reference which can then be used with the viewer and other services
        /// </summary>
        /// <param name="document">The PDF document object</param>
        /// <param name="apiParameters">The decoded and deserialised parameter structure</param>
        Task FinishAPIAsync(T document, ApiParameterModel apiParameters, FileStream logFile, SaveFlags saveFlags);
        /// <summary>
        /// Performs saving and signature capture (where specified) and returns the PDF document
        /// object reference which can then be used with the viewer and other services
        /// </summary>
        /// <param name="document">The PDF document object</param>
        /// <param name="apiParameters">The decoded and deserialised parameter structure</param>

        void FinishAPI(T document, ApiParameterModel apiParameters, FileStream logFile, SaveFlags saveFlags);
    }
}

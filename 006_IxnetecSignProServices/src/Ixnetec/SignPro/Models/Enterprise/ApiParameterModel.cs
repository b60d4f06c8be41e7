using System.Collections.Generic;

namespace Ixnetec.SignPro.Models.Enterprise
{
    /// <summary>
    /// The enterprise API's parameter set (JSON, handed over in base64): how the session looks, which
    /// file it opens and saves, and the fields to add.
    /// </summary>
    public class ApiParameterModel
    {
        public ApiConfigurationModel Configuration { get; set; } = new ApiConfigurationModel();

        public ApiFileModel File { get; set; } = new ApiFileModel();

        public List<SignatureModel> Signatures { get; set; }

        public List<InitialsModel> Initials { get; set; }

        public List<ApiTextFieldModel> TextFields { get; set; }

        public List<ApiCheckboxModel> Checkboxes { get; set; }

        public List<ApiRadioButtonModel> RadioButtons { get; set; }

        public List<ApiDateFieldModel> DateFields { get; set; }
    }

    /// <summary>How the API session looks and behaves. ZoomFactor is a percentage (10 to 1000).</summary>
    public class ApiConfigurationModel
    {
        public bool TabletDisplay { get; set; }

        /// <summary>The screen to show the document on when TabletDisplay is set; empty for the tablet found.</summary>
        public string TabletSelection { get; set; }

        public bool ShowAnnotate { get; set; }

        public bool ShowTopBar { get; set; }

        public bool ShowBottomBar { get; set; }

        public bool ShowDocumentPane { get; set; }

        public bool FitWidth { get; set; }

        public bool ShowManualSignature { get; set; }

        public bool AutoSave { get; set; }

        /// <summary>Fields come from text tags in the document instead of the parameter lists.</summary>
        public bool ProcessTextTags { get; set; }

        public bool EmbedFonts { get; set; }

        public int? ZoomFactor { get; set; }

        /// <summary>Where the session's log is uploaded when it ends.</summary>
        public string ErrorHandlerUrl { get; set; }
    }

    public class ApiFileModel
    {
        public ApiInputModel Input { get; set; } = new ApiInputModel();

        public ApiOutputModel Output { get; set; } = new ApiOutputModel();

        public ApiAuthenticationModel Authentication { get; set; }
    }

    /// <summary>Where the document comes from: a path, an HTTP GET URL or a Microsoft Graph drive item.</summary>
    public class ApiInputModel
    {
        public string FileSystem { get; set; }

        public string HttpGet { get; set; }

        public MicrosoftGraphModel MicrosoftGraph { get; set; }
    }

    /// <summary>Where the document goes: a path, an HTTP POST or PUT URL or a Microsoft Graph drive item.</summary>
    public class ApiOutputModel
    {
        public string FileSystem { get; set; }

        public string HttpPost { get; set; }

        public string HttpPut { get; set; }

        public MicrosoftGraphModel MicrosoftGraph { get; set; }
    }

    public class ApiAuthenticationModel
    {
        public string HttpUser { get; set; }

        public string HttpPassword { get; set; }

        /// <summary>A whole Authorization header value for the HTTP requests.</summary>
        public string AuthorizationHeader { get; set; }

        public string PdfUserPassword { get; set; }

        public string GraphAccessToken { get; set; }
    }

    /// <summary>A drive item: in the drive of UserEmail, else in the drive DriveId.</summary>
    public class MicrosoftGraphModel
    {
        public string DocumentId { get; set; }

        public string UserEmail { get; set; }

        public string DriveId { get; set; }
    }
}

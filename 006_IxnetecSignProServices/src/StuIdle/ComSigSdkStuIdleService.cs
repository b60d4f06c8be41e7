using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using JalriDor;
using Ixnetec.SignPro.Services.Licensing;
using Ixnetec.SignPro.Services.StuIdle;

namespace Ixnetec.SignPro.Services.StuIdle
{
    public class ComSigSdkStuIdleService : IStuIdleService
    {
        private readonly bool _stuShowIdleImage;
        /// <summary>
        /// The custom folder comes before the default folder, so its images take precedence.
        /// </summary>
        private readonly List<string> _stuImageFolders = new List<string>();

        public ComSigSdkStuIdleService(bool stuShowIdleImage, string stuCustomImagesFolder)
        {
            this._stuShowIdleImage = stuShowIdleImage;

            if (!string.IsNullOrEmpty(stuCustomImagesFolder))
            {
                // Environment variables such as %APPDATA% are expanded. A folder that does not
                // exist is silently dropped.
                string expandedCustomImageFolder = Environment.ExpandEnvironmentVariables(stuCustomImagesFolder);
                if (Directory.Exists(expandedCustomImageFolder))
                {
                    _stuImageFolders.Add(expandedCustomImageFolder);
                }
            }

            var defaultImageFolder = GetDefaultImageFolder();
            if (Directory.Exists(defaultImageFolder))
                this._stuImageFolders.Add(defaultImageFolder);
        }

        private static string GetDefaultImageFolder()
        {
            // The default is an "STU" folder next to the executing assembly.
            var exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(exeDir, "STU");
        }

        /// <summary>
        /// Looks for an image in the sub folder of each image folder that matches the
        /// model of the connected STU, and shows the first one found on the STU.
        /// </summary>
        /// <returns>A value indicating the result.</returns>
        public Status ShowImage(ILicenseService licenseService)
        {
            // When the image is disabled, the status stays Disabled and the pad is never
            // touched. With no folders, the status stays ImageNotFound.
            Status idleImageStatus = this._stuShowIdleImage ? Status.ImageNotFound : Status.Disabled;

            if (idleImageStatus != Status.Disabled && this._stuImageFolders.Count > 0)
            {
                // Create an instance of FlWizMgrCtl, and perform configuration.
                var flWizObj = new WizCtlClass();
                flWizObj.Licence = licenseService.LicenceString;

                bool stuConnected = flWizObj.PadConnect();

                if (stuConnected)
                {
                    string stuFolder = string.Empty;
                    var imageExtensions = new List<string> { ".png", ".jpg", ".gif" };

                    // Determine current STU type
                    switch (flWizObj.PadWidth)
                    {
                        case 396:
                            stuFolder = "STU-300";
                            break;
                        case 320:
                            stuFolder = "STU-430";
                            break;
                        case 640:
                            stuFolder = "STU-500";
                            break;
                        case 800:
                            stuFolder = "STU-5x0";
                            break;
                    }
                    
                    foreach (var imageFolder in _stuImageFolders)
                    {
                        string stuImageFolder = Path.Combine(imageFolder, stuFolder);
                        if (Directory.Exists(stuImageFolder))
                        {
                            // Only consider image file types
                            string imagePath = Directory.EnumerateFiles(stuImageFolder)
                                .Where(file => imageExtensions.Contains(Path.GetExtension(file)?.ToLower()))
                                .FirstOrDefault();

                            if (!string.IsNullOrEmpty(imagePath))
                            {
                                // If we find a matching image, use it, and exit the loop.
                                flWizObj.AddObject(ObjectType.Image, string.Empty, 0, 0, imagePath);
                                // A finish button is added with the image, so that Display has a
                                // control the user can use to end it.
                                flWizObj.AddObject(ObjectType.FinishButton, string.Empty, 0, 0);
                                flWizObj.Display();

                                idleImageStatus = Status.ImageShown;

                                break;
                            }
                        }
                    }

                    // The pad is disconnected whether or not an image was shown.
                    flWizObj.PadDisconnect();
                }
                else
                {
                    idleImageStatus = Status.StuNotFound;
                }
            }
        
            return idleImageStatus;
        }
    }
}

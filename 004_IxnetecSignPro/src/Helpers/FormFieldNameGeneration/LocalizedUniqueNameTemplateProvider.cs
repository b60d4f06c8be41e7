/*
 * Looks up a localized default-name template for each form field type; the resource key is a fixed
 * prefix plus the enum member's name, read with the resources' culture.
 */
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;

namespace Ixnetec.SignPro.Helpers.FormFieldNameGeneration
{
    public class LocalizedUniqueNameTemplateProvider : IUniqueNameTemplateProvider<FormFieldType>
    {
        private const string ResourceKeyPrefix = @"FormFieldDefaultNameFor";

        public string GetNameTemplate(FormFieldType type)
        {
            return Resources.ResourceManager.GetString(ResourceKeyPrefix + type.ToString(), Resources.Culture);
        }
    }
}

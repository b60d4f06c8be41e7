// Stand-in for NovaPDFComponent's atoms of the security and signatures views (the driver's
// component library can't be had): the selection atoms are the framework's; the editors are empty.
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.SecurityComponentNamespace
{
    public class SecuritySelectionAtom : SelectionAtom { }
    public class PasswordsAtom : Atom { }
    public class EncryptionLevelAtom : Atom { }
    public class PermissionsAtom : Atom { }
}

namespace NovaPDFComponent.SignaturesComponentNamespace
{
    public class SignaturesSelectionAtom : SelectionAtom { }
    public class SignaturesVisibilityAtom : Atom { }
    public class SystemCertificateAtom : Atom { }
    public class CreateCertificateAtom : Atom { }
    public class UserCertificateAtom : Atom { }
    public class FileCertificateAtom : Atom { }
    public class DisplayOptionsAtom : Atom { }
    public class SignatureElementsAtom : Atom { }
    public class SigningDetailsAtom : Atom { }
    public class GraphicNameDetailsAtom : Atom { }
    public class SignatureImageAtom : Atom { }
    public class BorderedPreviewAtom : Atom { }
}

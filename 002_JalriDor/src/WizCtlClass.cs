// Stands in for the signature pad's wizard control (the COM class JalriDor.WizCtlClass) and its
// ObjectType: there is no pad and no COM here, so PadConnect finds no pad and nothing is shown.
namespace JalriDor
{
    /// <summary>The kinds of object a wizard screen shows.</summary>
    public enum ObjectType
    {
        Image,
        FinishButton
    }

    /// <summary>Draws screens on a connected pad; with no pad it connects to nothing.</summary>
    public class WizCtlClass
    {
        public string Licence { get; set; }

        /// <summary>The connected pad's screen width in pixels; 0 with no pad.</summary>
        public int PadWidth { get; private set; }

        /// <summary>Connects to the first pad attached: there is none here.</summary>
        public bool PadConnect() => false;

        public void AddObject(ObjectType type, string id, int x, int y, object options = null)
        {
        }

        public void Display()
        {
        }

        public void PadDisconnect()
        {
            PadWidth = 0;
        }
    }
}

// Stand-in for LayoutEditor, the driver's page layout editor (can't be had; a renderer): the static
// state 008 sets and reads. There is no editor here whose lists or actions need refreshing.
namespace LayoutEditor
{
    public class LayoutEditorControl
    {
        public static bool ShowSDKValues { get; set; }

        /// <summary>Size of the editor's page, in device-independent pixels (A4 at 96 dpi).</summary>
        public static double PageWidth { get; set; } = 793.7;
        public static double PageHeight { get; set; } = 1122.5;

        public static readonly Refresher ListsRefresher = new Refresher();
        public static readonly Cleaner ActionsCleaner = new Cleaner();

        public class Refresher
        {
            public void Refresh()
            {
            }
        }

        public class Cleaner
        {
            public void ClearActions()
            {
            }
        }
    }
}

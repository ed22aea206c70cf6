/*
 * One update of the progress dialog: its title, the text shown by the bar, the progress (0..1),
 * whether the progress is unknown (a spinning icon instead of the bar) and whether it may be
 * cancelled. Worker threads hand one over and the dialog shows it on its next frame.
 */
namespace QuateVia.ui.menus
{
    public class ProgressUpdate
    {
        public readonly string title;
        public readonly string sliderText;
        public readonly float progress;
        public readonly bool indeterminate;
        public readonly bool allowCancel;

        public ProgressUpdate(string title, string sliderText, float progress, bool indeterminate, bool allowCancel)
        {
            this.title = title;
            this.sliderText = sliderText;
            this.progress = progress;
            this.indeterminate = indeterminate;
            this.allowCancel = allowCancel;
        }
    }
}

// Stands in for the MBProgressHUD kit (MBProgressHUDXamarin binding): a progress overlay view that
// keeps the values it is given, adds itself to the view passed in and shows when asked. No drawing.
using UIKit;

namespace MBProgressHUDXamarin
{
    public enum MBProgressHUDMode
    {
        AnnularDeterminate,
    }

    public enum MBProgressHUDAnimation
    {
        Zoom,
    }

    public class MBProgressHUD : UIView
    {
        /// <summary>Covers <paramref name="view"/> and adds itself to it, hidden until <see cref="Show"/>.</summary>
        public MBProgressHUD(UIView view)
        {
            Hidden = true;
            if (view != null)
            {
                Frame = view.Bounds;
                view.AddSubview(this);
            }
        }

        public string LabelText { get; set; }
        public string DetailsLabelText { get; set; }
        public MBProgressHUDMode Mode { get; set; }
        public float Progress { get; set; }
        public MBProgressHUDAnimation AnimationType { get; set; }

        public void Show(bool animated)
        {
            Hidden = false;
        }
    }
}

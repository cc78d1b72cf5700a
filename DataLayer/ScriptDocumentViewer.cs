/*
 * Holds the document viewer's tab, page and zoom state as a data contract, together with a byte of
 * change flags and the last requested zoom action. Setters change the state; when asked to mark
 * the change, they also call the base SetDirty and OR in the matching flag, so several kinds of
 * change can be pending at once. ResetDirty clears the flags, the zoom action and the zoom
 * rectangle but keeps tab, page, zoom value and mode.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Galtarix.Cascade.Project;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract, SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    public class ScriptDocumentViewer : ScriptBaseComponent
    {
        /// <summary>
        /// Bit flags combined in ModifiedFlag: a tab change followed by ZoomIn gives 0x01 | 0x04 =
        /// 5.
        /// </summary>
        public enum ModifiedFlags : byte
        {
            TabIndex = 0x0001,
            PageIndex = 0x0002,
            Zoom = 0x0004
        }

        /// <summary>
        /// Only the latest zoom action is kept, because each zoom call overwrites the previous one.
        /// </summary>
        public enum ZoomingAction
        {
            None = 0,
            ZoomIn,
            ZoomOut,
            ZoomValue,
            ZoomToRectangle,
            ZoomMode
        }

        [DataMember(Name = "modified")]
        public byte ModifiedFlag { get; set; }

        [DataMember(Name = "tabIndex")]
        public int TabIndex { get; set; }

        [DataMember(Name = "pageIndex")]
        public int PageIndex { get; set; }

        [DataMember(Name = "zoomAction")]
        public ZoomingAction ZoomAction { get; set; }

        [DataMember(Name = "zoomMode")]
        public CscZoomMode ZoomMode { get; set; }

        [DataMember(Name = "zoomVal")]
        public double ZoomValue { get; set; }

        /// <summary>
        /// Rectangle used by ZoomToRectangle; ResetDirty sets it back to zeros.
        /// </summary>
        [DataMember(Name = "x")]
        public int Left { get; set; }

        [DataMember(Name = "y")]
        public int Top { get; set; }

        [DataMember(Name = "h")]
        public int Height { get; set; }

        [DataMember(Name = "w")]
        public int Width { get; set; }

        /// <summary>
        /// ZoomValue 1 means 100 percent on the fraction scale that the tracker converts to and
        /// from.
        /// </summary>
        public ScriptDocumentViewer()
            : base(string.Empty, string.Empty)
        {
            SetToDefault();
            ResetDirty();
            ZoomValue = 1;
            ZoomMode = default(CscZoomMode);
        }

        public void SetToDefault()
        {
            TabIndex = 0;
            PageIndex = 0;
        }

        /// <summary>
        /// Calls the base SetDirty and adds the flag without clearing flags already set.
        /// </summary>
        public void SetDirty(ModifiedFlags flag)
        {
            SetDirty();
            ModifiedFlag |= (byte) flag;
        }

        public override void ResetDirty()
        {
            base.ResetDirty();

            ModifiedFlag = 0;
            Left = 0;
            Top = 0;
            Width = 0;
            Height = 0;
            ZoomAction = ZoomingAction.None;
        }

        public void SetActiveTab(int tabIndex, bool activateDirty = false)
        {
            TabIndex = tabIndex;

            if (activateDirty)
            {
                SetDirty(ModifiedFlags.TabIndex);
            }
        }

        public void SetActivePage(int pageIndex, bool activateDirty = false)
        {
            PageIndex = pageIndex;

            if (activateDirty)
            {
                SetDirty(ModifiedFlags.PageIndex);
            }
        }

        public void SetZoomMode(int zoomMode, bool activateDirty = false)
        {
            ZoomMode = (CscZoomMode) zoomMode;

            if (activateDirty)
            {
                ZoomAction = ZoomingAction.ZoomMode;
                SetDirty(ModifiedFlags.Zoom);
            }
        }

        /// <summary>
        /// ZoomIn and ZoomOut record only the action, so ZoomValue changes only through this
        /// method.
        /// </summary>
        public void SetZoomValue(double zoomValue, bool activateDirty = false)
        {
            ZoomValue = zoomValue;

            if (activateDirty)
            {
                ZoomAction = ZoomingAction.ZoomValue;
                SetDirty(ModifiedFlags.Zoom);
            }
        }

        public void ZoomIn()
        {
            ZoomAction = ZoomingAction.ZoomIn;
            SetDirty(ModifiedFlags.Zoom);
        }

        public void ZoomOut()
        {
            ZoomAction = ZoomingAction.ZoomOut;
            SetDirty(ModifiedFlags.Zoom);
        }

        public void ZoomToRectangle(int x, int y, int w, int h)
        {
            ZoomAction = ZoomingAction.ZoomToRectangle;
            Left = x;
            Top = y;
            Height = h;
            Width = w;
            SetDirty(ModifiedFlags.Zoom);
        }
    }
}

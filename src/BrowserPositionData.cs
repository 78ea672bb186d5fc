using System.Drawing;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Screen position of an embedded browser: the left and top of its topmost window, and the
    /// offset of the browser's render area inside that window, in whole pixels.
    /// </summary>
    internal class BrowserPositionData
    {
        public BrowserPositionData(int topmostWindowLeft, int topmostWindowTop, int renderOffsetX, int renderOffsetY, int width, int height)
        {
            TopmostWindowLeft = topmostWindowLeft;
            TopmostWindowTop = topmostWindowTop;
            RenderOffsetX = renderOffsetX;
            RenderOffsetY = renderOffsetY;
            Width = width;
            Height = height;
        }

        public int TopmostWindowLeft { get; }
        public int TopmostWindowTop { get; }
        public int RenderOffsetX { get; }
        public int RenderOffsetY { get; }
        public int Width { get; }
        public int Height { get; }

        /// <summary>
        /// The browser's render area in screen coordinates.
        /// </summary>
        public Rectangle GetRenderRect()
        {
            return new Rectangle(TopmostWindowLeft + RenderOffsetX, TopmostWindowTop + RenderOffsetY, Width, Height);
        }
    }
}

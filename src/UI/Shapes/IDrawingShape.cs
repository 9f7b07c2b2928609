using DevExpress.Diagram.Core;
using DevExpress.XtraDiagram;

namespace TeltaLix.UI.Shapes
{
    /// <summary>
    /// Defines a shape on the designer surface that draws itself.
    /// </summary>
    public interface IDrawingShape: IShape
    {
        /// <summary>
        /// Called when a shape should be drawn on the designer surface.
        /// </summary>
        /// <param name="e">The xtra diagram event parameters from DevExpress.</param>
        void Draw(CustomDrawItemEventArgs e);
    }
}

// Plain stand-in for DevExpress.XtraDiagram's diagram control (not served here): items of a chart
// and loading them from a document.
using System;
using System.Collections.Generic;
using System.IO;

namespace DevExpress.XtraDiagram
{
    public class DiagramItem
    {
    }

    public class DiagramControl : IDisposable
    {
        public List<DiagramItem> Items { get; } = new List<DiagramItem>();

        public void LoadDocument(Stream stream)
        {
            throw new NotImplementedException("The \"Agent\" behaviour: state charts compiled to C# and run per agent");
        }

        public virtual void Dispose()
        {
            Items.Clear();
        }
    }
}

/*
 * Saves a grid's column layout (which columns show, in what order and how wide) to an XML file on
 * close and puts it back on the next start. Columns are matched by FieldName; a saved column the
 * grid no longer has is skipped, and a grid column missing from the file keeps its layout.
 */
using System.Linq;
using System.Xml.Linq;
using DevExpress.Xpf.Grid;

namespace Audit
{
    public class GridControlLayoutSavior
    {
        public void SaveLayout(GridControl grid, string path)
        {
            new XElement("GridLayout",
                grid.Columns.Select(c => new XElement("Column",
                    new XAttribute("FieldName", c.FieldName ?? ""),
                    new XAttribute("Visible", c.Visible),
                    new XAttribute("VisibleIndex", c.VisibleIndex),
                    new XAttribute("Width", c.Width)))).Save(path);
        }

        public void LoadSavedLayout(GridControl grid, string path)
        {
            foreach (var saved in XElement.Load(path).Elements("Column"))
            {
                var column = grid.Columns.FirstOrDefault(c => c.FieldName == (string)saved.Attribute("FieldName"));
                if (column == null)
                {
                    continue;
                }
                column.Visible = (bool)saved.Attribute("Visible");
                column.VisibleIndex = (int)saved.Attribute("VisibleIndex");
                column.Width = (double)saved.Attribute("Width");
            }
        }
    }
}

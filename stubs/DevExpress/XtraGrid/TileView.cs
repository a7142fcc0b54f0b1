// Stand-in for DevExpress WinForms controls: tile view settings of a lookup popup (the lookup editor draws the rows).
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.TableLayout;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Views.Tile
{
    public enum TileViewLayoutMode { Default, Simple, List, Kanban }

    public delegate void TileViewCustomItemTemplateEventHandler(object sender, TileViewCustomItemTemplateEventArgs e);

    public class TileViewCustomItemTemplateEventArgs : EventArgs
    {
        public int RowHandle { get; }
        public TileViewItemTemplateCollection Templates { get; }
        public ItemTemplate Template { get; set; }
    }

    public class TileViewElementAppearances
    {
        public AppearanceObject Normal { get; } = new AppearanceObject();
        public AppearanceObject Selected { get; } = new AppearanceObject();
    }

    public class TileViewItemElementImageOptions
    {
        public Image Image { get; set; }
        public TileItemContentAlignment ImageAlignment { get; set; }
        public TileItemImageScaleMode ImageScaleMode { get; set; }
        public TileControlImageToTextAlignment ImageToTextAlignment { get; set; }
        public int ImageToTextIndent { get; set; }
    }

    public class TileViewItemElement
    {
        public TileViewElementAppearances Appearance { get; } = new TileViewElementAppearances();
        public TileViewItemElementImageOptions ImageOptions { get; } = new TileViewItemElementImageOptions();
        public TileViewColumn Column { get; set; }
        public int RowIndex { get; set; }
        public string Text { get; set; }
        public TileItemContentAlignment TextAlignment { get; set; }
        public Point TextLocation { get; set; }
    }

    public class TileViewItemElementCollection : DXCollection<TileViewItemElement> { }

    public class ItemTemplate
    {
        public string Name { get; set; }
        public TableColumnDefinitionCollection Columns { get; } = new TableColumnDefinitionCollection();
        public TableRowDefinitionCollection Rows { get; } = new TableRowDefinitionCollection();
        public TileViewItemElementCollection Elements { get; } = new TileViewItemElementCollection();
    }

    public class TileViewItemTemplateCollection : DXCollection<ItemTemplate> { }

    public class TileViewAppearances { public AppearanceObject ItemFocused { get; } = new AppearanceObject(); }

    public class TileViewOptionsBehavior
    {
        public bool AllowMousePanning { get; set; }
        public bool AllowSmoothScrolling { get; set; }
    }

    public class TileViewOptionsTiles
    {
        public bool AllowPressAnimation { get; set; }
        public Size ItemSize { get; set; }
        public TileViewLayoutMode LayoutMode { get; set; }
        public Orientation Orientation { get; set; }
        public Padding Padding { get; set; }
    }

    /// <summary>Tiles of rows of a data source; here it keeps the rows and the selection.</summary>
    public class TileView : ColumnView
    {
        readonly System.Collections.Generic.List<int> selected = new System.Collections.Generic.List<int>();

        /// <summary>Never raised: no tiles are drawn.</summary>
        public event TileViewCustomItemTemplateEventHandler CustomItemTemplate { add { } remove { } }

        public object DataSource { get; set; }
        public bool ActiveFilterEnabled { get; set; }
        public TileViewAppearances Appearance { get; } = new TileViewAppearances();
        public TileViewOptionsBehavior OptionsBehavior { get; } = new TileViewOptionsBehavior();
        public TileViewOptionsTiles OptionsTiles { get; } = new TileViewOptionsTiles();
        public TileViewItemTemplateCollection Templates { get; } = new TileViewItemTemplateCollection();
        public TableColumnDefinitionCollection TileColumns { get; } = new TableColumnDefinitionCollection();
        public TableRowDefinitionCollection TileRows { get; } = new TableRowDefinitionCollection();
        public TileViewItemElementCollection TileTemplate { get; } = new TileViewItemElementCollection();

        IList Rows => DataSource as IList ?? (DataSource as IEnumerable)?.Cast<object>().ToList() ?? (IList)new object[0];

        public override object GetRow(int rowHandle) => rowHandle >= 0 && rowHandle < Rows.Count ? Rows[rowHandle] : null;
        public override int GetDataSourceRowIndex(int rowHandle) => rowHandle;
        public override int GetRowHandle(int dataSourceIndex) => dataSourceIndex;
        public override int[] GetSelectedRows() => selected.Where(i => i < Rows.Count).ToArray();

        public override void SelectRow(int rowHandle)
        {
            if (rowHandle >= 0 && rowHandle < Rows.Count && !selected.Contains(rowHandle)) selected.Add(rowHandle);
        }
    }
}

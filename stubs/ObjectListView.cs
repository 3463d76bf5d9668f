// Stands in for the ObjectListView library (a ListView that shows a list of objects, one column per
// property named by AspectName, with in-place cell editing). Built on the Windows Forms ListView;
// only the members the program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace ControlBase
{
	public delegate void AspectPutterDelegate(object rowObject, object newValue);

	public class OLVColumn : ColumnHeader
	{
		public string AspectName { get; set; }
		/// <summary>
		/// HeaderTextAlign and UseInitialLetterForGroup are only stored in this stub; the library
		/// uses HeaderTextAlign to align the column's header text.
		/// </summary>
		public HorizontalAlignment HeaderTextAlign { get; set; }
		public bool UseInitialLetterForGroup { get; set; }
		public AspectPutterDelegate AspectPutter { get; set; }

		PropertyInfo Aspect(object row)
		{
			return row == null || string.IsNullOrEmpty(AspectName) ? null : row.GetType().GetProperty(AspectName);
		}

		public object GetValue(object row)
		{
			PropertyInfo pi = Aspect(row);
			return pi == null ? null : pi.GetValue(row, null);
		}

		public bool IsEditable(object row)
		{
			PropertyInfo pi = Aspect(row);
			return pi != null && (AspectPutter != null || pi.CanWrite);
		}

		// Text typed into the cell is converted to the aspect's type before it is put.
		public void PutText(object row, string text)
		{
			PropertyInfo pi = Aspect(row);
			object value = TypeDescriptor.GetConverter(pi.PropertyType).ConvertFromString(null, CultureInfo.CurrentCulture, text);
			if (AspectPutter != null) AspectPutter(row, value);
			else pi.SetValue(row, value, null);
		}
	}

	public class TypedColumn<T> where T : class
	{
		public delegate void TypedAspectPutterDelegate(T rowObject, object newValue);

		private readonly OLVColumn _column;

		public TypedColumn(OLVColumn column) { _column = column; }

		public TypedAspectPutterDelegate AspectPutter
		{
			set { _column.AspectPutter = value == null ? null : (AspectPutterDelegate)delegate(object row, object v) { value((T)row, v); }; }
		}
	}

	public class ObjectListView : ListView, ISupportInitialize
	{
		/// <summary>
		/// This stub's enum has only None and SingleClick, unlike the library, which also offers
		/// modes such as DoubleClick and F2Only.
		/// </summary>
		public enum CellEditActivateMode { None, SingleClick }

		private readonly List<OLVColumn> _allColumns = new List<OLVColumn>();
		private TextBox _editor;
		private ListViewItem _editItem;
		private OLVColumn _editColumn;
		private int _rowHeight = -1;

		public ObjectListView()
		{
			View = View.Details;
			FullRowSelect = true;
		}

		public List<OLVColumn> AllColumns { get { return _allColumns; } }
		public CellEditActivateMode CellEditActivation { get; set; }
		/// <summary>
		/// HeaderUsesThemes, HeaderWordWrap, SortGroupItemsByPrimaryColumn and UseFiltering are
		/// only stored in this stub and change nothing, whereas the library acts on each of them
		/// for header drawing, header wrapping, group sorting and model filtering.
		/// </summary>
		public bool HeaderUsesThemes { get; set; }
		public bool HeaderWordWrap { get; set; }
		public bool SortGroupItemsByPrimaryColumn { get; set; }
		public bool UseAlternatingBackColors { get; set; }
		public bool UseFiltering { get; set; }
		public bool UseHotItem { get { return HotTracking; } set { HotTracking = value; } }

		public int RowHeight
		{
			get { return _rowHeight; }
			set
			{
				_rowHeight = value;
				if (value > 0)
				{
					SmallImageList = new ImageList();
					SmallImageList.ImageSize = new Size(1, value);
				}
			}
		}

		public void BeginInit() { BeginUpdate(); }
		public void EndInit() { EndUpdate(); }

		public void SetObjects(IEnumerable objects)
		{
			BeginUpdate();
			Items.Clear();
			int i = 0;
			foreach (object o in objects ?? new object[0])
			{
				ListViewItem lvi = new ListViewItem();
				lvi.Tag = o;
				lvi.UseItemStyleForSubItems = true;
				for (int c = 1; c < Columns.Count; c++) lvi.SubItems.Add("");
				if (UseAlternatingBackColors && (i & 1) == 1) lvi.BackColor = Color.FromArgb(240, 240, 255);
				FillItem(lvi);
				Items.Add(lvi);
				i++;
			}
			EndUpdate();
		}

		private void FillItem(ListViewItem lvi)
		{
			for (int c = 0; c < Columns.Count; c++)
			{
				OLVColumn col = Columns[c] as OLVColumn;
				object v = col == null ? null : col.GetValue(lvi.Tag);
				lvi.SubItems[c].Text = v == null ? "" : Convert.ToString(v, CultureInfo.CurrentCulture);
			}
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			if (CellEditActivation == CellEditActivateMode.SingleClick) StartCellEdit(e.Location);
		}

		private void StartCellEdit(Point pt)
		{
			ListViewHitTestInfo hit = HitTest(pt);
			if (hit.Item == null || hit.SubItem == null) return;
			int c = hit.Item.SubItems.IndexOf(hit.SubItem);
			OLVColumn col = c >= 0 && c < Columns.Count ? Columns[c] as OLVColumn : null;
			if (col == null || !col.IsEditable(hit.Item.Tag)) return;
			EndCellEdit(false);
			_editItem = hit.Item;
			_editColumn = col;
			_editor = new TextBox();
			_editor.Bounds = hit.SubItem.Bounds;
			_editor.Text = hit.SubItem.Text;
			_editor.TextAlign = col.TextAlign;
			_editor.KeyDown += delegate(object s, KeyEventArgs k)
			{
				if (k.KeyCode == Keys.Enter) EndCellEdit(true);
				else if (k.KeyCode == Keys.Escape) EndCellEdit(false);
			};
			_editor.LostFocus += delegate { EndCellEdit(true); };
			Controls.Add(_editor);
			_editor.Focus();
			_editor.SelectAll();
		}

		private void EndCellEdit(bool commit)
		{
			if (_editor == null) return;
			TextBox editor = _editor;
			_editor = null;
			try
			{
				if (commit) _editColumn.PutText(_editItem.Tag, editor.Text);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			FillItem(_editItem);
			Controls.Remove(editor);
			editor.Dispose();
		}
	}
}

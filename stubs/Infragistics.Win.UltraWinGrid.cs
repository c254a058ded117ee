// Stand-in for Infragistics.Win.UltraWinGrid.UltraGrid: a control holding a caption (its Text),
// a group-by strip and a read-only DataGridView in virtual mode. The grid keeps its own rows,
// selection, active row, sort and column order, so all of them work before the control has a
// handle; the DataGridView only shows them and reports the user's clicks, keys and column drags.
// - DataSource: an IList (one column per public property of its items, keyed by name) or an
//   IListSource such as a DataTable; null shows no rows. Setting it binds at once; DataBind binds
//   again. Columns are kept by key across bindings with their settings (Hidden, Width, Format,
//   VisiblePosition, SortIndicator, SortComparer); new keys come last. Hidden columns are not
//   shown; cells show their value formatted by the column's Format; Width sets the share of a
//   column when AutoFitColumns is on. Rows.Refresh sorts again and shows the current values.
// - VisiblePosition: every column (hidden ones too) has a distinct position; setting one swaps it
//   with the column that held it. A column header that the user drops on another header moves the
//   column to that place (the stand-in's own drag: Mono's DataGridView cannot reorder columns),
//   renumbers the positions and raises AfterColPosChanged.
// - KeyDown, DoubleClick, DragEnter, DragOver, DragDrop, AllowDrop and ContextMenu are passed
//   between the grid and its DataGridView, so they work as on any control.
// - Sorting: setting a SortIndicator sorts by that column alone (None takes it out); a header
//   click does the same, and with Ctrl under HeaderClickAction.SortMulti it adds the column. Rows
//   are compared through the column's SortComparer (two UltraGridCells) or by value, ties and
//   unsorted rows in list order.
// - Selection: whole rows; click, Ctrl and Shift as DataGridView does them; MaxSelectedRows 1
//   means single selection, and selecting past the cap starts a new selection. Pressing on a row
//   of a multi-row selection keeps it, and moving the mouse with the button down raises
//   SelectionDrag.
// - Settings: colours, RowSelectors, MaxSelectedRows, AutoFitColumns, BorderStyle and
//   GroupByBox.Hidden are applied (gradients become the middle colour); LoadStyle, ViewStyle,
//   ViewStyleBand, RowConnectorStyle, CellClickAction, SelectType*, AllowDelete, AllowAddNew,
//   ScrollTipField, SupportThemes and the shift/ctrl flags of PerformAction are held.
// Left out: grouping rows by a column (the group-by strip says so, no UltraGridGroupByRow is ever
// made and IsGroupByColumn is always false), bands below the first, editing, adding and deleting
// rows by the user, scroll tips, and every member the program does not call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win;

namespace Infragistics.Win.UltraWinGrid
{
	public enum AllowAddNew
	{
		Default,
		No
	}

	public enum CellClickAction
	{
		Default,
		RowSelect
	}

	public enum HeaderClickAction
	{
		Default,
		SortMulti
	}

	public enum LoadStyle
	{
		Default,
		LoadOnDemand
	}

	public enum RefreshRow
	{
		ReloadData
	}

	public enum RowConnectorStyle
	{
		Default,
		Dotted,
		Inset
	}

	public enum SelectType
	{
		Default,
		None,
		SingleAutoDrag
	}

	public enum SortIndicator
	{
		None,
		Ascending,
		Descending
	}

	public enum UltraGridAction
	{
		SelectAllRows,
		ToggleRowSelection
	}

	public enum ViewStyle
	{
		Default,
		SingleBand
	}

	public enum ViewStyleBand
	{
		Default,
		OutlookGroupBy
	}

	public class AfterColPosChangedEventArgs : EventArgs
	{
	}

	public delegate void AfterColPosChangedEventHandler(object sender, AfterColPosChangedEventArgs e);

	public class UltraGrid : UserControl, ISupportInitialize
	{
		private Label _caption;
		private Label _groupByStrip;
		private GridView _view;
		private List<UltraGridColumn> _viewColumns = new List<UltraGridColumn>();
		private UltraGridLayout _layout;
		private UltraGridBand _band;
		private RowsCollection _rows;
		private Selected _selected;
		private List<UltraGridRow> _selectedRows = new List<UltraGridRow>();
		private bool _selectedInOrder = true;
		private UltraGridRow _activeRow;
		private object _dataSource;
		private bool _syncing;
		private bool _supportThemes = true;

		public event AfterColPosChangedEventHandler AfterColPosChanged;
		public event EventHandler AfterRowActivate;
		public event CancelEventHandler SelectionDrag;

		public UltraGrid()
		{
			_band = new UltraGridBand(this);
			_rows = new RowsCollection(this);
			_layout = new UltraGridLayout(this, _band, _rows);
			_selected = new Selected(new SelectedRowsCollection(this));

			_view = new GridView(this);
			_view.Dock = DockStyle.Fill;
			_view.VirtualMode = true;
			_view.ReadOnly = true;
			_view.AllowUserToAddRows = false;
			_view.AllowUserToDeleteRows = false;
			_view.AllowUserToResizeRows = false;
			_view.AllowUserToOrderColumns = false;
			_view.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			_view.CellValueNeeded += new DataGridViewCellValueEventHandler(OnViewCellValueNeeded);
			_view.SelectionChanged += new EventHandler(OnViewSelectionChanged);
			_view.CurrentCellChanged += new EventHandler(OnViewCurrentCellChanged);
			_view.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(OnViewColumnHeaderMouseClick);
			_view.KeyDown += new KeyEventHandler(OnViewKeyDown);
			_view.DoubleClick += new EventHandler(OnViewDoubleClick);
			_view.DragEnter += new DragEventHandler(OnViewDragEnter);
			_view.DragOver += new DragEventHandler(OnViewDragOver);
			_view.DragDrop += new DragEventHandler(OnViewDragDrop);

			_groupByStrip = new Label();
			_groupByStrip.Dock = DockStyle.Top;
			_groupByStrip.Height = 24;
			_groupByStrip.TextAlign = ContentAlignment.MiddleLeft;
			_groupByStrip.ForeColor = SystemColors.GrayText;
			_groupByStrip.Text = "Grouping rows by a column is not available.";

			_caption = new Label();
			_caption.Dock = DockStyle.Top;
			_caption.Height = 20;
			_caption.TextAlign = ContentAlignment.MiddleCenter;
			_caption.Visible = false;

			// The last added is docked first: caption on top, then the strip, then the rows.
			Controls.Add(_view);
			Controls.Add(_groupByStrip);
			Controls.Add(_caption);
			ApplySettings();
		}

		public object DataSource
		{
			get { return _dataSource; }
			set
			{
				_dataSource = value;
				DataBind();
			}
		}

		public UltraGridLayout DisplayLayout
		{
			get { return _layout; }
		}

		public RowsCollection Rows
		{
			get { return _rows; }
		}

		public Selected Selected
		{
			get { return _selected; }
		}

		public UltraGridRow ActiveRow
		{
			get { return _activeRow; }
			set { SetActiveRow(value, true); }
		}

		public bool SupportThemes
		{
			get { return _supportThemes; }
			set { _supportThemes = value; }
		}

		public override bool AllowDrop
		{
			get { return base.AllowDrop; }
			set
			{
				base.AllowDrop = value;
				_view.AllowDrop = value;
			}
		}

		public override ContextMenu ContextMenu
		{
			get { return base.ContextMenu; }
			set
			{
				base.ContextMenu = value;
				_view.ContextMenu = value;
			}
		}

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}

		// Reads the source again: new rows in list order, sorted by the sort columns; the
		// selection and the active row are dropped.
		public void DataBind()
		{
			IListSource listSource = _dataSource as IListSource;
			IList list = listSource != null ? listSource.GetList() : _dataSource as IList;
			PropertyDescriptorCollection properties = null;
			if (list is ITypedList)
			{
				properties = ((ITypedList)list).GetItemProperties(null);
			}
			else if (list != null && list.Count > 0)
			{
				properties = TypeDescriptor.GetProperties(list[0]);
			}
			if (properties != null)
			{
				_band.Columns.Bind(_band, properties);
				_band.SortedColumns.KeepOnly(_band.Columns);
			}

			foreach (UltraGridRow row in _rows.List)
			{
				row.Index = -1;
			}
			_rows.List.Clear();
			_selectedRows.Clear();
			_activeRow = null;
			if (list != null)
			{
				for (int i = 0; i < list.Count; i++)
				{
					_rows.List.Add(new UltraGridRow(this, list[i], i));
				}
			}
			Sort();
			SyncColumns();
			SyncView();
		}

		public void PerformAction(UltraGridAction action)
		{
			PerformAction(action, false, false);
		}

		public void PerformAction(UltraGridAction action, bool shift, bool ctrl)
		{
			if (action == UltraGridAction.SelectAllRows)
			{
				foreach (UltraGridRow row in _rows.List)
				{
					SelectRow(row, true, false);
				}
				SyncView();
			}
			else if (action == UltraGridAction.ToggleRowSelection && _activeRow != null)
			{
				SelectRow(_activeRow, !_activeRow.Selected, true);
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			_caption.Text = Text;
			_caption.Visible = !string.IsNullOrEmpty(Text);
		}

		internal List<UltraGridRow> SelectedRows
		{
			get
			{
				if (!_selectedInOrder)
				{
					_selectedRows.Sort(CompareIndex);
					_selectedInOrder = true;
				}
				return _selectedRows;
			}
		}

		internal void SelectRow(UltraGridRow row, bool selected, bool sync)
		{
			if (row.Index < 0 || row.IsSelected == selected)
			{
				return;
			}
			bool restarted = false;
			int max = _layout.Override.MaxSelectedRows;
			if (selected && max > 0 && _selectedRows.Count >= max)
			{
				ClearSelectedRows(false);
				restarted = true;
			}
			row.IsSelected = selected;
			if (selected)
			{
				_selectedRows.Add(row);
				_selectedInOrder = false;
			}
			else
			{
				_selectedRows.Remove(row);
			}
			if (!sync)
			{
				return;
			}
			if (restarted)
			{
				SyncView();
				return;
			}
			_syncing = true;
			try
			{
				if (row.Index < _view.RowCount)
				{
					_view.Rows[row.Index].Selected = selected;
				}
			}
			finally
			{
				_syncing = false;
			}
		}

		internal void ClearSelectedRows(bool sync)
		{
			foreach (UltraGridRow row in _selectedRows)
			{
				row.IsSelected = false;
			}
			_selectedRows.Clear();
			if (sync)
			{
				SyncView();
			}
		}

		internal void SortChanged()
		{
			Sort();
			SyncColumns();
			SyncView();
		}

		internal void ColumnChanged()
		{
			SyncColumns();
			SyncView();
		}

		internal void OnSelectionDrag(CancelEventArgs e)
		{
			if (SelectionDrag != null)
			{
				SelectionDrag(this, e);
			}
		}

		// Puts the layout's settings on the DataGridView and the group-by strip.
		internal void ApplySettings()
		{
			UltraGridOverride over = _layout.Override;
			_groupByStrip.Visible = !_layout.GroupByBox.Hidden;
			_view.AutoSizeColumnsMode = _layout.AutoFitColumns ? DataGridViewAutoSizeColumnsMode.Fill
				: DataGridViewAutoSizeColumnsMode.None;
			_view.BorderStyle = _layout.BorderStyle == UIElementBorderStyle.None ? BorderStyle.None : BorderStyle.FixedSingle;
			_view.RowHeadersVisible = over.RowSelectors != DefaultableBoolean.False;
			_view.MultiSelect = over.MaxSelectedRows != 1;

			Color back = _layout.Appearance.BackColor;
			if (!back.IsEmpty)
			{
				_view.BackgroundColor = back;
				_view.DefaultCellStyle.BackColor = back;
			}
			Color fore = over.CellAppearance.ForeColor;
			if (!fore.IsEmpty)
			{
				_view.DefaultCellStyle.ForeColor = fore;
			}
			Color header = over.HeaderAppearance.FlatBackColor;
			if (!header.IsEmpty)
			{
				_view.EnableHeadersVisualStyles = false;
				_view.ColumnHeadersDefaultCellStyle.BackColor = header;
			}
			if (!over.RowAlternateAppearance.BackColor.IsEmpty)
			{
				_view.AlternatingRowsDefaultCellStyle.BackColor = over.RowAlternateAppearance.BackColor;
			}
			if (!over.RowAppearance.BorderColor.IsEmpty)
			{
				_view.GridColor = over.RowAppearance.BorderColor;
			}
			Color selected = over.SelectedRowAppearance.FlatBackColor;
			if (!selected.IsEmpty)
			{
				_view.DefaultCellStyle.SelectionBackColor = selected;
				Color selectedFore = over.SelectedRowAppearance.ForeColor;
				_view.DefaultCellStyle.SelectionForeColor = !selectedFore.IsEmpty ? selectedFore
					: (!fore.IsEmpty ? fore : SystemColors.ControlText);
			}
		}

		private static int CompareIndex(UltraGridRow a, UltraGridRow b)
		{
			return a.Index.CompareTo(b.Index);
		}

		private void SetActiveRow(UltraGridRow row, bool sync)
		{
			if (row == _activeRow || (row != null && row.Index < 0))
			{
				return;
			}
			_activeRow = row;
			if (sync)
			{
				SyncView();
			}
			if (row != null && AfterRowActivate != null)
			{
				AfterRowActivate(this, EventArgs.Empty);
			}
		}

		// Each row's cells of the sort columns are read once, then compared.
		private void Sort()
		{
			int keys = _band.SortedColumns.Count;
			foreach (UltraGridRow row in _rows.List)
			{
				row.SortCells = new UltraGridCell[keys];
				for (int k = 0; k < keys; k++)
				{
					row.SortCells[k] = new UltraGridCell(row, _band.SortedColumns[k]);
				}
			}
			_rows.List.Sort(CompareRows);
			for (int i = 0; i < _rows.List.Count; i++)
			{
				_rows.List[i].Index = i;
				_rows.List[i].SortCells = null;
			}
			_selectedInOrder = false;
		}

		private int CompareRows(UltraGridRow a, UltraGridRow b)
		{
			for (int k = 0; k < _band.SortedColumns.Count; k++)
			{
				UltraGridColumn column = _band.SortedColumns[k];
				int result = column.Compare(a.SortCells[k], b.SortCells[k]);
				if (result != 0)
				{
					return column.SortIndicator == SortIndicator.Descending ? -result : result;
				}
			}
			return a.ListIndex.CompareTo(b.ListIndex);
		}

		// The DataGridView's columns are slots, one for each shown column in display order (Mono's
		// DataGridView does not keep DisplayIndex reliably, nor fits columns shown again); a new
		// order relabels the slots, and slots are added or taken away at the end.
		private void SyncColumns()
		{
			List<UltraGridColumn> order = new List<UltraGridColumn>();
			foreach (UltraGridColumn column in _band.Columns)
			{
				if (!column.Hidden)
				{
					order.Add(column);
				}
			}
			order.Sort(ColumnsCollection.ComparePosition);
			_syncing = true;
			try
			{
				while (_view.Columns.Count > order.Count)
				{
					_view.Columns.RemoveAt(_view.Columns.Count - 1);
					_viewColumns.RemoveAt(_viewColumns.Count - 1);
				}
				for (int i = 0; i < order.Count; i++)
				{
					UltraGridColumn column = order[i];
					if (i >= _view.Columns.Count)
					{
						DataGridViewTextBoxColumn viewColumn = new DataGridViewTextBoxColumn();
						viewColumn.SortMode = DataGridViewColumnSortMode.Programmatic;
						viewColumn.Name = column.Key;
						viewColumn.HeaderText = column.Key;
						viewColumn.Width = column.Width;
						viewColumn.FillWeight = column.Width;
						_view.Columns.Add(viewColumn);
					}
					else if (_viewColumns[i] != column)
					{
						_view.Columns[i].Name = column.Key;
						_view.Columns[i].HeaderText = column.Key;
						SetViewWidth(_view.Columns[i], column.Width);
					}
					_view.Columns[i].HeaderCell.SortGlyphDirection = column.SortIndicator == SortIndicator.Ascending
						? SortOrder.Ascending
						: (column.SortIndicator == SortIndicator.Descending ? SortOrder.Descending : SortOrder.None);
				}
				_viewColumns = order;
				_view.Invalidate();
			}
			finally
			{
				_syncing = false;
			}
		}

		internal void SetViewWidth(UltraGridColumn column)
		{
			int index = _viewColumns.IndexOf(column);
			if (index >= 0)
			{
				SetViewWidth(_view.Columns[index], column.Width);
			}
		}

		// Fitted columns share the width in proportion to their Width.
		private void SetViewWidth(DataGridViewColumn viewColumn, int width)
		{
			viewColumn.FillWeight = width;
			if (!_layout.AutoFitColumns)
			{
				viewColumn.Width = width;
			}
		}

		// A header dragged by the user onto another: the column takes that place, the ones between
		// move by one.
		private void MoveColumn(int from, int to)
		{
			List<UltraGridColumn> order = new List<UltraGridColumn>(_band.Columns.List);
			order.Sort(ColumnsCollection.ComparePosition);
			UltraGridColumn column = _viewColumns[from];
			UltraGridColumn target = _viewColumns[to];
			order.Remove(column);
			order.Insert(order.IndexOf(target) + (from < to ? 1 : 0), column);
			for (int i = 0; i < order.Count; i++)
			{
				order[i].Header.SetPosition(i);
			}
			SyncColumns();
			SyncView();
			if (AfterColPosChanged != null)
			{
				AfterColPosChanged(this, new AfterColPosChangedEventArgs());
			}
		}

		// Shows the rows, the selection and the active row in the DataGridView.
		private void SyncView()
		{
			_syncing = true;
			try
			{
				int count = _view.Columns.Count == 0 ? 0 : _rows.List.Count;
				if (_view.RowCount != count)
				{
					_view.Rows.Clear();
					_view.RowCount = count;
				}
				DataGridViewCell current = null;
				if (_activeRow != null && _activeRow.Index < count)
				{
					current = _view.Rows[_activeRow.Index].Cells[0];
				}
				if (_view.CurrentCell != current)
				{
					_view.CurrentCell = current;
				}
				_view.ClearSelection();
				foreach (UltraGridRow row in _selectedRows)
				{
					if (row.Index < count)
					{
						_view.Rows[row.Index].Selected = true;
					}
				}
				_view.Invalidate();
			}
			finally
			{
				_syncing = false;
			}
		}

		private void OnViewCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
		{
			if (e.RowIndex < _rows.List.Count && e.ColumnIndex < _viewColumns.Count)
			{
				e.Value = _rows.List[e.RowIndex].GetCellText(_viewColumns[e.ColumnIndex]);
			}
		}

		private void OnViewSelectionChanged(object sender, EventArgs e)
		{
			if (_syncing)
			{
				return;
			}
			ClearSelectedRows(false);
			foreach (DataGridViewRow viewRow in _view.SelectedRows)
			{
				if (viewRow.Index >= 0 && viewRow.Index < _rows.List.Count)
				{
					SelectRow(_rows.List[viewRow.Index], true, false);
				}
			}
		}

		private void OnViewCurrentCellChanged(object sender, EventArgs e)
		{
			if (!_syncing && _view.CurrentCell != null && _view.CurrentCell.RowIndex < _rows.List.Count)
			{
				SetActiveRow(_rows.List[_view.CurrentCell.RowIndex], false);
			}
		}

		private void OnViewColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || e.ColumnIndex < 0 || e.ColumnIndex >= _viewColumns.Count
				|| _view.HeaderDragged)
			{
				return;
			}
			UltraGridColumn column = _viewColumns[e.ColumnIndex];
			bool add = (ModifierKeys & Keys.Control) != 0 && _layout.Override.HeaderClickAction == HeaderClickAction.SortMulti;
			SortIndicator next = column.SortIndicator == SortIndicator.Ascending ? SortIndicator.Descending : SortIndicator.Ascending;
			_band.SetSort(column, next, add);
		}

		private void OnViewKeyDown(object sender, KeyEventArgs e)
		{
			OnKeyDown(e);
		}

		private void OnViewDoubleClick(object sender, EventArgs e)
		{
			OnDoubleClick(e);
		}

		private void OnViewDragEnter(object sender, DragEventArgs e)
		{
			OnDragEnter(e);
		}

		private void OnViewDragOver(object sender, DragEventArgs e)
		{
			OnDragOver(e);
		}

		private void OnViewDragDrop(object sender, DragEventArgs e)
		{
			OnDragDrop(e);
		}

		// The DataGridView that shows the rows. Pressing on a row of a multi-row selection keeps
		// the selection (it is reduced to that row on release if no drag started), and moving past
		// the drag size with the button down raises the grid's SelectionDrag. A column header
		// released over another header moves the column there.
		private class GridView : DataGridView
		{
			private UltraGrid _owner;
			private Rectangle _dragBox = Rectangle.Empty;
			private int _pendingRow = -1;
			private int _dragColumn = -1;
			private bool _headerDragged;

			public GridView(UltraGrid owner)
			{
				_owner = owner;
			}

			// Mono's DataGridView moves to its first cell when it gets a handle or a binding
			// context; the grid's own selection and active row are shown again instead.
			protected override void OnHandleCreated(EventArgs e)
			{
				_owner._syncing = true;
				try
				{
					base.OnHandleCreated(e);
				}
				finally
				{
					_owner._syncing = false;
				}
				_owner.SyncView();
			}

			protected override void OnBindingContextChanged(EventArgs e)
			{
				_owner._syncing = true;
				try
				{
					base.OnBindingContextChanged(e);
				}
				finally
				{
					_owner._syncing = false;
				}
				_owner.SyncView();
			}

			// True when the release under way ends a header drag, which sorts nothing (Mono
			// raises the header click before OnMouseUp).
			public bool HeaderDragged
			{
				get { return _headerDragged || DropColumn(PointToClient(MousePosition)) >= 0; }
			}

			private int DropColumn(Point p)
			{
				if (_dragColumn < 0)
				{
					return -1;
				}
				HitTestInfo hit = HitTest(p.X, p.Y);
				if (hit.Type == DataGridViewHitTestType.ColumnHeader && hit.ColumnIndex >= 0 && hit.ColumnIndex != _dragColumn)
				{
					return hit.ColumnIndex;
				}
				return -1;
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				_dragBox = Rectangle.Empty;
				_pendingRow = -1;
				_dragColumn = -1;
				_headerDragged = false;
				HitTestInfo hit = HitTest(e.X, e.Y);
				if (e.Button == MouseButtons.Left && hit.Type == DataGridViewHitTestType.ColumnHeader && hit.ColumnIndex >= 0)
				{
					// Not near an edge, where the header is resized.
					Rectangle header = GetColumnDisplayRectangle(hit.ColumnIndex, false);
					if (e.X > header.Left + 4 && e.X < header.Right - 4)
					{
						_dragColumn = hit.ColumnIndex;
					}
				}
				if (e.Button == MouseButtons.Left && hit.Type == DataGridViewHitTestType.Cell
					&& hit.RowIndex < _owner.Rows.Count)
				{
					Size size = SystemInformation.DragSize;
					_dragBox = new Rectangle(e.X - size.Width / 2, e.Y - size.Height / 2, size.Width, size.Height);
					if (ModifierKeys == Keys.None && _owner.Rows[hit.RowIndex].Selected && _owner.Selected.Rows.Count > 1)
					{
						_pendingRow = hit.RowIndex;
						Focus();
						return;
					}
				}
				base.OnMouseDown(e);
			}

			protected override void OnMouseMove(MouseEventArgs e)
			{
				if (e.Button == MouseButtons.Left && !_dragBox.IsEmpty && !_dragBox.Contains(e.Location))
				{
					_dragBox = Rectangle.Empty;
					_pendingRow = -1;
					if (_owner.Selected.Rows.Count > 0)
					{
						_owner.OnSelectionDrag(new CancelEventArgs());
						return;
					}
				}
				base.OnMouseMove(e);
			}

			protected override void OnMouseUp(MouseEventArgs e)
			{
				int to = DropColumn(e.Location);
				if (to >= 0)
				{
					int from = _dragColumn;
					_dragColumn = -1;
					_headerDragged = true;
					base.OnMouseUp(e);
					_owner.MoveColumn(from, to);
					return;
				}
				_dragColumn = -1;
				if (_pendingRow >= 0 && _pendingRow < _owner.Rows.Count)
				{
					UltraGridRow row = _owner.Rows[_pendingRow];
					_owner.ClearSelectedRows(false);
					row.Selected = true;
					row.Activate();
					_owner.SyncView();
				}
				_dragBox = Rectangle.Empty;
				_pendingRow = -1;
				base.OnMouseUp(e);
			}
		}
	}

	public class UltraGridLayout
	{
		private UltraGrid _grid;
		private BandsCollection _bands;
		private RowsCollection _rows;
		private GroupByBox _groupByBox;
		private UltraGridOverride _override;
		private Appearance _appearance = new Appearance();
		private bool _autoFitColumns;
		private UIElementBorderStyle _borderStyle = UIElementBorderStyle.Default;
		private LoadStyle _loadStyle = LoadStyle.Default;
		private ViewStyle _viewStyle = ViewStyle.Default;
		private ViewStyleBand _viewStyleBand = ViewStyleBand.Default;
		private RowConnectorStyle _rowConnectorStyle = RowConnectorStyle.Default;

		internal UltraGridLayout(UltraGrid grid, UltraGridBand band, RowsCollection rows)
		{
			_grid = grid;
			_bands = new BandsCollection(band);
			_rows = rows;
			_groupByBox = new GroupByBox(grid);
			_override = new UltraGridOverride(grid);
			_appearance.Changed += new EventHandler(OnSettingChanged);
		}

		public BandsCollection Bands
		{
			get { return _bands; }
		}

		public RowsCollection Rows
		{
			get { return _rows; }
		}

		public GroupByBox GroupByBox
		{
			get { return _groupByBox; }
		}

		public UltraGridOverride Override
		{
			get { return _override; }
		}

		public Appearance Appearance
		{
			get { return _appearance; }
		}

		public bool AutoFitColumns
		{
			get { return _autoFitColumns; }
			set { _autoFitColumns = value; _grid.ApplySettings(); }
		}

		public UIElementBorderStyle BorderStyle
		{
			get { return _borderStyle; }
			set { _borderStyle = value; _grid.ApplySettings(); }
		}

		public LoadStyle LoadStyle
		{
			get { return _loadStyle; }
			set { _loadStyle = value; }
		}

		public ViewStyle ViewStyle
		{
			get { return _viewStyle; }
			set { _viewStyle = value; }
		}

		public ViewStyleBand ViewStyleBand
		{
			get { return _viewStyleBand; }
			set { _viewStyleBand = value; }
		}

		public RowConnectorStyle RowConnectorStyle
		{
			get { return _rowConnectorStyle; }
			set { _rowConnectorStyle = value; }
		}

		private void OnSettingChanged(object sender, EventArgs e)
		{
			_grid.ApplySettings();
		}
	}

	public class GroupByBox
	{
		private UltraGrid _grid;
		private bool _hidden;

		internal GroupByBox(UltraGrid grid)
		{
			_grid = grid;
		}

		public bool Hidden
		{
			get { return _hidden; }
			set { _hidden = value; _grid.ApplySettings(); }
		}
	}

	public class UltraGridOverride
	{
		private UltraGrid _grid;
		private Appearance _cellAppearance = new Appearance();
		private Appearance _headerAppearance = new Appearance();
		private Appearance _rowAppearance = new Appearance();
		private Appearance _rowAlternateAppearance = new Appearance();
		private Appearance _selectedRowAppearance = new Appearance();
		private int _maxSelectedRows;
		private DefaultableBoolean _rowSelectors = DefaultableBoolean.Default;
		private DefaultableBoolean _allowDelete = DefaultableBoolean.Default;
		private AllowAddNew _allowAddNew = AllowAddNew.Default;
		private CellClickAction _cellClickAction = CellClickAction.Default;
		private HeaderClickAction _headerClickAction = HeaderClickAction.Default;
		private SelectType _selectTypeCell = SelectType.Default;
		private SelectType _selectTypeCol = SelectType.Default;
		private SelectType _selectTypeRow = SelectType.Default;

		internal UltraGridOverride(UltraGrid grid)
		{
			_grid = grid;
			EventHandler changed = new EventHandler(OnSettingChanged);
			_cellAppearance.Changed += changed;
			_headerAppearance.Changed += changed;
			_rowAppearance.Changed += changed;
			_rowAlternateAppearance.Changed += changed;
			_selectedRowAppearance.Changed += changed;
		}

		public Appearance CellAppearance
		{
			get { return _cellAppearance; }
		}

		public Appearance HeaderAppearance
		{
			get { return _headerAppearance; }
		}

		public Appearance RowAppearance
		{
			get { return _rowAppearance; }
		}

		public Appearance RowAlternateAppearance
		{
			get { return _rowAlternateAppearance; }
		}

		public Appearance SelectedRowAppearance
		{
			get { return _selectedRowAppearance; }
		}

		// 0 means no cap.
		public int MaxSelectedRows
		{
			get { return _maxSelectedRows; }
			set { _maxSelectedRows = value; _grid.ApplySettings(); }
		}

		public DefaultableBoolean RowSelectors
		{
			get { return _rowSelectors; }
			set { _rowSelectors = value; _grid.ApplySettings(); }
		}

		public DefaultableBoolean AllowDelete
		{
			get { return _allowDelete; }
			set { _allowDelete = value; }
		}

		public AllowAddNew AllowAddNew
		{
			get { return _allowAddNew; }
			set { _allowAddNew = value; }
		}

		public CellClickAction CellClickAction
		{
			get { return _cellClickAction; }
			set { _cellClickAction = value; }
		}

		public HeaderClickAction HeaderClickAction
		{
			get { return _headerClickAction; }
			set { _headerClickAction = value; }
		}

		public SelectType SelectTypeCell
		{
			get { return _selectTypeCell; }
			set { _selectTypeCell = value; }
		}

		public SelectType SelectTypeCol
		{
			get { return _selectTypeCol; }
			set { _selectTypeCol = value; }
		}

		public SelectType SelectTypeRow
		{
			get { return _selectTypeRow; }
			set { _selectTypeRow = value; }
		}

		private void OnSettingChanged(object sender, EventArgs e)
		{
			_grid.ApplySettings();
		}
	}

	public class BandsCollection
	{
		private UltraGridBand _band;

		internal BandsCollection(UltraGridBand band)
		{
			_band = band;
		}

		public UltraGridBand this[int index]
		{
			get
			{
				if (index != 0)
				{
					throw new ArgumentOutOfRangeException("index");
				}
				return _band;
			}
		}
	}

	public class UltraGridBand
	{
		private UltraGrid _grid;
		private ColumnsCollection _columns = new ColumnsCollection();
		private ColumnsCollection _sortedColumns = new ColumnsCollection();
		private BandHeader _header;
		private string _scrollTipField;

		internal UltraGridBand(UltraGrid grid)
		{
			_grid = grid;
			_header = new BandHeader(this);
		}

		public ColumnsCollection Columns
		{
			get { return _columns; }
		}

		// The sort columns, first key first.
		public ColumnsCollection SortedColumns
		{
			get { return _sortedColumns; }
		}

		public BandHeader Header
		{
			get { return _header; }
		}

		public string ScrollTipField
		{
			get { return _scrollTipField; }
			set { _scrollTipField = value; }
		}

		internal UltraGrid Grid
		{
			get { return _grid; }
		}

		// Sorts by the column alone, or adds it as a further sort key; None takes it out.
		internal void SetSort(UltraGridColumn column, SortIndicator indicator, bool add)
		{
			if (indicator == SortIndicator.None)
			{
				_sortedColumns.List.Remove(column);
			}
			else if (!add)
			{
				foreach (UltraGridColumn sorted in _sortedColumns)
				{
					sorted.SortIndicatorValue = SortIndicator.None;
				}
				_sortedColumns.List.Clear();
				_sortedColumns.List.Add(column);
			}
			else if (!_sortedColumns.Contains(column))
			{
				_sortedColumns.List.Add(column);
			}
			column.SortIndicatorValue = indicator;
			_grid.SortChanged();
		}
	}

	public class BandHeader
	{
		private UltraGridBand _band;

		internal BandHeader(UltraGridBand band)
		{
			_band = band;
		}

		public UltraGridBand Band
		{
			get { return _band; }
		}
	}

	public class ColumnsCollection : IEnumerable
	{
		private List<UltraGridColumn> _list = new List<UltraGridColumn>();

		internal List<UltraGridColumn> List
		{
			get { return _list; }
		}

		public int Count
		{
			get { return _list.Count; }
		}

		public UltraGridColumn this[int index]
		{
			get { return _list[index]; }
		}

		public UltraGridColumn this[string key]
		{
			get
			{
				UltraGridColumn column = Find(key);
				if (column == null)
				{
					throw new ArgumentException("No column has the key '" + key + "'.", "key");
				}
				return column;
			}
		}

		public bool Contains(UltraGridColumn column)
		{
			return _list.Contains(column);
		}

		public IEnumerator GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		// The columns of a new binding: those whose key was already there keep their object and
		// their order of positions, the new ones follow in the source's order.
		internal void Bind(UltraGridBand band, PropertyDescriptorCollection properties)
		{
			List<UltraGridColumn> columns = new List<UltraGridColumn>();
			List<UltraGridColumn> added = new List<UltraGridColumn>();
			foreach (PropertyDescriptor property in properties)
			{
				UltraGridColumn column = Find(property.Name);
				if (column == null)
				{
					column = new UltraGridColumn(band, property.Name);
					added.Add(column);
				}
				column.Property = property;
				columns.Add(column);
			}
			List<UltraGridColumn> kept = new List<UltraGridColumn>();
			foreach (UltraGridColumn column in columns)
			{
				if (!added.Contains(column))
				{
					kept.Add(column);
				}
			}
			kept.Sort(ComparePosition);
			kept.AddRange(added);
			for (int i = 0; i < kept.Count; i++)
			{
				kept[i].Header.SetPosition(i);
			}
			_list = columns;
		}

		// Leaves out the columns that are no longer in the given ones.
		internal void KeepOnly(ColumnsCollection columns)
		{
			for (int i = _list.Count - 1; i >= 0; i--)
			{
				if (!columns.Contains(_list[i]))
				{
					_list.RemoveAt(i);
				}
			}
		}

		private UltraGridColumn Find(string key)
		{
			foreach (UltraGridColumn column in _list)
			{
				if (column.Key == key)
				{
					return column;
				}
			}
			return null;
		}

		internal static int ComparePosition(UltraGridColumn a, UltraGridColumn b)
		{
			return a.Header.VisiblePosition.CompareTo(b.Header.VisiblePosition);
		}
	}

	public class UltraGridColumn
	{
		private UltraGridBand _band;
		private string _key;
		private UltraGridColumnHeader _header;
		private bool _hidden;
		private int _width = 100;
		private string _format;
		private SortIndicator _sortIndicator = SortIndicator.None;
		private IComparer _sortComparer;
		private PropertyDescriptor _property;

		internal UltraGridColumn(UltraGridBand band, string key)
		{
			_band = band;
			_key = key;
			_header = new UltraGridColumnHeader(this);
		}

		public string Key
		{
			get { return _key; }
		}

		public UltraGridColumnHeader Header
		{
			get { return _header; }
		}

		public bool Hidden
		{
			get { return _hidden; }
			set { _hidden = value; _band.Grid.ColumnChanged(); }
		}

		public int Width
		{
			get { return _width; }
			set { _width = value; _band.Grid.SetViewWidth(this); }
		}

		// A .NET format string for values that can be formatted, e.g. "###,###,### KB".
		public string Format
		{
			get { return _format; }
			set { _format = value; _band.Grid.ColumnChanged(); }
		}

		public SortIndicator SortIndicator
		{
			get { return _sortIndicator; }
			set { _band.SetSort(this, value, false); }
		}

		// Compares two UltraGridCells of this column; null compares the values.
		public IComparer SortComparer
		{
			get { return _sortComparer; }
			set
			{
				_sortComparer = value;
				if (_band.SortedColumns.Contains(this))
				{
					_band.Grid.SortChanged();
				}
			}
		}

		public bool IsGroupByColumn
		{
			get { return false; }
		}

		internal UltraGridBand Band
		{
			get { return _band; }
		}

		internal PropertyDescriptor Property
		{
			set { _property = value; }
		}

		internal SortIndicator SortIndicatorValue
		{
			set { _sortIndicator = value; }
		}

		internal object GetValue(object item)
		{
			return _property == null ? null : _property.GetValue(item);
		}

		internal string GetText(object value)
		{
			if (value == null || value is DBNull)
			{
				return "";
			}
			IFormattable formattable = value as IFormattable;
			if (!string.IsNullOrEmpty(_format) && formattable != null)
			{
				return formattable.ToString(_format, null);
			}
			return value.ToString();
		}

		internal int Compare(UltraGridCell a, UltraGridCell b)
		{
			if (_sortComparer != null)
			{
				return _sortComparer.Compare(a, b);
			}
			object x = a.Value;
			object y = b.Value;
			bool xNull = x == null || x is DBNull;
			bool yNull = y == null || y is DBNull;
			if (xNull || yNull)
			{
				return xNull == yNull ? 0 : (xNull ? -1 : 1);
			}
			if (x.GetType() == y.GetType() && x is IComparable)
			{
				return ((IComparable)x).CompareTo(y);
			}
			return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture);
		}
	}

	public class UltraGridColumnHeader
	{
		private UltraGridColumn _column;
		private int _visiblePosition;

		internal UltraGridColumnHeader(UltraGridColumn column)
		{
			_column = column;
		}

		// The column's place in display order, hidden columns counted; setting it swaps places
		// with the column that had it.
		public int VisiblePosition
		{
			get { return _visiblePosition; }
			set
			{
				ColumnsCollection columns = _column.Band.Columns;
				if (!columns.Contains(_column))
				{
					_visiblePosition = value;
					return;
				}
				int position = Math.Max(0, Math.Min(value, columns.Count - 1));
				foreach (UltraGridColumn other in columns)
				{
					if (other != _column && other.Header._visiblePosition == position)
					{
						other.Header._visiblePosition = _visiblePosition;
					}
				}
				_visiblePosition = position;
				_column.Band.Grid.ColumnChanged();
			}
		}

		internal void SetPosition(int position)
		{
			_visiblePosition = position;
		}
	}

	public class RowsCollection : IEnumerable
	{
		private UltraGrid _grid;
		private List<UltraGridRow> _list = new List<UltraGridRow>();

		internal RowsCollection(UltraGrid grid)
		{
			_grid = grid;
		}

		internal List<UltraGridRow> List
		{
			get { return _list; }
		}

		public int Count
		{
			get { return _list.Count; }
		}

		public UltraGridRow this[int index]
		{
			get { return _list[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		// Sorts again by the current values and shows them.
		public void Refresh(RefreshRow action)
		{
			_grid.SortChanged();
		}
	}

	public class UltraGridRow
	{
		private UltraGrid _grid;
		private object _listObject;
		private int _listIndex;
		private CellsCollection _cells;
		private int _index;
		private bool _selected;
		private UltraGridCell[] _sortCells;

		internal UltraGridRow(UltraGrid grid, object listObject, int listIndex)
		{
			_grid = grid;
			_listObject = listObject;
			_listIndex = listIndex;
			_cells = new CellsCollection(this);
		}

		// The place in display order; -1 once the grid is bound again.
		public int Index
		{
			get { return _index; }
			internal set { _index = value; }
		}

		public UltraGridBand Band
		{
			get { return _grid.DisplayLayout.Bands[0]; }
		}

		public CellsCollection Cells
		{
			get { return _cells; }
		}

		public bool Selected
		{
			get { return IsSelected; }
			set { _grid.SelectRow(this, value, true); }
		}

		public void Activate()
		{
			_grid.ActiveRow = this;
		}

		// The text the cell shows: the value formatted by the column's Format.
		public string GetCellText(UltraGridColumn column)
		{
			return column.GetText(column.GetValue(_listObject));
		}

		// The cells of the sort columns while the grid sorts.
		internal UltraGridCell[] SortCells
		{
			get { return _sortCells; }
			set { _sortCells = value; }
		}

		internal bool IsSelected
		{
			get { return _selected; }
			set { _selected = value; }
		}

		internal object ListObject
		{
			get { return _listObject; }
		}

		internal int ListIndex
		{
			get { return _listIndex; }
		}
	}

	// Stands for a row that groups others; the stand-in never makes one.
	public class UltraGridGroupByRow
	{
		private RowsCollection _rows;

		internal UltraGridGroupByRow(RowsCollection rows)
		{
			_rows = rows;
		}

		public RowsCollection Rows
		{
			get { return _rows; }
		}
	}

	public class CellsCollection
	{
		private UltraGridRow _row;

		internal CellsCollection(UltraGridRow row)
		{
			_row = row;
		}

		public UltraGridCell this[string key]
		{
			get { return new UltraGridCell(_row, _row.Band.Columns[key]); }
		}
	}

	public class UltraGridCell
	{
		private object _value;

		internal UltraGridCell(UltraGridRow row, UltraGridColumn column)
		{
			_value = column.GetValue(row.ListObject);
		}

		// The value of the row's item for the column when the cell was taken.
		public object Value
		{
			get { return _value; }
		}
	}

	public class Selected
	{
		private SelectedRowsCollection _rows;

		internal Selected(SelectedRowsCollection rows)
		{
			_rows = rows;
		}

		public SelectedRowsCollection Rows
		{
			get { return _rows; }
		}
	}

	// The selected rows in display order.
	public class SelectedRowsCollection : IEnumerable
	{
		private UltraGrid _grid;

		internal SelectedRowsCollection(UltraGrid grid)
		{
			_grid = grid;
		}

		public int Count
		{
			get { return _grid.SelectedRows.Count; }
		}

		public UltraGridRow this[int index]
		{
			get { return _grid.SelectedRows[index]; }
		}

		public void Clear()
		{
			_grid.ClearSelectedRows(true);
		}

		public IEnumerator GetEnumerator()
		{
			return new List<UltraGridRow>(_grid.SelectedRows).GetEnumerator();
		}
	}
}

// Stand-in for the Syncfusion controls the program uses (Syncfusion.Windows.Forms.Tools and
// Syncfusion.Reflection):
// - TabControlExt / TabPageExt: a plain TabControl / TabPage; ThemesEnabled, UserMoveTabs and
//   BorderStyle are held (tabs cannot be dragged, no themes, no border change).
// - GradientPanel: a Panel that paints GradientColors top to bottom when GradientBackground is
//   set; BorderColor, BorderSingle and Border3DStyle are held.
// - GroupView: a painted strip of items (picture from LargeImageList, text), left to right when
//   FlowView is set and top to bottom otherwise; the SelectedItem is drawn pressed, and a click on
//   an item sets SelectedItem and then raises GroupViewItemSelected. ButtonView, HighlightText,
//   TextWrap, the spacings, SmallImageList and ThemesEnabled are held; there are no groups, no
//   scrolling, no keyboard use and no item editing.
// - TypeLoader / TypeName: the names are held, nothing is loaded.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Syncfusion.Reflection
{
	public class TypeName
	{
		private string _name;

		public TypeName(string name)
		{
			_name = name;
		}

		public string Name
		{
			get { return _name; }
		}
	}

	public class TypeLoader : Component
	{
		private ArrayList _typesToLoadList = new ArrayList();

		public TypeLoader(IContainer container)
		{
			container.Add(this);
		}

		public ArrayList TypesToLoadList
		{
			get { return _typesToLoadList; }
		}
	}
}

namespace Syncfusion.Windows.Forms.Tools
{
	public class TabControlExt : TabControl
	{
		private bool _themesEnabled;
		private bool _userMoveTabs;
		private BorderStyle _borderStyle = BorderStyle.Fixed3D;

		public bool ThemesEnabled
		{
			get { return _themesEnabled; }
			set { _themesEnabled = value; }
		}

		public bool UserMoveTabs
		{
			get { return _userMoveTabs; }
			set { _userMoveTabs = value; }
		}

		public BorderStyle BorderStyle
		{
			get { return _borderStyle; }
			set { _borderStyle = value; }
		}
	}

	public class TabPageExt : TabPage
	{
		private bool _themesEnabled;

		public TabPageExt()
		{
		}

		public TabPageExt(string text) : base(text)
		{
		}

		public bool ThemesEnabled
		{
			get { return _themesEnabled; }
			set { _themesEnabled = value; }
		}
	}

	public class GradientPanel : Panel
	{
		private Color[] _gradientColors = new Color[0];
		private bool _gradientBackground;
		private Color _borderColor = Color.Black;
		private ButtonBorderStyle _borderSingle = ButtonBorderStyle.Solid;
		private Border3DStyle _border3DStyle = Border3DStyle.Sunken;

		public GradientPanel()
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
		}

		public Color[] GradientColors
		{
			get { return _gradientColors; }
			set { _gradientColors = value == null ? new Color[0] : value; Invalidate(); }
		}

		public bool GradientBackground
		{
			get { return _gradientBackground; }
			set { _gradientBackground = value; Invalidate(); }
		}

		public Color BorderColor
		{
			get { return _borderColor; }
			set { _borderColor = value; }
		}

		public ButtonBorderStyle BorderSingle
		{
			get { return _borderSingle; }
			set { _borderSingle = value; }
		}

		public Border3DStyle Border3DStyle
		{
			get { return _border3DStyle; }
			set { _border3DStyle = value; }
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Rectangle rc = ClientRectangle;
			if (!_gradientBackground || _gradientColors.Length == 0 || rc.Width <= 0 || rc.Height <= 0)
			{
				base.OnPaintBackground(e);
				return;
			}
			if (_gradientColors.Length == 1)
			{
				using (SolidBrush solid = new SolidBrush(_gradientColors[0]))
				{
					e.Graphics.FillRectangle(solid, rc);
				}
				return;
			}
			using (LinearGradientBrush brush = new LinearGradientBrush(rc, _gradientColors[0],
				_gradientColors[_gradientColors.Length - 1], LinearGradientMode.Vertical))
			{
				if (_gradientColors.Length > 2)
				{
					ColorBlend blend = new ColorBlend(_gradientColors.Length);
					for (int i = 0; i < _gradientColors.Length; i++)
					{
						blend.Colors[i] = _gradientColors[i];
						blend.Positions[i] = (float)i / (_gradientColors.Length - 1);
					}
					brush.InterpolationColors = blend;
				}
				e.Graphics.FillRectangle(brush, rc);
			}
		}
	}

	public class GroupViewItem
	{
		private string _text;
		private int _imageIndex;
		private object _tag;

		public GroupViewItem(string text, int imageIndex, object tag)
		{
			_text = text;
			_imageIndex = imageIndex;
			_tag = tag;
		}

		public string Text
		{
			get { return _text; }
		}

		public int ImageIndex
		{
			get { return _imageIndex; }
		}

		public object Tag
		{
			get { return _tag; }
		}
	}

	public class GroupViewItemCollection
	{
		private GroupView _owner;
		private ArrayList _items = new ArrayList();

		internal GroupViewItemCollection(GroupView owner)
		{
			_owner = owner;
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public GroupViewItem this[int index]
		{
			get { return (GroupViewItem)_items[index]; }
		}

		public void Add(GroupViewItem item)
		{
			_items.Add(item);
			_owner.Invalidate();
		}

		public void AddRange(GroupViewItem[] items)
		{
			_items.AddRange(items);
			_owner.Invalidate();
		}
	}

	public class GroupView : Panel
	{
		private const int _padding = 4;
		private GroupViewItemCollection _items;
		private ImageList _largeImageList;
		private ImageList _smallImageList;
		private int _selectedItem;
		private bool _buttonView;
		private bool _flowView;
		private bool _highlightText = true;
		private bool _textWrap;
		private bool _themesEnabled;
		private int _imageSpacing;
		private int _itemYSpacing;
		private int _textSpacing;

		public event EventHandler GroupViewItemSelected;

		public GroupView()
		{
			_items = new GroupViewItemCollection(this);
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw, true);
		}

		public GroupViewItemCollection GroupViewItems
		{
			get { return _items; }
		}

		public ImageList LargeImageList
		{
			get { return _largeImageList; }
			set { _largeImageList = value; Invalidate(); }
		}

		public ImageList SmallImageList
		{
			get { return _smallImageList; }
			set { _smallImageList = value; }
		}

		// The index of the item shown pressed; setting it raises no event.
		public int SelectedItem
		{
			get { return _selectedItem; }
			set { _selectedItem = value; Invalidate(); }
		}

		public bool FlowView
		{
			get { return _flowView; }
			set { _flowView = value; Invalidate(); }
		}

		public bool ButtonView
		{
			get { return _buttonView; }
			set { _buttonView = value; }
		}

		public bool HighlightText
		{
			get { return _highlightText; }
			set { _highlightText = value; }
		}

		public bool TextWrap
		{
			get { return _textWrap; }
			set { _textWrap = value; }
		}

		public bool ThemesEnabled
		{
			get { return _themesEnabled; }
			set { _themesEnabled = value; }
		}

		public int ImageSpacing
		{
			get { return _imageSpacing; }
			set { _imageSpacing = value; }
		}

		public int ItemYSpacing
		{
			get { return _itemYSpacing; }
			set { _itemYSpacing = value; }
		}

		public int TextSpacing
		{
			get { return _textSpacing; }
			set { _textSpacing = value; }
		}

		protected virtual void OnGroupViewItemSelected(EventArgs e)
		{
			if (GroupViewItemSelected != null)
			{
				GroupViewItemSelected(this, e);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			for (int i = 0; i < _items.Count; i++)
			{
				if (GetItemBounds(i).Contains(e.Location))
				{
					SelectedItem = i;
					OnGroupViewItemSelected(EventArgs.Empty);
					return;
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			for (int i = 0; i < _items.Count; i++)
			{
				GroupViewItem item = _items[i];
				Rectangle rc = GetItemBounds(i);
				if (i == _selectedItem)
				{
					Color back = BackColor;
					using (SolidBrush pressed = new SolidBrush(Color.FromArgb(back.R * 9 / 10, back.G * 9 / 10, back.B * 9 / 10)))
					{
						e.Graphics.FillRectangle(pressed, rc);
					}
					ControlPaint.DrawBorder3D(e.Graphics, rc, Border3DStyle.SunkenOuter);
				}
				Image image = GetImage(item);
				Rectangle text;
				if (_flowView)
				{
					int x = rc.X + _padding;
					if (image != null)
					{
						e.Graphics.DrawImage(image, x, rc.Y + (rc.Height - image.Height) / 2, image.Width, image.Height);
						x += image.Width + _padding;
					}
					text = new Rectangle(x, rc.Y, rc.Right - x, rc.Height);
					TextRenderer.DrawText(e.Graphics, item.Text, Font, text, ForeColor,
						TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
				}
				else
				{
					int y = rc.Y + _padding;
					if (image != null)
					{
						e.Graphics.DrawImage(image, rc.X + (rc.Width - image.Width) / 2, y, image.Width, image.Height);
						y += image.Height + _padding;
					}
					text = new Rectangle(rc.X, y, rc.Width, rc.Bottom - y);
					TextRenderer.DrawText(e.Graphics, item.Text, Font, text, ForeColor,
						TextFormatFlags.HorizontalCenter | TextFormatFlags.Top | TextFormatFlags.WordBreak);
				}
			}
		}

		private Image GetImage(GroupViewItem item)
		{
			if (_largeImageList == null || item.ImageIndex < 0 || item.ImageIndex >= _largeImageList.Images.Count)
			{
				return null;
			}
			return _largeImageList.Images[item.ImageIndex];
		}

		// Items are laid out one after the other: across the whole height in a flow view, across the
		// whole width otherwise; each is as large as its picture and text need.
		private Rectangle GetItemBounds(int index)
		{
			Size image = _largeImageList == null ? Size.Empty : _largeImageList.ImageSize;
			int offset = _padding;
			Rectangle rc = Rectangle.Empty;
			for (int i = 0; i <= index; i++)
			{
				Size text = TextRenderer.MeasureText(_items[i].Text, Font);
				if (_flowView)
				{
					int width = _padding + (image.Width > 0 ? image.Width + _padding : 0) + text.Width + _padding;
					rc = new Rectangle(offset, _padding, width, ClientSize.Height - 2 * _padding);
					offset += width + _padding;
				}
				else
				{
					int height = _padding + (image.Height > 0 ? image.Height + _padding : 0) + text.Height + _padding;
					rc = new Rectangle(_padding, offset, ClientSize.Width - 2 * _padding, height);
					offset += height + _padding;
				}
			}
			return rc;
		}
	}
}

// Stand-in for Infragistics.Win.UltraWinStatusBar.UltraStatusBar: a control docked at the bottom
// that paints its Text over a vertical gradient from BackColor (or Appearance.BackColor) to
// Appearance.BackColor2, aligned by Appearance.TextHAlign, with a line at its top edge unless
// BorderStyle is None. ViewStyle is held. Left out: panels, the vendor's view styles and every
// other member.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Infragistics.Win;

namespace Infragistics.Win.UltraWinStatusBar
{
	public enum ViewStyle
	{
		Default,
		Office2003
	}

	public class UltraStatusBar : Control
	{
		private Appearance _appearance = new Appearance();
		private UIElementBorderStyle _borderStyle = UIElementBorderStyle.Default;
		private ViewStyle _viewStyle = ViewStyle.Default;

		public UltraStatusBar()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw, true);
			Dock = DockStyle.Bottom;
			Height = 23;
			_appearance.Changed += new EventHandler(OnAppearanceChanged);
		}

		public Appearance Appearance
		{
			get { return _appearance; }
		}

		public UIElementBorderStyle BorderStyle
		{
			get { return _borderStyle; }
			set { _borderStyle = value; Invalidate(); }
		}

		public ViewStyle ViewStyle
		{
			get { return _viewStyle; }
			set { _viewStyle = value; }
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle rc = ClientRectangle;
			if (rc.Width <= 0 || rc.Height <= 0)
			{
				return;
			}
			Color back = _appearance.BackColor.IsEmpty ? BackColor : _appearance.BackColor;
			Color back2 = _appearance.BackColor2.IsEmpty ? back : _appearance.BackColor2;
			using (LinearGradientBrush brush = new LinearGradientBrush(rc, back, back2, LinearGradientMode.Vertical))
			{
				e.Graphics.FillRectangle(brush, rc);
			}
			if (_borderStyle != UIElementBorderStyle.None)
			{
				e.Graphics.DrawLine(SystemPens.ControlDark, 0, 0, rc.Width, 0);
			}
			TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis;
			if (_appearance.TextHAlign == HAlign.Center)
			{
				flags |= TextFormatFlags.HorizontalCenter;
			}
			else if (_appearance.TextHAlign == HAlign.Right)
			{
				flags |= TextFormatFlags.Right;
			}
			Color fore = _appearance.ForeColor.IsEmpty ? ForeColor : _appearance.ForeColor;
			rc.Inflate(-4, 0);
			TextRenderer.DrawText(e.Graphics, Text, Font, rc, fore, flags);
		}

		private void OnAppearanceChanged(object sender, EventArgs e)
		{
			Invalidate();
		}
	}
}

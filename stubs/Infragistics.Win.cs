// Stand-in for the shared part of Infragistics.Win: the enums and the Appearance settings object
// that the grid and the status bar use. Appearance only holds its values and tells its owner when
// one changes; the owner decides which of them it can show. Everything else of the vendor's
// Infragistics.Win is left out. Infragistics.Shared is imported by the program but none of its
// types are used: it only needs to exist as a namespace.
using System;
using System.Drawing;

namespace Infragistics.Shared
{
	// Gives the imported namespace a type; nothing uses it.
	internal static class NamespaceMarker
	{
	}
}

namespace Infragistics.Win
{
	public enum DefaultableBoolean
	{
		Default,
		True,
		False
	}

	public enum UIElementBorderStyle
	{
		Default,
		None
	}

	public enum HAlign
	{
		Default,
		Left,
		Center,
		Right
	}

	public enum GradientStyle
	{
		None,
		Vertical,
		PartVertical
	}

	public class Appearance
	{
		private Color _backColor = Color.Empty;
		private Color _backColor2 = Color.Empty;
		private Color _borderColor = Color.Empty;
		private Color _foreColor = Color.Empty;
		private GradientStyle _backGradientStyle = GradientStyle.None;
		private HAlign _textHAlign = HAlign.Default;

		internal event EventHandler Changed;

		public Color BackColor
		{
			get { return _backColor; }
			set { _backColor = value; OnChanged(); }
		}

		public Color BackColor2
		{
			get { return _backColor2; }
			set { _backColor2 = value; OnChanged(); }
		}

		public GradientStyle BackGradientStyle
		{
			get { return _backGradientStyle; }
			set { _backGradientStyle = value; OnChanged(); }
		}

		public Color BorderColor
		{
			get { return _borderColor; }
			set { _borderColor = value; OnChanged(); }
		}

		public Color ForeColor
		{
			get { return _foreColor; }
			set { _foreColor = value; OnChanged(); }
		}

		public HAlign TextHAlign
		{
			get { return _textHAlign; }
			set { _textHAlign = value; OnChanged(); }
		}

		// A flat colour for owners that cannot draw gradients: the middle of BackColor and
		// BackColor2 when a gradient is set, otherwise BackColor (Empty when unset).
		internal Color FlatBackColor
		{
			get
			{
				if (_backColor.IsEmpty || _backColor2.IsEmpty || _backGradientStyle == GradientStyle.None)
				{
					return _backColor;
				}
				return Color.FromArgb((_backColor.R + _backColor2.R) / 2, (_backColor.G + _backColor2.G) / 2,
					(_backColor.B + _backColor2.B) / 2);
			}
		}

		private void OnChanged()
		{
			if (Changed != null)
			{
				Changed(this, EventArgs.Empty);
			}
		}
	}
}

/*
 * A text box that shows a grey placeholder while it is empty and unfocused. The .NET Framework
 * TextBox has no PlaceholderText, so the form's TextBox resolves to this class in its own
 * namespace. The native control paints itself, so the placeholder is drawn after each WM_PAINT.
 */
namespace ResScale;

public class TextBox : System.Windows.Forms.TextBox
{
	private const int WmPaint = 0x000F;
	private string placeholderText = string.Empty;

	public string PlaceholderText
	{
		get => placeholderText;
		set
		{
			placeholderText = value ?? string.Empty;
			Invalidate();
		}
	}

	protected override void OnGotFocus(EventArgs e)
	{
		base.OnGotFocus(e);
		Invalidate();
	}

	protected override void OnLostFocus(EventArgs e)
	{
		base.OnLostFocus(e);
		Invalidate();
	}

	protected override void WndProc(ref Message m)
	{
		base.WndProc(ref m);
		if (m.Msg == WmPaint && TextLength == 0 && !Focused && placeholderText.Length > 0)
		{
			using Graphics graphics = CreateGraphics();
			TextRenderer.DrawText(graphics, placeholderText, Font, ClientRectangle, SystemColors.GrayText, BackColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
		}
	}
}

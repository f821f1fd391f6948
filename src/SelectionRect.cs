using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SetupBootstrapper
{
  /// <summary>
  /// This class represents part of a rectangle that can be drawn with a name and a value.
  /// </summary>
  public class SelectionRect
  {
    private Panel selectionPanel;
    private string nameText;
    private string valueText;
    /// <summary>
    /// Controls only whether the gradient frame is drawn. The two texts are painted either way.
    /// </summary>
    private bool enabled;

    public Panel SelectionPanel
    {
      get { return selectionPanel; }
    }

    /// <summary>
    /// This constructor creates a visible selection rectangle element.
    /// </summary>
    /// <param name="loc">The location of the rectangle element.</param>
    /// <param name="size">The size of the rectangle element.</param>
    /// <param name="nameText">Text that is drawn into the element's top-left corner</param>
    /// <param name="valueText">Text that is drawn into the element's top-right corner</param>
    public SelectionRect(System.Drawing.Point loc, System.Drawing.Size size, string nameText, string valueText)
    {

      enabled = false;

      this.nameText = nameText;
      this.valueText = valueText;

      initPanels(loc, size);
    }
    /// <summary>
    /// Constructor helper method
    /// </summary>
    /// <param name="loc">The location of the panel.</param>
    /// <param name="size">The sizeof the panel.</param>
    private void initPanels(System.Drawing.Point loc, System.Drawing.Size size)
    {
      selectionPanel = new Panel();
      selectionPanel.Location = loc;
      selectionPanel.BackColor = System.Drawing.Color.Transparent;
      selectionPanel.Name = "range";
      selectionPanel.Size = size;
      selectionPanel.TabIndex = 0;
      selectionPanel.Paint += new System.Windows.Forms.PaintEventHandler(panel_Paint);
    }
    /// <summary>
    /// Updates the text strings.
    /// </summary>
    /// <param name="newNameText">The new text of nameText.</param>
    /// <param name="newValueText">The new text of valueText.</param>
    public void UpdateText(string newNameText, string newValueText)
    {
      nameText = newNameText;
      valueText = newValueText;

      // Refresh repaints right away rather than only invalidating the panel.
      selectionPanel.Refresh();
    }
    /// <summary>
    /// Enables the rectangle and refreshes the panel.
    /// </summary>
    public void Show()
    {
      this.enabled = true;
      selectionPanel.Refresh();
    }
    /// <summary>
    /// Disables the rectangle.
    /// </summary>
    public void Hide()
    {
      // Repaints only when the state actually changes. Show always repaints.
      if (enabled)
      {
        this.enabled = false;
        selectionPanel.Refresh();
      }
    }
    #region Paint Event Handling
    /// <summary>
    /// Eventhandler for Paint events.
    /// </summary>
    private void panel_Paint(object sender, PaintEventArgs e)
    {
      // The frame is drawn first so that the texts are painted on top of it.
      if (enabled)
        drawRect(e);

      using (System.Drawing.Font smallFont = new
          System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular))
      {
        System.Drawing.SizeF valueSize = e.Graphics.MeasureString(valueText, smallFont);
        System.Drawing.SizeF nameSize = e.Graphics.MeasureString(nameText, smallFont);
        // Room left for nameText after valueText takes the right edge. For example, a 200-wide panel with
        // valueText 50 wide leaves 150, with no gap between the two.
        float maxlen = selectionPanel.Width - valueSize.Width;
        string name = nameText;

        // Each shortenString call returns a strictly shorter string, so the loop ends at the
        // latest when the name is empty.
        while (nameSize.Width > maxlen && !string.IsNullOrEmpty(name))
        {
          name = shortenString(name);
          nameSize = e.Graphics.MeasureString(name, smallFont);
        }
        e.Graphics.DrawString(name, smallFont, System.Drawing.Brushes.Black, new System.Drawing.Point(2, 2));
        e.Graphics.DrawString(valueText, smallFont, System.Drawing.Brushes.Black, new System.Drawing.Point(selectionPanel.Width - (int)valueSize.Width, 2));
      }
    }
    /// <summary>
    /// Shortening order: first version-like numbers, then "plug-in" in any case, then the last
    /// word, and once no space is left, one character at a time. For example, "Foo Plug-in 2.1 Bar"
    /// becomes "Foo Plug-in Bar", then "Foo Bar", then "Foo". Removing a match can leave a double
    /// space, so it is collapsed.
    /// </summary>
    private string shortenString(string strIn)
    {
      if (Regex.IsMatch(strIn, @"((?:[\d]*\.)+[\d])"))
        return Regex.Replace(strIn, @"((?:[\d]*\.)+[\d])", "",
                       RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace("  ", " ");
      if (Regex.IsMatch(strIn, @"plug-in", RegexOptions.IgnoreCase))
        return Regex.Replace(strIn, @"plug-in", "",
               RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace("  ", " ");
      int lastSpace = strIn.LastIndexOf(' ');
      if (lastSpace < 0)
        return strIn.Length > 0 ? strIn.Remove(strIn.Length - 1) : strIn;
      return strIn.Remove(lastSpace);
    }

    private void drawRect(PaintEventArgs e)
    {
      // One pixel is taken off the width and height so that the right and bottom outline stays
      // inside the panel.
      System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, selectionPanel.Width - 1, selectionPanel.Height - 1);
      // A 90° angle gives a vertical gradient, white at the top.
      using (System.Drawing.Brush gradientBrush = new System.Drawing.Drawing2D.LinearGradientBrush(rect, System.Drawing.Color.White, System.Drawing.SystemColors.GradientActiveCaption, 90f, true))
      using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.SystemColors.ActiveCaption))
        drawRoundRect(e.Graphics, pen, gradientBrush, rect, 3);
    }

    /// <summary>
    /// Each corner arc fills a square with side radius*2. With radius 3, that is a 6×6 square in
    /// each corner.
    /// </summary>
    private void drawRoundRect(System.Drawing.Graphics g, System.Drawing.Pen p, System.Drawing.Brush brush, System.Drawing.Rectangle rect, float radius)
    {
      float x = rect.X;
      float y = rect.Y;
      float w = rect.Width;
      float h = rect.Height;

      System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();

      path.AddLine(x + radius, y, x + w - (radius * 2), y);
      path.AddArc(x + w - (radius * 2), y, radius * 2, radius * 2, 270, 90);
      path.AddLine(x + w, y + radius, x + w, y + h - (radius * 2));
      path.AddArc(x + w - (radius * 2), y + h - (radius * 2), radius * 2, radius * 2, 0, 90);
      path.AddLine(x + w - (radius * 2), y + h, x + radius, y + h);
      path.AddArc(x, y + h - (radius * 2), radius * 2, radius * 2, 90, 90);
      path.AddLine(x, y + h - (radius * 2), x, y + radius);
      path.AddArc(x, y, radius * 2, radius * 2, 180, 90);
      path.CloseFigure();

      // The fill comes before the outline so the gradient does not cover the border.
      g.FillPath(brush, path);
      g.DrawPath(p, path);
      path.Dispose();
    }
    #endregion
  }
}

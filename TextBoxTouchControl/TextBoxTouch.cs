using System.Windows.Forms;

namespace TextBoxTouchControl
{
    /// <summary>
    /// Text box of the touch screen dialogs; Module1.txtFill fills it from a settings line.
    /// </summary>
    public class TextBoxTouch : TextBox
    {
    }
}

/*
 * Draws mText in its rect on Repaint only, setting the font from Core.CurrentFont each time.
 */
using UnityEngine;

public class GuiLabel : GuiElement {
    public string mText;
    public GUIStyle mTextStyle = new GUIStyle();

    public void OnGUI() {
        if (Event.current.type != EventType.Repaint) {
            return;
        }
        mTextStyle.font = Core.CurrentFont;
        GUI.Label(PixelRect, mText, mTextStyle);
    }
}

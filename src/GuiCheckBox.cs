/*
 * Draws a toggle in its rect and tells its screen, by object name, each change. While disabled, a
 * toggle click leaves mChecked unchanged.
 */
using UnityEngine;

public class GuiCheckBox : GuiElement {
    public bool mChecked;

    public void OnGUI() {
        bool value = GUI.Toggle(PixelRect, mChecked, string.Empty);
        if (mEnabled && value != mChecked) {
            mChecked = value;
            if (mScreen != null) {
                mScreen.OnChecked(name, mChecked);
            }
        }
    }
}

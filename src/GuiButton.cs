/*
 * Draws a button with its normal, pressed or disabled texture. It reports to its screen, by object
 * name, a press (OnClickBegin) and a click (OnClick). A click needs a mouse down inside while
 * enabled, then a mouse up inside while still enabled.
 */
using UnityEngine;

public class GuiButton : GuiElement {
    public Texture mNormal;
    public Texture mPressed;
    public Texture mDisabled;

    private bool mIsPressed = false;

    public void SetTextures(Texture _normal, Texture _pressed, Texture _disabled) {
        mNormal = _normal;
        mPressed = _pressed;
        mDisabled = _disabled;
    }

    public void OnGUI() {
        Rect rect = PixelRect;
        switch (Event.current.type) {
        case EventType.MouseDown:
            if (mEnabled && rect.Contains(Event.current.mousePosition)) {
                mIsPressed = true;
                if (mScreen != null) {
                    mScreen.OnClickBegin(name);
                }
            }
            break;
        case EventType.MouseUp:
            // A release outside, or after the button was disabled, still clears the press but
            // gives no click, and a press that began elsewhere never counts.
            if (mIsPressed) {
                mIsPressed = false;
                if (mEnabled && mScreen != null && rect.Contains(Event.current.mousePosition)) {
                    mScreen.OnClick(name);
                }
            }
            break;
        case EventType.Repaint:
            // Disabled wins over pressed.
            GUI.DrawTexture(rect, !mEnabled ? mDisabled : (mIsPressed ? mPressed : mNormal));
            break;
        }
    }
}

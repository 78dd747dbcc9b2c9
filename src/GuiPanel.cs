/*
 * Draws its texture tinted by mColor on Repaint while enabled, then restores GUI.color so later
 * GUI calls aren't tinted.
 */
using UnityEngine;

public class GuiPanel : GuiElement {
    public Texture mTexture;
    public Color mColor = Color.white;

    public void OnGUI() {
        if (!mEnabled || Event.current.type != EventType.Repaint) {
            return;
        }
        Color old_color = GUI.color;
        GUI.color = mColor;
        GUI.DrawTexture(PixelRect, mTexture);
        GUI.color = old_color;
    }
}

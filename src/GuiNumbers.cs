using UnityEngine;

public class GuiNumbers : GuiLabel {
    public void Resize() {
        // The font is set here too, since Resize usually runs before the first OnGUI.
        mTextStyle.font = Core.CurrentFont;
        mGuiRect.width = mTextStyle.CalcSize(new GUIContent(mText)).x / Core.YRate;
    }
}

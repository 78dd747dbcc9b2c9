/*
 * A dialog that raises OnButtonClick for any of its buttons and then hides itself.
 */
using UnityEngine;

#pragma warning disable 108

[AddComponentMenu("Gui/OK Dialog")]
public class OkDialog : BaseDialog, IDialog, IOkDialog {
    public event System.Action OnButtonClick;
    
    // Use this for initialization
    public new void Start () {
        // Buttons are given this dialog before base.Start can deactivate the hierarchy, because
        // GetComponentsInChildren skips inactive children by default.
        GuiButton[] all_buttons = GetComponentsInChildren<GuiButton>();
        foreach (GuiButton cur_button in all_buttons) {
            cur_button.SetData(this);
        }    
        base.Start();
    }
    
    public override bool OnClick(string _buttonId) {
        if (OnButtonClick != null) {
            OnButtonClick();
        }
        SetActive(false);
        return true;
    }
}

/*
 * A two-choice dialog whose buttons report to it; any id other than "yes" counts as no. OnClick
 * passes the result to OnButtonClick and hides the dialog, while OnClickBegin passes it to
 * OnButtonClickBegin and leaves the dialog shown.
 */
using UnityEngine;

#pragma warning disable 108

[AddComponentMenu("Gui/YES NO Dialog")]
public class YesNoDialog : BaseDialog, IDialog, IYesNoDialog {
    public event System.Action<bool> OnButtonClick;
    public event System.Action<bool> OnButtonClickBegin;
    
    /// <summary>
    /// Filled in Start, so SetButton and SetButtonEnabled need Start to have run.
    /// </summary>
    GuiButton[] mButtons;
    // Use this for initialization
    public new void Start () {
        mButtons = GetComponentsInChildren<GuiButton>();
        foreach (GuiButton cur_button in mButtons) {
            cur_button.SetData(this);
        }
        base.Start();
    }
    
    /// <summary>
    /// Changes only the first button whose GameObject name matches _id.
    /// </summary>
    public void SetButton(string _id, Texture _norm, Texture _press) {
        foreach (GuiButton cur_button in mButtons) {
            if (cur_button.name == _id) {
                cur_button.SetTextures(_norm, _press, null);
                break;
            }
        }
    }
    
    /// <summary>
    /// Like SetButton, this stops at the first name match.
    /// </summary>
    public void SetButtonEnabled(string _id, bool _enabled) {
        foreach (GuiButton cur_button in mButtons) {
            if (cur_button.name == _id) {
                cur_button.SetEnabled(_enabled);
                break;
            }
        }
    }
    
    public override bool OnClick(string _buttonId) {
        bool result = _buttonId == "yes";
        if (OnButtonClick != null) {
            OnButtonClick(result);
        }
        SetActive(false);
        return true;
    }
    
    public override bool OnClickBegin(string _buttonId) {
        bool result = _buttonId == "yes";
        if (OnButtonClickBegin != null) {
            OnButtonClickBegin(result);
        }
        return true;
    }
}

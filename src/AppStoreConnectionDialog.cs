/*
 * A BaseDialog with no behaviour of its own, registered under its own component menu entry.
 */
using UnityEngine;

#pragma warning disable 108

[AddComponentMenu("Gui/Connect Dialog")]
public class AppStoreConnectionDialog : BaseDialog {
}

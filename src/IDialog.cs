/*
 * Contracts for modal dialogs: message text, visibility and button notification.
 */
using UnityEngine;

interface IDialog
{
    void SetData(string _text);
    void SetActive(bool _active);
    bool Active { get; }
}

interface IOkDialog : IDialog
{
    event System.Action           OnButtonClick;
}

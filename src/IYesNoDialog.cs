/*
 * Yes/no dialog contract whose click event reports the chosen answer.
 */
using UnityEngine;

interface IYesNoDialog : IDialog
{
    event System.Action<bool>     OnButtonClick;
}

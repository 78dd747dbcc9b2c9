/*
 * Holds an Animation reference set in the inspector, with no behaviour.
 */
using UnityEngine;

public class ComicsAnimation : MonoBehaviour
{
    public Animation mComics;
}

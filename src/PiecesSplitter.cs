/*
 * Declares a component with no members; attaching it adds no behaviour.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;
using NaughtyAttributes;

public class PiecesSplitter : MonoBehaviour
{
    
}

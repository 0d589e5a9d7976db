/*
 * Lets single-argument event callbacks set or clear a named bool on the required Animator, which
 * is cached once in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorParameterSetter : MonoBehaviour
{
    private Animator anim;
    void Awake()
    {
        anim = GetComponent<Animator>();
    }

    public void SetBool(string parameter)
    {
        anim.SetBool(parameter, true);
    }

    public void ResetBool(string parameter)
    {
        anim.SetBool(parameter, false);
    }
}

/*
 * Pulses the Animator's Startled flag half a second after TransitionToStartled is called, setting
 * it and clearing it at frame end.
 */
using UnityEngine;
using System.Collections;

public class PilotLook : MonoBehaviour {
    protected Animator animator;

    // Use this for initialization
    void Start () {
        animator = GetComponent<Animator>();
    }

    public void TransitionToStartled()
    {
        StartCoroutine(HandleStartle());
    }

    IEnumerator HandleStartle()
    {
        yield return new WaitForSeconds(0.5f);
        animator.SetBool("Startled", true);
        // Held true until frame end, then reset, so the flag acts once.
        yield return new WaitForEndOfFrame();
        animator.SetBool("Startled", false);
    }
}

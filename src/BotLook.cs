/*
 * Sets the Animator's StartledBOT flag half a second after TransitionToStartled is called; nothing
 * here clears it again.
 */
using UnityEngine;
using System.Collections;

public class BotLook : MonoBehaviour {
    protected Animator animator;

    // Use this for initialization
    void Start () {
        animator = GetComponent<Animator>();
    }

    public void TransitionToStartled()
    {
        // Each call starts its own delayed coroutine.
        StartCoroutine(HandleStartle());
    }

    IEnumerator HandleStartle()
    {
        yield return new WaitForSeconds(0.5f);
        animator.SetBool("StartledBOT", true);
    }
}

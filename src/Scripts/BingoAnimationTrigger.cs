/*
 * Plays the Animation held in anim whenever PlayBingoAnim is called.
 */
using UnityEngine;

public class BingoAnimationTrigger : MonoBehaviour {
    public Animation anim;

    public void PlayBingoAnim()
    {
        anim.Play();
    }
}

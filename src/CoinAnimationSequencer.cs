/*
 * Starts coin animations in a staggered order. Start turns off the Animator on each coin-layer
 * object here. Then, every timeBetweenStarts seconds, Update turns some of them back on, and the
 * component disables itself after a pass that starts none.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoinAnimationSequencer : MonoBehaviour
{
    public float timeBetweenStarts = .03f;

    private float lastStartTime;

    // Start is called before the first frame update
    void Start()
    {
        List<GameObject> allChildren = GameManager.GetSelfAndAllChildren(gameObject, false);

        // Disable all animations to start
        foreach (GameObject child in allChildren)
        {
            // Only children on the coin layer take part in the sequence.
            if (child.layer == (int)GameManager.GameObjectLayers.CoinLayer)
            {
                Animator coinAnimator = child.GetComponent<Animator>();
                if (coinAnimator != null)
                {
                    coinAnimator.enabled = false;
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Time.time - lastStartTime > timeBetweenStarts)
        {
            lastStartTime = Time.time;

            bool hasStarted = false;
            int count = 0;
            // With the default 0.03 the step is 1/0.03 - 1 ≈ 32.3. The first pass therefore starts
            // the coins counted 1, 33, 65 and so on, where every coin-layer child counts, even one
            // without an Animator.
            float nextStartCount = 1 / timeBetweenStarts - 1;
            List<GameObject> allChildren = GameManager.GetSelfAndAllChildren(gameObject, false);
            foreach (GameObject child in allChildren)
            {
                if (child.layer == (int)GameManager.GameObjectLayers.CoinLayer)
                {
                    count++;
                    Animator coinAnimator = child.GetComponent<Animator>();
                    if (coinAnimator != null && !coinAnimator.enabled)
                    {
                        if (!hasStarted || nextStartCount <= count)
                        {
                            coinAnimator.enabled = true;
                            hasStarted = true;
                            nextStartCount = nextStartCount + 1 / timeBetweenStarts - 1;
                        }
                    }
                }
            }
            if (!hasStarted)
            {
                // This fetches this same component, so the sequencer stops updating once every
                // coin animator is running.
                GetComponent<CoinAnimationSequencer>().enabled = false;
            }
        }
    }
}

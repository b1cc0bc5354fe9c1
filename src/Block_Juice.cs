/*
 * Adds landing feedback to a Block. Each frame it reads the block's state and displayed position,
 * records the height where a fall began, and on landing plays a squash-and-stretch of the block
 * image scaled by how far the block fell. checkForLanding keeps blockLanded and fallStartHeight
 * between frames and starts the JumpSqueeze coroutine. JumpSqueeze sets landSqueezing while it
 * runs, so a later landing cannot start an overlapping squash.
 */
using System.Collections;
using UnityEngine;

public class Block_Juice : MonoBehaviour
{
    //Properties
    [Header("Components")]
    Block oBlock;
    [SerializeField]
    GameObject characterSprite;

    [Header("Components - Particles")]
    [SerializeField]
    ParticleSystem swapParticles;

    [SerializeField]
    ParticleSystem landParticles;

    [Header("Components - Audio")]
    [SerializeField]
    AudioSource landSFX;

    [Header("Settings - Squash and Stretch")]
    [SerializeField]
    [Tooltip("Width Squeeze, Height Squeeze, Duration")]
    Vector3 landSquashSettings = new Vector3(1.2f, 0.8f, 0.2f);

    [SerializeField]
    float landDrop = 1f;

    [SerializeField]
    [Tooltip("How powerful should the effect be?")]
    public float landSqueezeMultiplier;

    [Header("Current State")]
    public bool landSqueezing = false;

    [Header("Calculations")]
    public float fallStartHeight = 0;
    public bool blockLanded = false;

    // Start is called before the first frame update
    void Start()
    {
        // The Block on the same GameObject supplies the state, the positions and the img whose
        // transform is animated. Update reads it every frame, so a Block must sit beside this
        // component.
        oBlock = GetComponent<Block>();
    }

    // Update is called once per frame
    void Update()
    {
        checkForLanding();
    }

    void checkForLanding()
    {
        bool isFalling = false;
        bool isLanded = false;

        switch (oBlock.eState)
        {
            case Block.State.Falling:
                isFalling = true;
                break;
            case Block.State.Breaking_Stage1:
            case Block.State.Breaking_Stage2:
            case Block.State.Destroyed:
                // Breaking and destroyed blocks count as landed, so no squash plays when they
                // stop.
                blockLanded = true;
                isFalling = false;
                break;
            default:
                // Any other state counts as landed once the displayed anchored position is within
                // 1 unit of the rest target.
                if (Vector3.Distance(oBlock.BlockDisplayedPosition.anchoredPosition, oBlock.BlockTargetRestPosition) < 1f) isLanded = true;
                break;
        }

        //If we're landed didn't match our last framing
        if(blockLanded && isFalling)
        {
            blockLanded = false;
            fallStartHeight = oBlock.BlockDisplayedPosition.anchoredPosition.y;
        }
        else if(!blockLanded && isLanded)
        {
            blockLanded = true;
            // Fall distance is clamped to 0..1000 and mapped over 0..1500, so the multiplier runs
            // from 1 to about 1.67. A 750-unit fall gives 1.5, which with the default settings
            // squashes to width 1.8 and height 0.8/1.5 ≈ 0.53.
            landSqueezeMultiplier = 1 + Mathf.InverseLerp(0, 1500, Mathf.Clamp(fallStartHeight - oBlock.BlockDisplayedPosition.anchoredPosition.y, 0, 1000));
            if ( !landSqueezing && landSqueezeMultiplier > 1 )
            {
                StartCoroutine(JumpSqueeze(landSquashSettings.x * landSqueezeMultiplier, landSquashSettings.y / landSqueezeMultiplier, landSquashSettings.z, landDrop, false));
            }
        }
    }

    public void DoubleClickedBlock()
    {
        // Reuses the multiplier left by the last landing and does not check landSqueezing.
        StartCoroutine( JumpSqueeze(landSquashSettings.x * landSqueezeMultiplier, landSquashSettings.y / landSqueezeMultiplier, landSquashSettings.z, landDrop, false) );
    }

    IEnumerator JumpSqueeze(float xSqueeze, float ySqueeze, float seconds, float dropAmount, bool jumpSqueeze)
    {
        landSqueezing = true;

        Vector3 originalSize = Vector3.one;
        Vector3 newSize = new Vector3(xSqueeze, ySqueeze, originalSize.z);
        Vector3 originalPosition = Vector3.zero;
        Vector3 newPosition = new Vector3(0, -dropAmount, 0);

        //Squeeze
        float t = 0.0f;
        while (t <= 1.0)
        {
            // Advancing by deltaTime/0.01 makes the squeeze phase last about 0.01 seconds, usually
            // one frame. Vector3.Lerp clamps t, so overshooting still ends exactly on newSize.
            t += Time.deltaTime / 0.01f;
            oBlock.img.transform.localScale = Vector3.Lerp(originalSize, newSize, t);
            oBlock.img.transform.localPosition = Vector3.Lerp(originalPosition, newPosition, t);
            yield return null;
        }

        //Stretch
        t = 0.0f;
        while (t <= 1.0)
        {
            t += Time.deltaTime / seconds;
            // Returns the image to scale one and position zero, which this coroutine treats as its
            // rest pose.
            oBlock.img.transform.localScale = Vector3.Lerp(newSize, originalSize, t);
            oBlock.img.transform.localPosition = Vector3.Lerp(newPosition, originalPosition, t);
            yield return null;
        }

        landSqueezing = false;
    }
}

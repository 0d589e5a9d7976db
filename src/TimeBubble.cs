/*
 * A pooled bubble that, each time it is enabled, bursts outward to a random point and then flies
 * straight to destination, handing itself to PrefabPool on arrival. OnEnable splits delayToPlayer
 * into a tweened blast phase and a chase phase run by Update. It also randomizes the scale, the
 * blast direction and distance, the landing offset, and how much time moves from blast to chase.
 * The optional movement sound plays from enable until arrival.
 */
using DG.Tweening;
using DV.Utils;
using FMODUnity;
using UnityEngine;

public class TimeBubble : MonoBehaviour
{
    public Transform destination;
    [System.NonSerialized]
    public Vector3 destinationOffset = Vector3.zero;
    public float delayToPlayer = 1;
    [Range(0, 1)]
    public float blastToChaseRatio = .5f;
    public float blastDistance = 10;
    public float timeSkipSize = .5f;
    public Ease blastEase = DG.Tweening.Ease.OutQuad;
    private float blastTime;
    private float chasePlayerTime;
    

    Vector2 velocity;
    private Vector3 randomDestinationOffset;

    private bool chasingDestinantion;
    private float chaseStartTime;
    private float skippedTime;
    private Vector3 chaseStartPos;
    private Vector3 baseScale;

    public bool includeSound = false;
    public EventReference movementSound;
    FMODEventPlayer soundPlayer;

    private void Awake()
    {
        soundPlayer = gameObject.AddComponent<FMODEventPlayer>();
        // Captured once so that each enable scales from the original size instead of compounding
        // the previous random scale.
        baseScale = transform.localScale;
    }

    void Update()
    {
        if (!chasingDestinantion)
            return;

        // Linear chase progress. destination is read every frame, so the bubble follows a moving
        // target and still lands exactly when t reaches 1.
        float t = (Time.time - chaseStartTime) / (chasePlayerTime + skippedTime);
        t = Mathf.Min(t, 1);

        transform.position = chaseStartPos + (destination.position + randomDestinationOffset + destinationOffset - chaseStartPos) * t;

        if (t == 1)//reach the destination
        {
            PrefabPool.CollectPrefab(gameObject);
            chasingDestinantion = false;
            if (includeSound)
                soundPlayer.Stop(movementSound);
            transform.position = destination.position + randomDestinationOffset + destinationOffset;
        }
    }

    private void OnEnable()
    {
        blastTime = delayToPlayer*blastToChaseRatio;
        chasePlayerTime = delayToPlayer*(1 - blastToChaseRatio);

        transform.localScale = baseScale * Random.Range(.5f,1f);
        randomDestinationOffset = Random.insideUnitCircle * .5f;

        if (includeSound)
            soundPlayer.Play(movementSound, transform);


        Vector3 destinantion = transform.position + (Vector3)Random.insideUnitCircle.normalized * blastDistance * Random.Range(.3f, 1);
        chaseStartPos = destinantion;

        // Time moved from blast to chase keeps the total at delayToPlayer. For example, blastTime
        // 0.5, timeSkipSize 0.5 and Random.value 0.4 give skippedTime 0.1, which means a 0.4
        // second blast and a 0.6 second chase.
        skippedTime = blastTime * (Random.value * timeSkipSize);

        var s = DOTween.Sequence();
        s.Append(transform.DOMove(destinantion, blastTime-skippedTime).SetEase(blastEase).OnComplete(() => 
        {
            chasingDestinantion = true;
            chaseStartTime = Time.time;
        }));
    }
}
